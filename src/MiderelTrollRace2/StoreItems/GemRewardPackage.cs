/*
 * A reward package holding Gems. Encrypt re-stores them under a random int key, and decryptedGems
 * decodes or encodes through StoreDataEncrypter using that key.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class GemRewardPackage : EvneDor.Store.Core.StoreRewardPackage
   {
      public int Gems;
		private int pKey = 0;

		public int decryptedGems
		{
			get
			{
				return StoreDataEncrypter.Decrypt(Gems, pKey);
			}
			set
			{
				Gems = StoreDataEncrypter.Encrypt(value, pKey);
			}
		}

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage";

         // Writes the stored field, so after Encrypt this is the encoded form rather than
         // decryptedGems.
         json["Gems"] = Gems;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Gems = (int)json.GetValueOrDefault<long>("Gems", default(long));

         base.Deserialise(json);
      }
		/// <summary>
		/// The key is set before the setter, which reads it. Gems must still hold the plain value,
		/// so run this once after loading.
		/// </summary>
		public override void Encrypt()
		{
			pKey = StoreDataEncrypter.RandomKey_Int();
			decryptedGems = Gems;
		}
      #endregion
   }
}
