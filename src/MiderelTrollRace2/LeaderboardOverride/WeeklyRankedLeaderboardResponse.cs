/*
 * Extends the ranked leaderboard reply with a WeekNumber and a CurrentWeekEndTime. These are read
 * and written alongside the Ranks array that the base type also handles.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Leaderboards.Ranked;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
   public class WeeklyRankedLeaderboardResponse : GetRankedLeaderboardResponse
   {

      public int WeekNumber;
      /// <summary>
      /// Kept as long with no narrowing, unlike WeekNumber, so the full 64-bit value read from the
      /// dictionary survives.
      /// </summary>
      public long CurrentWeekEndTime;

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.WeeklyRankedLeaderboardResponse";

         json["WeekNumber"] = WeekNumber;
         json["CurrentWeekEndTime"] = CurrentWeekEndTime;
         json["Ranks"] = Ranks;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         WeekNumber = (int)json.GetValueOrDefault<long>("WeekNumber", default(long));
         CurrentWeekEndTime = json.GetValueOrDefault<long>("CurrentWeekEndTime", default(long));
         // base.Deserialise below converts "Ranks" again, and the array it builds is the one left
         // in the field.
         Ranks = EvneDorTools.ConvertArray<LeaderboardRank>(json.GetValueOrDefault<List<object>>("Ranks", default(List<object>)).SafelyToArray<object>());

         base.Deserialise(json);
      }
      #endregion


   }
}
