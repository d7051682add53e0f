/*
 * A GenericUpgrade subtype differing only in the "$classname" it records. Because that key is
 * written after base.SerialiseMembers, this name overrides the base one.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
   public class MiderelUpgrade : GenericUpgrade
   {

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.MiderelUpgrade";

         json["Level"] = Level;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Level = (int)json.GetValueOrDefault<long>("Level", default(long));

         base.Deserialise(json);
      }
      #endregion
   }
}
