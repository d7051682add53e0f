/*
 * Carries a localised and a plain error message and round-trips both, plus its type name, through
 * a string-keyed dictionary that serialises and deserialises the error.
 */
using System.Collections.Generic;

namespace EvneDor
{
    public class MaintenanceModeActiveError : SelnoRelError
    {
        public string localisedMessage;

        protected override void SerialiseMembers(Dictionary< string, System.Object> json)
        {
            base.SerialiseMembers(json);

			// These keys are set after the base call, so they replace any same-named keys the base
			// wrote.
			json["$classname"] = "EvneDor.MaintenanceModeActiveError";
			json["localisedMessage"] = this.localisedMessage;
			json["message"] = this.message;
        }

        override public void Deserialise(Dictionary< string, System.Object> json)
        {
			this.localisedMessage = SafeDeserialisation.GetValueOrDefault< string>(json, "localisedMessage");
			this.message = SafeDeserialisation.GetValueOrDefault< string>(json, "message");

            base.Deserialise(json);
        }
    }
}
