/*
 * Obsolete reward that names an item and a store by two strings, both encoded by Encrypt under one
 * shared random string key. The decryptedItemRef and decryptedStoreRef properties decode or encode
 * through StoreDataEncrypter with that key. Using the type raises the compiler's obsolete warning
 * pointing at the Store.Core replacement.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	[Obsolete("Please use EvneDor.Store.Core.ItemReferenceReward instead.")]
	public class ItemReferenceReward : EvneDor.Store.Core.StoreRewardPackage
   {
      public string ItemRef;
      public string StoreRef;
		private string pKey = null;

		public string decryptedItemRef
		{
			get
			{
				return EvneDor.Store.Core.StoreDataEncrypter.Decrypt(ItemRef, pKey);
			}
			set
			{
				ItemRef = EvneDor.Store.Core.StoreDataEncrypter.Encrypt(value, pKey);
			}
		}
		public string decryptedStoreRef
		{
			get
			{
				return EvneDor.Store.Core.StoreDataEncrypter.Decrypt(StoreRef, pKey);
			}
			set
			{
				StoreRef = EvneDor.Store.Core.StoreDataEncrypter.Encrypt(value, pKey);
			}
		}

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward";

         json["ItemRef"] = ItemRef;
         json["StoreRef"] = StoreRef;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         ItemRef = json.GetValueOrDefault<string>("ItemRef", default(string));
         StoreRef = json.GetValueOrDefault<string>("StoreRef", default(string));

         base.Deserialise(json);
      }
		public override void Encrypt()
		{
			// Both setters below read pKey, so the key is set first. ItemRef and StoreRef are
			// encoded under the same key, and a second call would encode strings that are already
			// encoded.
			pKey = EvneDor.Store.Core.StoreDataEncrypter.RandomKey_String(16);
			decryptedItemRef = ItemRef;
			decryptedStoreRef = StoreRef;
		}
      #endregion
   }
}
