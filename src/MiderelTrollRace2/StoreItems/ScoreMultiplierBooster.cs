/*
 * A GenericRewardPackage subtype with no fields of its own. It re-emits Count and records its own
 * "$classname" over the base one; decryptedCount and Encrypt are inherited.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
   public class ScoreMultiplierBooster : GenericRewardPackage
   {

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierBooster";

         json["Count"] = Count;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Count = (int)json.GetValueOrDefault<long>("Count", default(long));

         base.Deserialise(json);
      }
      #endregion
   }
}
