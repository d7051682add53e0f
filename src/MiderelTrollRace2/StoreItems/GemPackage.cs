/*
 * Holds a Gems cost. Encrypt re-stores it in encoded form under a random int key, and
 * decryptedGems converts between the stored and plain values through StoreDataEncrypter.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class GemPackage : StoreCostPackage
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
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.GemPackage";

         json["Gems"] = Gems;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Gems = (int)json.GetValueOrDefault<long>("Gems", default(long));

         base.Deserialise(json);
      }
		/// <summary>
		/// Reads Gems as plain before the setter encodes it under the new key. Repeating the call
		/// would encode the already-stored value again.
		/// </summary>
		public override void Encrypt()
		{
			pKey = StoreDataEncrypter.RandomKey_Int();
			decryptedGems = Gems;
		}
      #endregion
   }
}
