/*
 * Carries the session exchange: SelnoRelSessionRequest sends the device's anonymous identifier and
 * whether it is provisional, and SelnoRelSession is the reply. ConnectivityMonitor.RefreshSession
 * stores the reply on an authenticated connection. It then adopts the reply's identifier when that
 * is non-empty and differs from the one sent, or else confirms a provisional one. Both classes
 * write and read the same keys and set their own "$classname" after the base members.
 */
using System.Collections.Generic;

namespace EvneDor
{
    /// <summary>
    /// The server's reply to a session request: the ids that every later request carries, and the
    /// anonymous identifier that the server holds for this player.
    /// </summary>
    public class SelnoRelSession : SelnoRelResponse
    {
        public string SessionId;
        public string SessionHandler;
        public string AnonymousIdentifier;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.SelnoRelSession";
            json["SessionId"] = SessionId;
            json["SessionHandler"] = SessionHandler;
            json["AnonymousIdentifier"] = AnonymousIdentifier;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            SessionId = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionId");
            SessionHandler = SafeDeserialisation.GetValueOrDefault<string>(json, "SessionHandler");
            // A missing or null identifier gives null here, which RefreshSession treats as keeping
            // the identifier it sent.
            AnonymousIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "AnonymousIdentifier");
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// Asks for a session for the device's anonymous identifier.
    /// </summary>
    public class SelnoRelSessionRequest : SelnoRelRequest
    {
        public string AnonymousIdentifier;
        public bool IsProvisional;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.SelnoRelSessionRequest";
            json["AnonymousIdentifier"] = AnonymousIdentifier;
            json["IsProvisional"] = IsProvisional;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            AnonymousIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "AnonymousIdentifier");
            // A missing flag reads as false.
            IsProvisional = SafeDeserialisation.GetValueOrDefault<bool>(json, "IsProvisional");
            base.Deserialise(json);
        }
    }
}
