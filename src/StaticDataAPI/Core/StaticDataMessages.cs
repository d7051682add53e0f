/*
 * Defines the request and reply messages for fetching a named static data document: the whole
 * document, only its timestamp, or the whole document only when it is newer than a timestamp the
 * client holds. Replies carry a TimeStamp and a VariationName, and the full reply also carries the
 * document's content. As in the other message classes, each writes the keys that its Deserialise
 * reads and sets its own "$classname" after the base members, so replies can be recreated by class
 * name. Absent keys read back as null or 0.
 */
using System.Collections.Generic;

namespace EvneDor.StaticDataAPI.Core
{
    /// <summary>
    /// A static data document: its timestamp, its variation and its content.
    /// </summary>
    public class GetStaticDataResponse : SelnoRelResponse
    {
        /// <summary>
        /// Read back through GetValueOrDefault&lt;long&gt;, so a whole number parsed as long is
        /// kept and a value parsed as double is converted.
        /// </summary>
        public long TimeStamp;
        public string VariationName;
        public Dictionary<string, object> StaticData;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.StaticDataAPI.Core.GetStaticDataResponse";
            json["TimeStamp"] = TimeStamp;
            json["VariationName"] = VariationName;
            json["StaticData"] = StaticData;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            TimeStamp = SafeDeserialisation.GetValueOrDefault<long>(json, "TimeStamp");
            VariationName = SafeDeserialisation.GetValueOrDefault<string>(json, "VariationName");
            // The content is copied, with any nested dictionary that carries "$classname" turned
            // into that object, so entries can be model objects rather than raw dictionaries. A
            // missing StaticData gives null.
            StaticData = EvneDorTools.ConvertDictionary(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "StaticData"));
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// The timestamp of the newest version of a document.
    /// </summary>
    public class GetStaticDataTimeStampResponse : SelnoRelResponse
    {
        public long TimeStamp;
        public string VariationName;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampResponse";
            json["TimeStamp"] = TimeStamp;
            json["VariationName"] = VariationName;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            TimeStamp = SafeDeserialisation.GetValueOrDefault<long>(json, "TimeStamp");
            VariationName = SafeDeserialisation.GetValueOrDefault<string>(json, "VariationName");
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// Asks for a whole document.
    /// </summary>
    public class GetStaticDataRequest : SelnoRelRequest
    {
        public string DocumentName;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.StaticDataAPI.Core.GetStaticDataRequest";
            json["DocumentName"] = DocumentName;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // A missing name reads as null.
            DocumentName = SafeDeserialisation.GetValueOrDefault<string>(json, "DocumentName");
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// Asks only for a document's timestamp.
    /// </summary>
    public class GetStaticDataTimeStampRequest : SelnoRelRequest
    {
        public string DocumentName;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampRequest";
            json["DocumentName"] = DocumentName;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            DocumentName = SafeDeserialisation.GetValueOrDefault<string>(json, "DocumentName");
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// Asks for a document only when the server's is newer than TimeStamp; otherwise the server
    /// answers with the timestamp.
    /// </summary>
    public class GetStaticDataRequestIfNewer : SelnoRelRequest
    {
        public string DocumentName;
        public string VariationName;
        /// <summary>
        /// Left at its default of 0 unless set; the server compares it against its own document's
        /// timestamp.
        /// </summary>
        public long TimeStamp;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.StaticDataAPI.Core.GetStaticDataRequestIfNewer";
            json["DocumentName"] = DocumentName;
            json["VariationName"] = VariationName;
            json["TimeStamp"] = TimeStamp;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            DocumentName = SafeDeserialisation.GetValueOrDefault<string>(json, "DocumentName");
            VariationName = SafeDeserialisation.GetValueOrDefault<string>(json, "VariationName");
            // A missing key reads as 0.
            TimeStamp = SafeDeserialisation.GetValueOrDefault<long>(json, "TimeStamp");
            base.Deserialise(json);
        }
    }
}
