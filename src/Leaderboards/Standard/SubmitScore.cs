/*
 * Carries a score, a leaderboard key and a sort-direction flag as a request that is written to and
 * read back from a string-keyed dictionary, with each override also calling the base class.
 */
using System.Collections.Generic;

namespace EvneDor.Leaderboards.Standard
{
	public class SubmitScore: SelnoRelRequest
	{
		public long Score;
		public string LeaderboardKey;
		public bool Ascending;

		protected override void SerialiseMembers(global::System.Collections.Generic.Dictionary<string,object> json)
		{
			base.SerialiseMembers(json);
			// Set after the base call, so it replaces any value the base wrote under this key.
			json["$classname"] = "EvneDor.Leaderboards.Standard.SubmitScore";
			json["Score"] = Score;
			json["LeaderboardKey"] = LeaderboardKey;
			json["Ascending"] = Ascending;
			}
			
		public override void Deserialise(global::System.Collections.Generic.Dictionary<string,object> json)
		{
			Score = SafeDeserialisation.GetValueOrDefault<long>(json,"Score");
			LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>(json,"LeaderboardKey");
			Ascending = SafeDeserialisation.GetValueOrDefault<bool>(json,"Ascending");
			// The base fields are read after this class's own fields, the reverse of the serialise
			// order.
			base.Deserialise(json);
		}
	}
}
