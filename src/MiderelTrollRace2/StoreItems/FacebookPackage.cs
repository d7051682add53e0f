/*
 * A cost package with no fields and no Encrypt override, so the empty virtual Encrypt of
 * StoreCostPackage applies. Serialising only swaps in this type's "$classname".
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
   public class FacebookPackage : StoreCostPackage
   {

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.FacebookPackage";
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         base.Deserialise(json);
      }

      #endregion
   }
}
