/*
 * Holds a Score cost. Encrypt re-stores it under a random int key, and decryptedScore converts
 * between the stored and plain values through StoreDataEncrypter.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class ScorePackage : StoreCostPackage
   {
      public int Score;
		private int pKey = 0;

		public int decryptedScore
		{
			get
			{
				return StoreDataEncrypter.Decrypt(Score, pKey);
			}
			set
			{
				Score = StoreDataEncrypter.Encrypt(value, pKey);
			}
		}

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.ScorePackage";

         json["Score"] = Score;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Score = (int)json.GetValueOrDefault<long>("Score", default(long));

         base.Deserialise(json);
      }
		/// <summary>
		/// Score is taken as the plain value and written back encoded under the new key, so running
		/// this twice would encode it again.
		/// </summary>
		public override void Encrypt()
		{
			pKey = StoreDataEncrypter.RandomKey_Int();
			decryptedScore = Score;
		}
      #endregion
   }
}
