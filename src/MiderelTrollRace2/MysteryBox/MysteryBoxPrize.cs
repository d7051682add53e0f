/*
 * Describes one prize entry: a name, a probability held as a double, and quantityMin and
 * quantityMax integers. They are moved to and from the dictionary under lower-camel keys that
 * match the fields.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.MysteryBox
{
   public class MysteryBoxPrize : SelnoRelObject
   {
      public string prizeName;
      public double probability;
      public int quantityMin;
      public int quantityMax;

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxPrize";

         json["prizeName"] = prizeName;
         json["probability"] = probability;
         json["quantityMin"] = quantityMin;
         json["quantityMax"] = quantityMax;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         // null is passed as the fallback for prizeName.
         prizeName = json.GetValueOrDefault<string>("prizeName", default(string));
         probability = json.GetValueOrDefault<double>("probability", default(double));
         // quantityMin and quantityMax are read independently, and no ordering between them is
         // checked here.
         quantityMin = (int)json.GetValueOrDefault<long>("quantityMin", default(long));
         quantityMax = (int)json.GetValueOrDefault<long>("quantityMax", default(long));

         base.Deserialise(json);
      }
      #endregion
   }
}
