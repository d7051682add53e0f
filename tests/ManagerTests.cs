/*
 * Checks that SelnoRelterManager builds one connection per named definition, takes endpoints and
 * encryption from BuildConfig, and hands the first connection to ConnectivityMonitor.Primary. The
 * test writes its own two-definition resource and sets BuildConfig before first reading Instance,
 * so that order matters. It then changes settings, reinitialises, plays frames and destroys the
 * manager, checking the connections and Primary after each step.
 */
using System.Linq;
using System.Reflection;
using EvneDor;
using UnityEngine;
using Xunit;

public class ManagerTests
{
    [Fact]
    public void ManagerMakesOneConnectionPerDefinitionAndTicksThem()
    {
        using (var harness = new Harness())
        {
            // Only Game's dev endpoint is the harness server; both live endpoints differ from the
            // dev ones, so endPointUrls shows which list was chosen.
            harness.WriteResource("SelnoRelterDefinitions.json", "{\"m_Definitions\":[{\"Name\":\"Game\",\"m_DevEndPoints\":[\"" + harness.Endpoint + "\"],\"m_LiveEndPoints\":[\"live.invalid:1\"]},"
                + "{\"Name\":\"Social\",\"m_DevEndPoints\":[\"127.0.0.1:9\"],\"m_LiveEndPoints\":[\"social.invalid:1\"]}]}");
            // Set before Instance is first read, since the connections made on that read are
            // expected to use live endpoints and encryption.
            BuildConfig.UseDevServer = "false";
            BuildConfig.UseEncryption = "true";
            SelnoRelterManager manager = SelnoRelterManager.Instance;

            Assert.Same(manager.GetSelnoRelter(), manager["Game"]);
            Assert.Equal("social.invalid:1", manager["Social"].endPointUrls.Single());
            Assert.Null(manager["social"]);
            Assert.Equal("2.0.0", manager["Game"].ClientVersion);
            Assert.Equal("Live", manager.ServerType);
            Assert.True(manager["Game"].EncryptionEnabled && manager["Social"].EncryptionEnabled);
            Assert.Same(manager["Game"], ConnectivityMonitor.Primary);

            manager.UsingEncryption = false;
            Assert.False(manager["Social"].EncryptionEnabled);

            AuthenticatedSelnoRelter before = manager["Game"];
            BuildConfig.UseDevServer = "true";
            // Reinitialize is expected to build new connections from the current settings, here
            // the dev endpoint, and point Primary at the new Game connection.
            manager.Reinitialize();
            Assert.NotSame(before, manager["Game"]);
            Assert.Equal(harness.Endpoint, manager["Game"].endPointUrls.Single());
            Assert.Same(manager["Game"], ConnectivityMonitor.Primary);

            // Frames tick the connections: the primary one polls the server, then starts its session.
            Assert.True(Harness.PlayUntil(() => manager["Game"].Session != null));
            Assert.Null(manager["Social"].Session);

            // A scene's duplicate with the definitions asset assigned is destroyed on waking; its
            // OnDestroy, run again here over the shared asset, leaves the connections alive.
            SelnoRelterManager duplicate = new GameObject("Scene").AddComponent<SelnoRelterManager>();
            // Reflection assigns the private definitions field and calls the private OnDestroy,
            // the only way the test reaches them.
            typeof(SelnoRelterManager).GetField("m_SelnorelConnections", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(duplicate, Resources.Load<SelnoRelterDefinitions>("SelnoRelterDefinitions"));
            typeof(SelnoRelterManager).GetMethod("OnDestroy", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(duplicate, null);
            Assert.Same(manager["Game"], ConnectivityMonitor.Primary);

            Object.Destroy(manager.gameObject);
            Assert.Null(ConnectivityMonitor.Primary);
            Assert.NotSame(manager, SelnoRelterManager.Instance);
        }
    }
}
