/*
 * Inherits Level, decryptedLevel and Encrypt from GenericUpgrade and only changes the recorded
 * "$classname", which it writes after the base so that its own name is what remains.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
   public class DoubleJumpUpgrade : GenericUpgrade
   {

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.DoubleJumpUpgrade";

         json["Level"] = Level;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         // Same key as the base read that follows.
         Level = (int)json.GetValueOrDefault<long>("Level", default(long));

         base.Deserialise(json);
      }
      #endregion
   }
}
