using System.Collections.Generic;

namespace EvneDor
{
    /// <summary>
    /// A reply that reports a failure; BasicSelnoRelter stores it as the request's error.
    /// </summary>
    public class SelnoRelError : SelnoRelResponse
    {
        public string message;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.SelnoRelError";
            json["message"] = this.message;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            this.message = SafeDeserialisation.GetValueOrDefault<string>(json, "message");
            base.Deserialise(json);
        }
    }

    /// <summary>
    /// Written onto requests when the server could not be reached or timed out.
    /// </summary>
    public class SelnorelNetworkAccessError : SelnoRelError
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.SelnorelNetworkAccessError";
        }
    }

    /// <summary>
    /// The server's answer to a request whose session it does not accept.
    /// </summary>
    public class SessionAuthenticationError : SelnoRelError
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.SessionAuthenticationError";
        }
    }
}
