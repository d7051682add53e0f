/*
 * Carries a ranked leaderboard reply as an array of rank groups. Deserialise turns each element of
 * the "Ranks" list into a LeaderboardRank through EvneDorTools.ConvertArray, and SerialiseMembers
 * writes the array back under the same key after the base members.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneDor.Leaderboards.Ranked
{
   public class GetRankedLeaderboardResponse : SelnoRelResponse
   {

      public LeaderboardRank[] Ranks;

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.Leaderboards.Ranked.GetRankedLeaderboardResponse";

         json["Ranks"] = Ranks;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Ranks = EvneDorTools.ConvertArray<LeaderboardRank>(json.GetValueOrDefault<List<object>>("Ranks", default(List<object>)).SafelyToArray<object>());

         base.Deserialise(json);
      }
      #endregion

   }
}
