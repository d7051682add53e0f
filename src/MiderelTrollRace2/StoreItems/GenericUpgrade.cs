/*
 * Base for upgrades, holding a Level. Encrypt chooses a random int key and re-stores Level through
 * decryptedLevel, so the field holds the encoded form; decryptedLevel decodes it with the same
 * key.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	public class GenericUpgrade : EvneDor.Store.Core.StoreRewardPackage
   {
      public int Level;
		/// <summary>
		/// Private and never written to the dictionary; it only changes inside Encrypt.
		/// </summary>
		private int pKey = 0;

		public int decryptedLevel
		{
			get
			{
				return EvneDor.Store.Core.StoreDataEncrypter.Decrypt(Level, pKey);
			}
			set
			{
				Level = EvneDor.Store.Core.StoreDataEncrypter.Encrypt(value, pKey);
			}
		}

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade";

         json["Level"] = Level;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Level = (int)json.GetValueOrDefault<long>("Level", default(long));

         base.Deserialise(json);
      }
		/// <summary>
		/// Reads Level as plain, so it belongs once after Deserialise; calling it again would
		/// encode the stored value a second time.
		/// </summary>
		public override void Encrypt()
		{
			pKey = EvneDor.Store.Core.StoreDataEncrypter.RandomKey_Int();
			decryptedLevel = Level;
		}
      #endregion
   }
}
