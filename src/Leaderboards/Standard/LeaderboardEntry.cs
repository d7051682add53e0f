/*
 * Converts a leaderboard row holding a user, a score and whether it is the local player to and
 * from a string-keyed dictionary, tagging it with its class name; the optional Image texture is
 * never written or read.
 */
namespace EvneDor.Leaderboards.Standard
{
    using System.Collections.Generic;
    using UnityEngine;

    public class LeaderboardEntry : SelnoRelObject
    {
        public UserAccount.Common.BasicSocialUserInformation User;
        public long Score;
        public bool IsMe;

        // Optionals
        public Texture2D Image;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);

            // Set after the base call, so it replaces any "$classname" the base may have written.
            json["$classname"] = "EvneDor.Leaderboards.Standard.LeaderboardEntry";

            json["User"] = this.User;
            json["Score"] = this.Score;
            json["IsMe"] = this.IsMe;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // The nested User dictionary is rebuilt into an object and cast, which throws if a
            // non-null object of another type comes back.
            this.User = (UserAccount.Common.BasicSocialUserInformation)EvneDor.EvneDorTools.ConvertObject(json.GetValueOrDefault<Dictionary<string, object>>("User"));
            this.Score = json.GetValueOrDefault<long>("Score");
            this.IsMe = json.GetValueOrDefault<bool>("IsMe");

            base.Deserialise(json);
        }
    }
}
