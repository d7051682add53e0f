// Stand-in for the game's server: the reply to each request class, computed from the request and
// the data file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SelnoRelServer
{
    public partial class Server
    {
        private const string Acknowledged = "EvneDor.SelnoRelResponse";

        // Sessions handed out: session id to the anonymous identifier it was made for.
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        private JsonObject ReplyTo(string classname, JsonObject request, Dictionary<string, string> headers)
        {
            switch (classname)
            {
                case "EvneDor.SelnoRelSessionRequest":
                    string identifier = (string)request["AnonymousIdentifier"];
                    if (Strings("takenIdentifiers").Contains(identifier)) identifier = NewId();
                    string sessionId = NewId();
                    sessions[sessionId] = identifier;
                    return Reply("EvneDor.SelnoRelSession", "SessionId", sessionId, "SessionHandler", NewId(), "AnonymousIdentifier", identifier);

                case "EvneDor.Analytics.Events.SessionStartRequest":
                    return Reply("EvneDor.Analytics.Events.SessionIdResponse", "SessionId", NewId());
                case "EvneDor.Analytics.Events.EventLog":
                    Console.WriteLine("event " + request["EventKey"] + " " + request["Parameters"]?.ToJsonString());
                    return Reply(Acknowledged);
                case "EvneDor.Analytics.Events.SessionEndRequest":
                    return Reply(Acknowledged);

                case "EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampRequest":
                case "EvneDor.StaticDataAPI.Core.GetStaticDataRequest":
                case "EvneDor.StaticDataAPI.Core.GetStaticDataRequestIfNewer":
                    JsonObject document = Document((string)request["DocumentName"], (string)request["VariationName"]);
                    if (document == null) return Reply("EvneDor.SelnoRelError", "message", "No such document " + request["DocumentName"]);
                    bool whole = classname.EndsWith("GetStaticDataRequest")
                        || (classname.EndsWith("IfNewer") && (long)request["TimeStamp"] < (long)document["TimeStamp"]);
                    return whole
                        ? Reply("EvneDor.StaticDataAPI.Core.GetStaticDataResponse", "TimeStamp", document["TimeStamp"], "VariationName", document["VariationName"], "StaticData", document["StaticData"])
                        : Reply("EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampResponse", "TimeStamp", document["TimeStamp"], "VariationName", document["VariationName"]);

                case "EvneDor.Store.Core.GetStoreFronts":
                    return Reply("EvneDor.Store.Core.GetStoreFrontsResponse", "StoreFronts", Data["storeFronts"] ?? new JsonArray());
                case "EvneDor.Store.Core.PurchaseStoreItem":
                    JsonNode front = Find(Data["storeFronts"], "Name", (string)request["StoreFrontName"]);
                    JsonNode item = front == null ? null : Find(front["Items"], "Name", (string)request["ItemName"]);
                    if (item == null || !(bool)item["ItemEnabled"])
                        return Reply("EvneDor.Store.Core.PurchaseFailed", "message", front == null ? "No such store" : item == null ? "No such item" : "Item is not enabled");
                    return Reply(Acknowledged);

                case "EvneDor.Store.FlashSales.GetFlashSales":
                    return Reply("EvneDor.Store.FlashSales.GetFlashSalesResponse", "FlashSaleGroups", Data["flashSaleGroups"] ?? new JsonArray());
                case "EvneDor.Store.FlashSales.PurchaseFlashSale":
                case "EvneDor.Store.FlashSales.WitnessFlashSale":
                    JsonNode group = Find(Data["flashSaleGroups"], "FlashSaleGroupId", (int)request["FlashSaleGroupId"]);
                    if (group == null) return Reply("EvneDor.SelnoRelError", "message", "No such flash sale group");
                    if (Find(group["Sales"], "FlashSaleId", (int)request["FlashSaleId"]) == null) return Reply("EvneDor.SelnoRelError", "message", "No such flash sale");
                    return Reply(Acknowledged);

                case "EvneDor.Store.RewardCode.RedeemRewardCode":
                    JsonNode rewards = Data["rewardCodes"]?[(string)request["RewardCode"] ?? ""];
                    return rewards == null
                        ? Reply("EvneDor.Store.RewardCode.NoSuchRewardCode", "message", "No such reward code")
                        : Reply("EvneDor.Store.RewardCode.RedeemRewardCodeResponse", "RewardItems", rewards);

                case "EvneDor.Leaderboards.Standard.SubmitScore":
                    return SubmitScore(request, headers);

                case "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxRequest":
                    return Data["mysteryBox"] != null ? Data["mysteryBox"].DeepClone().AsObject() : Reply("EvneDor.SelnoRelError", "message", "No mystery box");

                default:
                    return Reply("EvneDor.SelnoRelError", "message", "Unknown request class " + classname);
            }
        }

        /// <summary>
        /// Keeps each player's best score for the key, in the order Ascending asks, and answers
        /// with the board in ranks of ten.
        /// </summary>
        private JsonObject SubmitScore(JsonObject request, Dictionary<string, string> headers)
        {
            bool ascending = (bool)request["Ascending"];
            string key = (string)request["LeaderboardKey"];
            string player;
            if (!headers.TryGetValue("sessionid", out player) || !sessions.TryGetValue(player, out player)) player = "anonymous";

            JsonObject boards = (Data["leaderboards"] ??= new JsonObject()).AsObject();
            JsonArray board = (boards[key] ??= new JsonArray()).AsArray();
            JsonNode mine = Find(board, "Identifier", player);
            long score = (long)request["Score"];
            if (mine == null) board.Add(new JsonObject { ["Identifier"] = player, ["Score"] = score });
            else if (ascending ? score < (long)mine["Score"] : score > (long)mine["Score"]) mine["Score"] = score;

            List<JsonNode> ordered = (ascending ? board.OrderBy(e => (long)e["Score"]) : board.OrderByDescending(e => (long)e["Score"])).ToList();
            JsonArray ranks = new JsonArray();
            for (int start = 0; start < ordered.Count; start += 10)
            {
                JsonArray entries = new JsonArray();
                foreach (JsonNode entry in ordered.Skip(start).Take(10))
                    entries.Add(Reply("EvneDor.Leaderboards.Standard.LeaderboardEntry",
                        "User", Reply("EvneDor.UserAccount.Common.BasicSocialUserInformation", "Identifier", (string)entry["Identifier"], "DisplayName", (string)entry["Identifier"]),
                        "Score", (long)entry["Score"], "IsMe", (string)entry["Identifier"] == player));
                ranks.Add(Reply("EvneDor.Leaderboards.Ranked.LeaderboardRank", "Entries", entries, "RankIndex", ranks.Count,
                    "RankBoundary", (long)ordered[Math.Min(start + 9, ordered.Count - 1)]["Score"]));
            }
            return Reply("EvneDor.Leaderboards.Ranked.GetRankedLeaderboardResponse", "Ranks", ranks);
        }

        private JsonObject Document(string name, string variation)
        {
            JsonObject document = Data["documents"]?[name ?? ""] as JsonObject;
            return document != null && (variation == null || (string)document["VariationName"] == variation) ? document : null;
        }

        private IEnumerable<string> Strings(string name)
        {
            return (Data[name] as JsonArray ?? new JsonArray()).Select(node => (string)node);
        }

        private static JsonNode Find(JsonNode list, string field, object value)
        {
            return (list as JsonArray ?? new JsonArray()).FirstOrDefault(node => node[field]?.ToString() == value?.ToString());
        }

        private static string NewId() { return Guid.NewGuid().ToString("N"); }
    }
}
