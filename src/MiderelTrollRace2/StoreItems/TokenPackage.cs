/*
 * Holds a Tokens cost. Encrypt re-stores it under a random int key, and decryptedTokens maps
 * between the stored and plain values through StoreDataEncrypter.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class TokenPackage : StoreCostPackage
   {
      public int Tokens;
		private int pKey = 0;

		public int decryptedTokens
		{
			get
			{
				return StoreDataEncrypter.Decrypt(Tokens, pKey);
			}
			set
			{
				Tokens = StoreDataEncrypter.Encrypt(value, pKey);
			}
		}

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.TokenPackage";

         json["Tokens"] = Tokens;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Tokens = (int)json.GetValueOrDefault<long>("Tokens", default(long));

         base.Deserialise(json);
      }
		/// <summary>
		/// The key is set before the setter reads it. Tokens must still be plain, so call this only
		/// once after loading.
		/// </summary>
		public override void Encrypt()
		{
			pKey = StoreDataEncrypter.RandomKey_Int();
			decryptedTokens = Tokens;
		}
      #endregion
   }
}
