/*
 * Moves a ranked leaderboard reply, made of an int array and a long score, to and from a
 * string-keyed dictionary. Base members are written before its own fields and read after them.
 */
using System.Collections.Generic;

namespace EvneDor.Leaderboards.Ranked
{
    public class GetRanksListResponse : SelnoRelResponse
    {
        public int[]                           Ranks;
        public long                            OwnScore;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            // This is set after the base call, so this type tag replaces any value the base wrote
            // under the same key.
            json["$classname"]                              = "EvneDor.Leaderboards.Ranked.GetRanksListResponse";
            json["Ranks"]                                   = Ranks;
            json["OwnScore"]                                = OwnScore;
        }
        
        public override void Deserialise(Dictionary<string, object> json)
        {
            // The list of objects read from "Ranks" is turned into an object array and then
            // converted element by element to int.
            Ranks                                           = EvneDorTools.ConvertArray<int>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Ranks")));
            OwnScore                                        = SafeDeserialisation.GetValueOrDefault<long>(json, "OwnScore");
            base.Deserialise(json);
        }
    }
}
