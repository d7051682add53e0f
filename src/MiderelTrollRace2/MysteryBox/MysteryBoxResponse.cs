/*
 * Carries a mystery box setup: an IsEnabled flag, a MaxAdViews count and a PrizeList whose
 * elements EvneDorTools.ConvertArray converts into MysteryBoxPrize objects.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.MysteryBox
{
   public class MysteryBoxResponse : SelnoRelResponse
   {

      public bool IsEnabled;
      public int MaxAdViews;
      public MysteryBoxPrize[] PrizeList;

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxResponse";

         json["IsEnabled"] = IsEnabled;
         json["MaxAdViews"] = MaxAdViews;
         json["PrizeList"] = PrizeList;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         // IsEnabled is read as bool with false as the fallback, and MaxAdViews is read as long
         // and narrowed to int. base.Deserialise runs last.
         IsEnabled = json.GetValueOrDefault<bool>("IsEnabled", default(bool));
         MaxAdViews = (int)json.GetValueOrDefault<long>("MaxAdViews", default(long));
         PrizeList = EvneDorTools.ConvertArray<MysteryBoxPrize>(json.GetValueOrDefault<List<object>>("PrizeList", default(List<object>)).SafelyToArray<object>());

         base.Deserialise(json);
      }
      #endregion
   }
}
