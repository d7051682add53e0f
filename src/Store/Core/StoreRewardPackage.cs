/*
 * Root for reward packages. It writes its own "$classname" after the base serialiser and offers an
 * empty virtual Encrypt, which the count, level, coin, gem, tag and item reference rewards
 * override.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.Store.Core
{
   public class StoreRewardPackage : EvneDorSerialisable
   {

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.Store.Core.StoreRewardPackage";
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
