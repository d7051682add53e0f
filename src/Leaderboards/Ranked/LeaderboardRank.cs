/*
 * Holds one band of a ranked leaderboard: its entries, a RankIndex and a RankBoundary. They are
 * moved to and from a JSON-style dictionary under keys that match the field names, and the base
 * type's members are handled after them.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.Leaderboards.Ranked
{
   public class LeaderboardRank : SelnoRelObject
   {

      public LeaderboardEntry[] Entries;
      public int RankIndex;
      public int RankBoundary;

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.Leaderboards.Ranked.LeaderboardRank";

         json["Entries"] = Entries;
         json["RankIndex"] = RankIndex;
         json["RankBoundary"] = RankBoundary;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         Entries = EvneDorTools.ConvertArray<LeaderboardEntry>(json.GetValueOrDefault<List<object>>("Entries", default(List<object>)).SafelyToArray<object>());
         // Numbers arrive as long and are narrowed to int. In an unchecked context a value past
         // int.MaxValue wraps, so 2147483648 becomes -2147483648.
         RankIndex = (int)json.GetValueOrDefault<long>("RankIndex", default(long));
         RankBoundary = (int)json.GetValueOrDefault<long>("RankBoundary", default(long));

         base.Deserialise(json);
      }
      #endregion
   }
}
