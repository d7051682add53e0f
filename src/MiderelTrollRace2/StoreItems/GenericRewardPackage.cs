/*
 * Reward package holding a Count. Encrypt picks a random int key and routes Count through the
 * decryptedCount setter, so the field ends up in encoded form. The boost, skateboard and score
 * multiplier packages inherit all of this unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class GenericRewardPackage : EvneDor.Store.Core.StoreRewardPackage
   {
      public int Count;
		/// <summary>
		/// Private and not serialised, so a freshly deserialised object keeps this initial value
		/// until Encrypt runs.
		/// </summary>
		private int pKey = 0;

		public int decryptedCount
		{
			get
			{
				return EvneDor.Store.Core.StoreDataEncrypter.Decrypt(Count, pKey);
			}
			set
			{
				Count = EvneDor.Store.Core.StoreDataEncrypter.Encrypt(value, pKey);
			}
		}

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.GenericRewardPackage";

         json["Count"] = Count;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Count = (int)json.GetValueOrDefault<long>("Count", default(long));

         base.Deserialise(json);
      }
		/// <summary>
		/// Count is read as plain and written back encoded, so a second call would encode the
		/// encoded value under a new key.
		/// </summary>
		public override void Encrypt()
		{
			pKey = EvneDor.Store.Core.StoreDataEncrypter.RandomKey_Int();
			decryptedCount = Count;
		}
      #endregion
   }
}
