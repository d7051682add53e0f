/*
 * Defines the messages of an analytics session: a start request answered by a session id, logged
 * events, and an end request. Each class writes its fields into a JSON dictionary under the same
 * keys that its Deserialise reads back. It also sets "$classname" to its own full name after the
 * base members, so that name replaces any the base wrote and lets EvneDorTools.ConvertObject
 * recreate the right class from a reply. Missing keys or null values read back as the field's
 * default rather than throwing.
 */
using System.Collections.Generic;
using EvneDor.MiniJSON;

namespace EvneDor.Analytics.Events
{
    /// <summary>
    /// One logged event of an analytics session.
    /// </summary>
    public class EventLog : SelnoRelRequest
    {
        public string SessionId;
        public long Timestamp;
        public string EventKey;
        public Dictionary<string, object> Parameters;

        public EventLog(string sessionId, long timestamp, string eventKey, Dictionary<string, object> parameters)
        {
            SessionId = sessionId;
            Timestamp = timestamp;
            EventKey = eventKey;
            Parameters = parameters;
        }

        /// <summary>
        /// Reads back what Serialise wrote.
        /// </summary>
        public static EventLog FromJson(string json)
        {
            // The nulls and zero are placeholders that Deserialise overwrites. Text that is not
            // JSON, or is not a JSON object, reaches Deserialise as null, and then each field read
            // here falls back to its default.
            var eventLog = new EventLog(null, 0L, null, null);
            eventLog.Deserialise(Json.Deserialize(json) as Dictionary<string, object>);
            return eventLog;
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Analytics.Events.EventLog";
            json["SessionId"] = SessionId;
            json["Timestamp"] = Timestamp;
            json["EventKey"] = EventKey;
            json["Parameters"] = Parameters;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            SessionId = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionId");
            // The parser gives long for whole numbers, so 1700 arrives as a long and is kept. A
            // value written as 1700.0 arrives as the double 1700 and is converted to long.
            Timestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "Timestamp");
            EventKey = SafeDeserialisation.GetValueOrDefault<string>(json, "EventKey");
            // The copy turns any nested dictionary that carries "$classname" into that object,
            // while lists and plain dictionaries stay as parsed. A missing Parameters key gives
            // null, not an empty dictionary.
            Parameters = EvneDorTools.ConvertDictionary(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "Parameters"));
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// Starts an analytics session; the server answers with a SessionIdResponse.
    /// </summary>
    public class SessionStartRequest : SelnoRelRequest
    {
        public string ClientVersion;
        public string ClientPlatform;
        public string UserId;
        public long StartTime;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Analytics.Events.SessionStartRequest";
            json["ClientVersion"] = ClientVersion;
            json["ClientPlatform"] = ClientPlatform;
            json["UserId"] = UserId;
            json["StartTime"] = StartTime;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            ClientVersion = SafeDeserialisation.GetValueOrDefault<string>(json, "ClientVersion");
            ClientPlatform = SafeDeserialisation.GetValueOrDefault<string>(json, "ClientPlatform");
            UserId = SafeDeserialisation.GetValueOrDefault<string>(json, "UserId");
            // A missing StartTime reads as 0 rather than failing.
            StartTime = SafeDeserialisation.GetValueOrDefault<long>(json, "StartTime");
            base.Deserialise(json);
        }
    }

    public class SessionIdResponse : SelnoRelResponse
    {
        public string SessionId;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Analytics.Events.SessionIdResponse";
            json["SessionId"] = SessionId;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            SessionId = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionId");
            base.Deserialise(json);
        }
    }

    public class SessionEndRequest : SelnoRelRequest
    {
        public string SessionId;
        public long Timestamp;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Analytics.Events.SessionEndRequest";
            json["SessionId"] = SessionId;
            json["Timestamp"] = Timestamp;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            SessionId = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionId");
            Timestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "Timestamp");
            base.Deserialise(json);
        }
    }
}
