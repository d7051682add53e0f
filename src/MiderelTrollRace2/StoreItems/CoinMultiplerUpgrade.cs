/*
 * A GenericUpgrade subtype with no new state. It re-emits Level and swaps in its own "$classname";
 * Encrypt and decryptedLevel behave exactly as in GenericUpgrade.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
   public class CoinMultiplerUpgrade : GenericUpgrade
   {

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.CoinMultiplerUpgrade";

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
