/*
 * Defines a request with no fields of its own. Serialising only sets "$classname" to this type's
 * name on top of what the base request writes, and deserialising defers wholly to the base.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.MysteryBox
{
   public class MysteryBoxRequest : SelnoRelRequest
   {

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxRequest";
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         base.Deserialise(json);
      }
      #endregion
   }
}
