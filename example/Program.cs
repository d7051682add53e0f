// The start: does the engine's part (boots the package from its shipped definitions and plays
// frames) and a game's few calls, against the game-server stand-in, then prints what came back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvneDor;
using EvneDor.Analytics.Manager;
using EvneDor.Store.Core;
using EvneDor.StaticDataAPI.StaticDataManager;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        // In a game the package sits in the project's Assets; here its folder holds the Resources.
        Application.dataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "src");

        const string name = "Main";
        AuthenticatedSelnoRelter connection = SelnoRelterManager.Instance[name];

        AnalyticsManager.Initialise("1.0.0", "example-player", connection.endPointUrls.ToArray(), 5, true);

        StaticDataManager config = new GameObject("StaticData").AddComponent<StaticDataManager>();
        JsonUtility.FromJsonOverwrite("{\"m_ManagerName\":\"Config\",\"m_DocumentName\":\"GameConfig\",\"m_SelnoRelterName\":\"Main\",\"m_UpdateRequestOnStart\":true}", config);

        GetStoreFronts storeRequest = new GetStoreFronts();
        connection.Send(storeRequest);

        PlayFramesUntil(() => connection.Session != null && connection.RequiredClientVersion != null
            && (storeRequest.selnorelResponse != null || storeRequest.selnorelError != null) && SelnoRelWWWSpool.Count == 0);

        // The analytics session was asked for first, so it is up by now and the event goes out.
        AnalyticsManager.LogEvent("ExampleStarted", new Dictionary<string, object> { { "level", 1 } });
        PlayFramesUntil(() => SelnoRelWWWSpool.Count == 0);

        Console.WriteLine("connection " + name + ": " + connection.endPointUrls[0] + " (" + SelnoRelterManager.Instance.ServerType + ")");
        Console.WriteLine("session id: " + (connection.Session == null ? "(none)" : connection.Session.SessionId));
        Console.WriteLine("required client version: " + (connection.RequiredClientVersion ?? "(none)"));
        GetStoreFrontsResponse store = storeRequest.selnorelResponse as GetStoreFrontsResponse;
        foreach (StoreFront front in store == null ? new StoreFront[0] : store.StoreFronts)
            Console.WriteLine("store front " + StoreFront.GetHeaderTextForCollapsedItem(front) + ": " + string.Join(", ", front.Items.Select(StoreItem.GetHeaderTextForCollapsedItem)));
        Dictionary<string, object> staticData = StaticDataManager.Managers["Config"].Data.GetCachedStaticData().StaticData;
        Console.WriteLine("static data keys: " + (staticData == null ? "(none)" : string.Join(", ", staticData.Keys)));

        UnityEngine.Object.FindObjectOfType<AnalyticsManager>().gameObject.SendMessage("OnApplicationPause", true);
        PlayFramesUntil(() => SelnoRelWWWSpool.Count == 0);

        List<string> missing = new List<string>();
        if (connection.Session == null) missing.Add("session");
        if (connection.RequiredClientVersion == null) missing.Add("required client version");
        if (store == null) missing.Add("store fronts");
        if (staticData == null) missing.Add("static data");
        if (missing.Count > 0) Console.Error.WriteLine("no reply for: " + string.Join(", ", missing));
        return missing.Count == 0 ? 0 : 1;
    }

    /// <summary>Plays frames until the condition holds, for 15 seconds at the most.</summary>
    private static void PlayFramesUntil(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        do
        {
            Engine.PlayFrame();
            Thread.Sleep(10);
        }
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(15));
    }
}
