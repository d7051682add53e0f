/*
 * A reward package holding Coins. Encrypt re-stores them under a random int key, and
 * decryptedCoins decodes or encodes through StoreDataEncrypter with that key.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class CoinRewardPackage : EvneDor.Store.Core.StoreRewardPackage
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
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage";

         // Writes the stored field as is, so after Encrypt the dictionary receives the encoded
         // value, not decryptedCoins.
         json["Coins"] = Coins;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Coins = (int)json.GetValueOrDefault<long>("Coins", default(long));

         base.Deserialise(json);
      }
		/// <summary>
		/// pKey must change first because the setter reads it. Coins is taken as plain, so this
		/// belongs once per loaded object.
		/// </summary>
		public override void Encrypt()
		{
			pKey = StoreDataEncrypter.RandomKey_Int();
			decryptedCoins = Coins;
		}
      #endregion
   }
}
