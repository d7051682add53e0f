/*
 * Inherits everything from GenericUpgrade and only records its own "$classname", written after the
 * base so that it replaces the base name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
   public class RocketUpgrade : GenericUpgrade
   {

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.RocketUpgrade";

         json["Level"] = Level;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         // Read again, from the same key, by the base Deserialise.
         Level = (int)json.GetValueOrDefault<long>("Level", default(long));

         base.Deserialise(json);
      }
      #endregion
   }
}
