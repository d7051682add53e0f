/*
 * Carries three integers, Rank, WeekNumber and OldScore, exchanged through the JSON-style
 * dictionary under keys that match the field names. This type's "$classname" is written after the
 * base response's members.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Leaderboards.Ranked;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
   public class GetLastWeeksLeaderboardRankResponse : SelnoRelResponse
   {

      public int Rank;
      public int WeekNumber;
      public int OldScore;

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRankResponse";

         json["Rank"] = Rank;
         json["WeekNumber"] = WeekNumber;
         json["OldScore"] = OldScore;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         // Each value is read as long with 0 passed as the fallback, then narrowed to int.
         // base.Deserialise runs only after these fields are set.
         Rank = (int)json.GetValueOrDefault<long>("Rank", default(long));
         WeekNumber = (int)json.GetValueOrDefault<long>("WeekNumber", default(long));
         OldScore = (int)json.GetValueOrDefault<long>("OldScore", default(long));

         base.Deserialise(json);
      }
      #endregion


   }
}
