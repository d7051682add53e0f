/*
 * Root for cost packages. It writes its own "$classname" after the base serialiser and offers an
 * empty virtual Encrypt, which the coin, gem, score and token packages override.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.Store.Core
{
   public class StoreCostPackage : EvneDorSerialisable
   {

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.Store.Core.StoreCostPackage";
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         base.Deserialise(json);
      }
      public virtual void Encrypt()
      {

      }
      #endregion
   }
}
