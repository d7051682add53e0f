/*
 * xUnit tests that run game-level features against the Harness test server: analytics events and
 * sessions, static data downloads and caches, store fronts, flash sales, leaderboards and mystery
 * boxes. Most tests send through a BasicSelnoRelter or the manager's AuthenticatedSelnoRelter.
 * They use Harness.Send for a single request and its reply, or Harness.PlayUntil to wait on
 * asynchronous work, then check the typed objects the replies were deserialised into. Server
 * contents come from harness.Server.Data, and files written with harness.WriteResource supply
 * pre-cached data that is read without the network. One test needs no server and feeds a reply
 * string straight into HandleResponses.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using EvneDor;
using EvneDor.Analytics.Manager;
using EvneDor.Elrotra.StoreItems;
using EvneDor.Leaderboards.Ranked;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.MiderelTrollRace2.MysteryBox;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.StaticDataAPI.Core;
using EvneDor.StaticDataAPI.StaticDataCache;
using EvneDor.StaticDataAPI.StaticDataManager;
using EvneDor.Store.Core;
using EvneDor.Store.FlashSales;
using EvneDor.Leaderboards.Standard;
using UnityEngine;
using Xunit;
using DataCache = EvneDor.StaticDataAPI.SelnoRelStaticDataCache.SelnoRelStaticDataCache;

public class GameRequestTests
{
    /// <summary>
    /// Full class names of analytics requests; harness.Received takes such a name and returns the
    /// bodies the server recorded for it, in arrival order.
    /// </summary>
    private const string EventLog = "EvneDor.Analytics.Events.EventLog";
    private const string SessionStart = "EvneDor.Analytics.Events.SessionStartRequest";

    [Fact]
    public void AnalyticsSendsEventsOnlineAndCachesThemOffline()
    {
        using (var harness = new Harness())
        {
            // Logged before the session reply: held in memory, then sent with the session's ID.
            AnalyticsManager.Initialise("1.0.0", "player", new[] { harness.Endpoint }, 5);
            AnalyticsManager.LogEvent("Jump", new Dictionary<string, object> { { "height", 2 } });
            AnalyticsManager.LogEvent("Land");
            // Both events logged before the session reply reach the server once it arrives. There
            // is one SessionStart, and both events carry the same SessionId, not FAS_NULL.
            Assert.True(Harness.PlayUntil(() => harness.Received(EventLog).Length == 2));
            Assert.Single(harness.Received(SessionStart));
            Assert.Equal(harness.Received(EventLog)[0]["SessionId"].ToString(), harness.Received(EventLog)[1]["SessionId"].ToString());
            Assert.NotEqual("FAS_NULL", harness.Received(EventLog)[0]["SessionId"].ToString());

            Application.internetReachability = NetworkReachability.NotReachable;
            // The note holds a CR LF pair, yet the cache file has one line per event (two lines),
            // so the line break is written escaped; it arrives intact once sent.
            AnalyticsManager.LogEvent("Offline", new Dictionary<string, object> { { "note", "a\r\nb" } });
            AnalyticsManager.LogEvent("StillOffline");
            Harness.PlayFrames(2);
            string cache = Path.Combine(Application.persistentDataPath, "FuzzyAnalytics.log");
            Assert.Equal(2, File.ReadAllLines(cache).Length);

            // Once the network is reachable again, the cached events are sent after the first two
            // and the cache file is deleted.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Assert.True(Harness.PlayUntil(() => harness.Received(EventLog).Length == 4));
            Assert.Equal("a\r\nb", harness.Received(EventLog)[2]["Parameters"]["note"].ToString());
            Assert.False(File.Exists(cache));

            GameObject analytics = Object.FindObjectOfType<AnalyticsManager>().gameObject;
            // A pause and resume inside the reuse window ends the session with one SessionEnd but
            // starts no new session.
            analytics.SendMessage("OnApplicationPause", true);
            analytics.SendMessage("OnApplicationPause", false);
            Assert.True(Harness.PlayUntil(() => harness.Received("EvneDor.Analytics.Events.SessionEndRequest").Length == 1));
            Assert.Single(harness.Received(SessionStart));

            // With no reuse window, a resume starts a new session.
            AnalyticsManager.Initialise("1.0.0", "player", new[] { harness.Endpoint }, 0);
            analytics.SendMessage("OnApplicationPause", true);
            analytics.SendMessage("OnApplicationPause", false);
            // The SessionStart count goes from one to three across this Initialise call and the
            // resume.
            Assert.True(Harness.PlayUntil(() => harness.Received(SessionStart).Length == 3));
        }
    }

    [Fact]
    public void StaticDataIsDownloadedCachedAndUsedOffline()
    {
        using (var harness = new Harness())
        {
            var netter = new BasicSelnoRelter(new List<string> { harness.Endpoint });
            // The cache fetches the GameConfig document through netter and keeps the latest copy;
            // the served copy has StartingCoins 250.
            var cache = new DataCache(netter, "GameConfig");
            GetStaticDataResponse latest = null;
            cache.GetLatestStaticData((error, data) => latest = data);
            Assert.True(Harness.PlayUntil(() => latest != null));
            Assert.Equal(250L, latest.StaticData["StartingCoins"]);
            Assert.Equal(1765000000000L, cache.GetCachedStaticData().TimeStamp);

            // Pointing the connection at an unused port makes the fetch fail, yet the callback
            // still receives data: the copy cached by the first call.
            netter.endPointUrls = new List<string> { "127.0.0.1:" + Harness.FreePort() };
            GetStaticDataResponse offline = null;
            cache.GetLatestStaticData((error, data) => offline = data);
            Assert.True(Harness.PlayUntil(() => offline != null));
            Assert.Equal("Welcome back!", offline.StaticData["Welcome"]);

            // The pre-cache file name is built from the document name and the Default variation,
            // and a cache for Shipped reads Lives 3 from it without any reply.
            harness.WriteResource("PreCache/StaticDataPreCache_Shipped_Default.txt",
                "{\"$classname\":\"EvneDor.StaticDataAPI.Core.GetStaticDataResponse\",\"TimeStamp\":5,\"VariationName\":\"Default\",\"StaticData\":{\"Lives\":3}}");
            Assert.Equal(3L, new DataCache(netter, "Shipped").GetCachedStaticData().StaticData["Lives"]);

            var manager = new GameObject("Config").AddComponent<StaticDataManager>();
            // FromJsonOverwrite fills the manager's serialized fields: its name, its document, its
            // connection name and the update-on-start flag.
            JsonUtility.FromJsonOverwrite("{\"m_ManagerName\":\"Config\",\"m_DocumentName\":\"GameConfig\",\"m_SelnoRelterName\":\"Main\",\"m_UpdateRequestOnStart\":true}", manager);
            // One frame lets the manager register in Managers under m_ManagerName and start its
            // update.
            Harness.PlayFrames(1);
            Assert.Same(manager, StaticDataManager.Managers["Config"]);
            Assert.True(Harness.PlayUntil(() => harness.Received("EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampRequest").Length == 2));
            Object.Destroy(manager);
            Assert.Null(StaticDataManager.Managers["Config"]);
        }
    }

    /// <summary>
    /// Sector cache for GameConfig: at run time it accepts a document only if the document has
    /// StartingCoins, while the build-time check accepts every document.
    /// </summary>
    private class ConfigSector : StaticDataCache
    {
        public override string SectorName { get { return "GameConfig"; } }
        protected override bool RuntimeValidate(Dictionary<string, object> content) { return content.ContainsKey("StartingCoins"); }
        protected override bool BuildtimeValidate(Dictionary<string, object> content) { return true; }
    }

    [Fact]
    public void SectorCacheTakesNewerValidDocumentsAndFallsBack()
    {
        using (var harness = new Harness())
        {
            // The shipped pre-cache holds TimeStamp 1 with StartingCoins 100, which
            // GetDocumentSync returns before any network call.
            harness.WriteResource("PreCache/GameConfig.txt", "{\"$classname\":\"EvneDor.StaticDataAPI.StaticDataCache.CacheState\",\"ClientVersion\":\"1\","
                + "\"StaticDataResponse\":{\"$classname\":\"EvneDor.StaticDataAPI.Core.GetStaticDataResponse\",\"TimeStamp\":1,\"VariationName\":\"Default\",\"StaticData\":{\"StartingCoins\":100}}}");
            var sector = new ConfigSector();
            Assert.Equal(100L, sector.GetDocumentSync()["StartingCoins"]);
            var changes = new List<Dictionary<string, object>>();
            sector.OnDocumentHasChanges += content => changes.Add(content);

            Dictionary<string, object> document = null;
            bool changed = false;
            // The server's copy is newer and valid, so GetDocument reports changes and raises
            // OnDocumentHasChanges once with 250; GetDocumentSync then returns the new copy.
            sector.GetDocument((error, content, changesOccurred) => { document = content; changed = changesOccurred; });
            Assert.True(Harness.PlayUntil(() => document != null));
            Assert.True(changed);
            Assert.Equal(250L, Assert.Single(changes)["StartingCoins"]);
            Assert.Equal(250L, sector.GetDocumentSync()["StartingCoins"]);

            // The served document is edited in place: it gets a later TimeStamp but content
            // without StartingCoins.
            JsonObject served = harness.Server.Data["documents"]["GameConfig"].AsObject();
            served["TimeStamp"] = 1765000000001L;
            served["StaticData"] = new JsonObject { ["Broken"] = true };
            document = null;
            sector.GetDocument((error, content, changesOccurred) => { document = content; changed = changesOccurred; });
            Assert.True(Harness.PlayUntil(() => document != null));
            // The document is newer but fails RuntimeValidate, so it is refused: no changes are
            // reported, the callback gets the kept copy with 250, and no second change event
            // fires.
            Assert.False(changed);
            Assert.Equal(250L, document["StartingCoins"]);
            Assert.Single(changes);
        }
    }

    [Fact]
    public void EditorDownloadBuildsAStaticDataResponse()
    {
        using (var harness = new Harness())
        {
            // A blocking editor call with no cache; the keys of the response keep the order of the
            // server's document.
            GetStaticDataResponse response = DataCache.EditorTools.DownloadEditorGetStaticDataResponse(harness.Endpoint, "GameConfig", "Default");

            Assert.Equal(1765000000000L, response.TimeStamp);
            Assert.Equal("Default", response.VariationName);
            Assert.Equal(new[] { "StartingCoins", "RunSpeed", "Welcome" }, response.StaticData.Keys);
        }
    }

    [Fact]
    public void StoreFrontsArriveTypedAndPurchasesAreAnswered()
    {
        using (var harness = new Harness())
        {
            var netter = new BasicSelnoRelter(new List<string> { harness.Endpoint });
            // Harness.Send returns the request once its reply has been handled, so the response
            // can be read on the same line.
            StoreFront front = ((GetStoreFrontsResponse)Harness.Send(netter, new GetStoreFronts()).selnorelResponse).StoreFronts.Single();

            Assert.Equal("StoreFront 'MainStore' (#1)", StoreFront.GetHeaderTextForCollapsedItem(front));
            StoreItem theme = front.Items[1];
            Assert.Equal(1.5f, theme.DiscountValue);
            Assert.Equal("Forest", Assert.IsType<ThemeRewardPackage>(theme.Rewards[0]).Theme);
            Assert.Equal(5, Assert.IsType<CraftableRewardPackage>(theme.Rewards[1]).Parts.Single().MaxCap);
            // After Encrypt, the decrypted members read back the values the server sent: 5 gems,
            // 500 coins, the Google Play product, the item reference and the tag.
            front.Encrypt();
            Assert.Equal(5, ((GemPackage)front.Items[0].Costs[0]).decryptedGems);
            Assert.Equal(500, ((CoinRewardPackage)front.Items[0].Rewards[0]).decryptedCoins);
            Assert.Equal("forest_theme", ((InAppPurchaseCost)theme.Costs[0]).decryptedGooglePlay);
            Assert.Equal("UPGRADE_MAGNET_LVL1", ((EvneDor.Store.Core.ItemReferenceReward)theme.Rewards[2]).decryptedItemRef);
            Assert.Equal("Skin_Old", ((EvneDor.MiderelTrollRace2.StoreItems.ObjectTagRewardPackage)front.Items[2].Rewards[0]).decryptedTag);

            // Purchases are answered item by item: CoinBag passes with no error, RetiredSkin fails
            // as not enabled, and an unknown store front also fails.
            Assert.Null(Harness.Send(netter, new PurchaseStoreItem { StoreFrontName = "MainStore", ItemName = "CoinBag" }).selnorelError);
            Assert.Equal("Item is not enabled", Assert.IsType<PurchaseFailed>(Harness.Send(netter, new PurchaseStoreItem { StoreFrontName = "MainStore", ItemName = "RetiredSkin" }).selnorelError).message);
            Assert.IsType<PurchaseFailed>(Harness.Send(netter, new PurchaseStoreItem { StoreFrontName = "Elsewhere", ItemName = "CoinBag" }).selnorelError);
        }
    }

    [Fact]
    public void FlashSalesArriveTypedAndAreAnswered()
    {
        using (var harness = new Harness())
        {
            var netter = new BasicSelnoRelter(new List<string> { harness.Endpoint });
            var groups = ((GetFlashSalesResponse)Harness.Send(netter, new GetFlashSales()).selnorelResponse).FlashSaleGroups;

            FlashSale sale = groups.Single().Sales.Single();
            Assert.Equal(5, groups[0].Priority);
            // The sale's only restriction is already met, and its cost and reward arrive typed as
            // GemPackage and MagnetUpgrade.
            Assert.True(sale.Restrictions.Single().IsRestrictionRequirementMet);
            Assert.Equal(3, ((GemPackage)sale.Costs.Single()).Gems);
            Assert.Equal(2, Assert.IsType<MagnetUpgrade>(sale.Rewards.Single()).Level);
            Assert.Equal(1765086400000L, sale.EndTime);
            Assert.Equal("Missed it?", sale.DialogInfo.Title);
            Assert.Equal("Magnets half price", sale.BannerInfo.Message);

            // The pair 1, 7 names the served sale and is answered for both purchase and witness;
            // the pair 1, 99 gets a No such flash sale error.
            Assert.NotNull(Harness.Send(netter, new PurchaseFlashSale(1, 7)).selnorelResponse);
            Assert.NotNull(Harness.Send(netter, new WitnessFlashSale(1, 7)).selnorelResponse);
            Assert.Equal("No such flash sale", Harness.Send(netter, new WitnessFlashSale(1, 99)).selnorelError.message);
        }
    }

    [Fact]
    public void SubmittedScoreIsPlacedOnTheRankedBoard()
    {
        using (var harness = new Harness())
        {
            AuthenticatedSelnoRelter netter = SelnoRelterManager.Instance.GetSelnoRelter();
            Assert.True(Harness.PlayUntil(() => netter.Session != null));
            // Submitting 500 returns the ranked board with the player's entry placed between 900
            // and 300 and marked IsMe, under the session's anonymous identifier.
            var reply = (GetRankedLeaderboardResponse)Harness.Send(netter, new SubmitScore { LeaderboardKey = "Distance", Score = 500 }).selnorelResponse;

            LeaderboardEntry[] entries = reply.Ranks.Single().Entries;
            Assert.Equal(new long[] { 900, 500, 300 }, entries.Select(entry => entry.Score));
            Assert.True(entries[1].IsMe);
            Assert.Equal(netter.Session.AnonymousIdentifier, entries[1].User.Identifier);

            // A second submit of 100 with Ascending set gives 100, 300, 900: the player's entry
            // now holds 100, the 500 is gone, and the order runs low to high.
            reply = (GetRankedLeaderboardResponse)Harness.Send(netter, new SubmitScore { LeaderboardKey = "Distance", Score = 100, Ascending = true }).selnorelResponse;
            Assert.Equal(new long[] { 100, 300, 900 }, reply.Ranks.Single().Entries.Select(entry => entry.Score));
        }
    }

    [Fact]
    public void LeaderboardRepliesDeserialise()
    {
        // This test opens no harness: the reply text goes to HandleResponses directly, so nothing
        // depends on the endpoint.
        var netter = new BasicSelnoRelter(new List<string> { "127.0.0.1:9" });
        var requests = new SelnoRelRequest[] { new SubmitScore(), new SubmitScore(), new SubmitScore(), new SubmitScore() };
        string user = "{\"$classname\":\"EvneDor.UserAccount.Common.BasicSocialUserInformation\",\"DisplayName\":\"Ann\"}";
        // The replies sit in the r array in request order, and each $classname picks the type a
        // reply is deserialised into, so requests[0] gets the weekly board and requests[3] the
        // friend counters.
        netter.HandleResponses("{\"r\":[{\"$classname\":\"EvneDor.MiderelTrollRace2.LeaderboardOverride.WeeklyRankedLeaderboardResponse\",\"WeekNumber\":50,\"CurrentWeekEndTime\":1765670400000,"
            + "\"Ranks\":[{\"$classname\":\"EvneDor.Leaderboards.Ranked.LeaderboardRank\",\"RankIndex\":1,\"Entries\":[{\"$classname\":\"EvneDor.Leaderboards.Standard.LeaderboardEntry\",\"Score\":42,\"User\":" + user + "}]}]},"
            + "{\"$classname\":\"EvneDor.Leaderboards.Ranked.GetRanksListResponse\",\"Ranks\":[3,1],\"OwnScore\":77},"
            + "{\"$classname\":\"EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRankResponse\",\"Rank\":4,\"WeekNumber\":49,\"OldScore\":12},"
            + "{\"$classname\":\"EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse\",\"FriendCounters\":[{\"$classname\":\"EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter\",\"Count\":6,\"User\":" + user + "}]}]}",
            requests, netter.defaultOptions);

        var weekly = (WeeklyRankedLeaderboardResponse)requests[0].selnorelResponse;
        Assert.Equal(1765670400000L, weekly.CurrentWeekEndTime);
        Assert.Equal("Ann", weekly.Ranks.Single().Entries.Single().User.DisplayName);
        Assert.Equal(new[] { 3, 1 }, ((GetRanksListResponse)requests[1].selnorelResponse).Ranks);
        Assert.Equal(49, ((GetLastWeeksLeaderboardRankResponse)requests[2].selnorelResponse).WeekNumber);
        Assert.Equal(6, ((GetFriendRaceCountsResponse)requests[3].selnorelResponse).FriendCounters.Single().Count);
    }

    [Fact]
    public void MysteryBoxArrivesWithItsPrizeTable()
    {
        using (var harness = new Harness())
        {
            var netter = new BasicSelnoRelter(new List<string> { harness.Endpoint });
            // The prize table arrives in server order, with each prize's probability and maximum
            // quantity.
            var box = (MysteryBoxResponse)Harness.Send(netter, new MysteryBoxRequest()).selnorelResponse;

            Assert.True(box.IsEnabled);
            Assert.Equal(new[] { "Coins", "Gems" }, box.PrizeList.Select(prize => prize.prizeName));
            Assert.Equal(0.75, box.PrizeList[0].probability);
            Assert.Equal(200, box.PrizeList[0].quantityMax);
        }
    }
}
