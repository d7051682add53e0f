/*
 * Holds a Coins cost that Encrypt re-stores in encoded form under a fresh random int key.
 * decryptedCoins maps between the stored and plain values through StoreDataEncrypter.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class CoinPackage : StoreCostPackage
   {
      public int Coins;
		private int pKey = 0;

		public int decryptedCoins
		{
			get
			{
				return StoreDataEncrypter.Decrypt(Coins, pKey);
			}
			set
			{
				Coins = StoreDataEncrypter.Encrypt(value, pKey);
			}
		}

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.CoinPackage";

         json["Coins"] = Coins;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Coins = (int)json.GetValueOrDefault<long>("Coins", default(long));

         base.Deserialise(json);
      }
		/// <summary>
		/// Treats Coins as the plain value, so call it once after Deserialise. The key is replaced
		/// before the setter runs, and a second call would encode the stored value again.
		/// </summary>
		public override void Encrypt()
		{
			pKey = StoreDataEncrypter.RandomKey_Int();
			decryptedCoins = Coins;
		}
      #endregion
   }
}
