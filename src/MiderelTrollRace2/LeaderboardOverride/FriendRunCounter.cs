/*
 * Models a reply that lists, for each friend, a social user record and a Count, and also defines
 * that per-friend record. GetFriendRaceCountsResponse turns each element of "FriendCounters" into
 * a FriendRunCounter with ConvertArray. Each FriendRunCounter then converts its own "User"
 * dictionary with ConvertObject.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.UserAccount.Common;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
   public class FriendRunCounter : SelnoRelObject
   {

      public BasicSocialUserInformation User;
      public int Count;

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter";

         json["User"] = User;
         json["Count"] = Count;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         // The explicit cast throws InvalidCastException when the converted value is not a
         // BasicSocialUserInformation; a null result stays null.
         User = (BasicSocialUserInformation)EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("User", default(Dictionary<string, object>)));
         Count = (int)json.GetValueOrDefault<long>("Count", default(long));

         base.Deserialise(json);
      }
      #endregion
   }
   /// <summary>
   /// Reply wrapper whose only field of its own is the FriendCounters array.
   /// </summary>
   public class GetFriendRaceCountsResponse : SelnoRelResponse
   {
      public FriendRunCounter[] FriendCounters;

      #region Serialisation
      protected override void SerialiseMembers(Dictionary<string, object> json)
      {
         base.SerialiseMembers(json);
         json["$classname"] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse";

         json["FriendCounters"] = FriendCounters;
      }
      public override void Deserialise(Dictionary<string, object> json)
      {
         FriendCounters = EvneDorTools.ConvertArray<FriendRunCounter>(json.GetValueOrDefault<List<object>>("FriendCounters", default(List<object>)).SafelyToArray<object>());

         base.Deserialise(json);
      }
      #endregion
   }


}
