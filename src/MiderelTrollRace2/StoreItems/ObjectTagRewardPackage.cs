/*
 * Obsolete reward that carries a single Tag string, which Encrypt re-stores under a random string
 * key. decryptedTag decodes or encodes it through StoreDataEncrypter with that key, and using the
 * type triggers the compiler's obsolete warning.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
	[Obsolete("Please use EvneDor.Store.Core.ObjectTagRewardPackage instead.")]
	public class ObjectTagRewardPackage : EvneDor.Store.Core.StoreRewardPackage
   {
      public string Tag;
		private string pKey = null;

		public string decryptedTag
		{
			get
			{
				return StoreDataEncrypter.Decrypt(Tag, pKey);
			}
			set
			{
				Tag = StoreDataEncrypter.Encrypt(value, pKey);
			}
		}

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.StoreItems.ObjectTagRewardPackage";

         json["Tag"] = Tag;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Tag = json.GetValueOrDefault<string>("Tag", default(string));

         base.Deserialise(json);
      }
		/// <summary>
		/// Sets pKey before the setter reads it and treats Tag as plain, so it belongs once per
		/// loaded object.
		/// </summary>
		public override void Encrypt()
		{
			pKey = StoreDataEncrypter.RandomKey_String(16);
			decryptedTag = Tag;
		}
      #endregion
   }
}
