using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using EvneDor;
using UnityEngine;
using Xunit;

/// <summary>
/// Read by SelnoRelterManager as a game's build settings; tests may change the values.
/// </summary>
public static class BuildConfig
{
    public static string UseDevServer = "true";
    public static string UseEncryption = "false";

    public static string GetData(string key)
    {
        switch (key)
        {
            case "SelnoRelUseDevServer": return UseDevServer;
            case "SelnoRelUseEncryption": return UseEncryption;
            case "AppVersion": return "2.0.0";
            default: return "Test";
        }
    }
}

/// <summary>
/// A fresh Resources folder and PlayerPrefs file, the stand-in server on a free port, and frames
/// played on demand; everything the package made is torn down afterwards.
/// </summary>
public class Harness : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "selnorel-tests-" + Guid.NewGuid().ToString("N"));
    public readonly SelnoRelServer.Server Server;
    public readonly string Endpoint;

    public Harness(string definitions = null)
    {
        Directory.CreateDirectory(Path.Combine(Folder, "Resources", "PreCache"));
        Application.dataPath = Folder;
        Directory.CreateDirectory(Application.persistentDataPath = Path.Combine(Folder, "Persistent"));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        PlayerPrefs.FilePath = Path.Combine(Folder, "PlayerPrefs.json");
        BuildConfig.UseDevServer = "true";
        BuildConfig.UseEncryption = "false";

        Server = new SelnoRelServer.Server(JsonNode.Parse(File.ReadAllText("sample-data.json")).AsObject());
        int port = FreePort();
        Server.Start(port);
        Endpoint = "127.0.0.1:" + port;
        new GameObject("Spool").AddComponent<SelnoRelWWWSpool>();
        WriteResource("SelnoRelterDefinitions.json", definitions ?? "{\"m_Definitions\":[{\"Name\":\"Main\",\"m_DevEndPoints\":[\"" + Endpoint + "\"],\"m_LiveEndPoints\":[\"" + Endpoint + "\"]}]}");
    }

    public void WriteResource(string path, string text)
    {
        File.WriteAllText(Path.Combine(Folder, "Resources", path), text);
    }

    public static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Plays frames until the condition holds or ten seconds pass; gives the condition.</summary>
    public static bool PlayUntil(Func<bool> condition, double seconds = 10)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < seconds)
        {
            Engine.PlayFrame();
            Thread.Sleep(5);
        }
        return condition();
    }

    /// <summary>The requests of the class that the server received, in order.</summary>
    public JsonObject[] Received(string classname)
    {
        lock (Server.Data) return Server.Received.Select(received => received.Key).Where(request => (string)request["$classname"] == classname).ToArray();
    }

    /// <summary>Sends the request and plays frames until its reply or error is in.</summary>
    public static T Send<T>(BasicSelnoRelter netter, T request) where T : SelnoRelRequest
    {
        netter.Send(request);
        Assert.True(PlayUntil(() => request.selnorelResponse != null || request.selnorelError != null));
        return request;
    }

    public static void PlayFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.PlayFrame();
            Thread.Sleep(5);
        }
    }

    public void Dispose()
    {
        Component component;
        while ((component = UnityEngine.Object.FindObjectOfType<Component>()) != null) UnityEngine.Object.Destroy(component.gameObject);
        SelnoRelWWWSpool.ResetWWWSpoolQueue();
        // The request in flight, if any, ends before the next test's server starts.
        PlayUntil(() => { SelnoRelWWWSpool.TriggerSpoolUpdateManually(); return SelnoRelWWWSpool.Count == 0; }, 5);
        Server.Dispose();
        Directory.Delete(Folder, true);
    }
}
