/*
 * xUnit tests for the connection layer: each one opens a Harness with its own test server, builds
 * a BasicSelnoRelter on harness.Endpoint or takes an AuthenticatedSelnoRelter from
 * SelnoRelterManager, and sends requests. It then advances frames with Harness.PlayFrames or
 * Harness.PlayUntil before checking replies, errors, callback order and the headers the server
 * recorded in harness.Server.Received. Server behaviour is steered per test through
 * harness.Server.Data. Several tests change static state (SelnoRelWWWSpool, SelnoRelTime,
 * AnonymousIdentifierManager, Application, Console), and some set it back at their end so that
 * later tests start from known values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.Store.RewardCode;
using UnityEngine;
using Xunit;

public class ConnectionTests
{
    /// <summary>
    /// Every request built here appends its own code to the shared log when its completion callback
    /// runs, so the log shows which requests completed and in what order.
    /// </summary>
    private static RedeemRewardCode Code(string code, List<string> log)
    {
        return new RedeemRewardCode { RewardCode = code, selnorelRequestCompleteCallback = request => log.Add(code) };
    }

    [Fact]
    public void BatchGetsTypedRepliesAndCallbacksInOrder()
    {
        using (var harness = new Harness())
        {
            var netter = new BasicSelnoRelter(new List<string> { harness.Endpoint });
            var log = new List<string>();
            netter.defaultSelnoRelErrorCallback = request => log.Add("default error");
            // Known and cancelled carry the same code, but the expected log holds WELCOME2026 only
            // once, so only one of their completion callbacks runs; the cancelled request is still
            // given a response.
            RedeemRewardCode known = Code("WELCOME2026", log), unknown = Code("NOPE", log), cancelled = Code("WELCOME2026", log);
            cancelled.CancelRequest();

            BasicSelnoRelter.HandleCallbacksDelegate heldSend = null, heldCallbacks = null;
            SelnoRelRequest[] held = null;
            // Both hooks keep the continuation delegate instead of calling it, which pauses the
            // batch twice: once before it goes out, and again after the reply arrives but before
            // any callback runs.
            netter.OnRequestsPreSend += (requests, carryOn) => { held = requests; heldSend = carryOn; };
            netter.OnResponseReceivedForRequests += (requests, carryOn) => heldCallbacks = carryOn;
            netter.Send(new SelnoRelRequest[] { known, unknown, cancelled }, null);

            // Twenty frames with an empty server log show that nothing is sent until the held
            // pre-send continuation is called with the requests.
            Harness.PlayFrames(20);
            Assert.Empty(harness.Server.Received);
            heldSend(held);
            // By now the reply has arrived, yet the log is still empty, so completion and error
            // callbacks run only through the held continuation.
            Assert.True(Harness.PlayUntil(() => heldCallbacks != null));
            Assert.Empty(log);
            heldCallbacks(held);

            // The order follows the batch: the known code, then the unknown code, then the
            // connection's default error callback.
            Assert.Equal(new[] { "WELCOME2026", "NOPE", "default error" }, log);
            // The reply is deserialised straight into RedeemRewardCodeResponse, and the test
            // expects a single reward item with ItemId 90 for this code.
            Assert.Equal(90, Assert.IsType<RedeemRewardCodeResponse>(known.selnorelResponse).RewardItems.Single().ItemId);
            // An unknown code comes back as a typed NoSuchRewardCode error instead of a response.
            Assert.IsType<NoSuchRewardCode>(unknown.selnorelError);
            Assert.NotNull(cancelled.selnorelResponse);
            // Each Received entry stands for one request the server saw, and its Value is that
            // request's header map.
            Dictionary<string, string> headers = harness.Server.Received[0].Value;
            Assert.Equal("0", headers["errormode"]);
            Assert.Equal("ios", headers["clientplatform"]);
        }
    }

    [Fact]
    public void NetworkFailuresFailOverAndBecomeErrors()
    {
        using (var harness = new Harness())
        {
            // The address uses a port from Harness.FreePort, and the test expects every connection
            // to it to fail.
            string dead = "127.0.0.1:" + Harness.FreePort();
            // The dead endpoint is listed first, yet reached still gets a typed response, so a
            // failed send moves on to the next URL.
            var failingOver = new BasicSelnoRelter(new List<string> { dead, harness.Endpoint });
            var reached = new GetStoreFronts();
            failingOver.Send(reached);

            var unreachable = new BasicSelnoRelter(new List<string> { dead });
            var httpErrors = new List<string>();
            // The test expects two calls, matching the two requests sent on this connection.
            unreachable.httpErrorCallback += www => httpErrors.Add(www.url);
            var reported = new GetStoreFronts();
            var silent = new GetStoreFronts { selnorelRequestCompleteCallback = request => throw new Exception("no callback expected") };
            // With networkErrorAsSelnoRelError set, the failure reaches the request as a
            // SelnorelNetworkAccessError. Under the default options (silent), no error is set and
            // the completion callback is never run; if it were, it would throw.
            unreachable.Send(reported, new BasicSelnoRelter.Options { networkErrorAsSelnoRelError = true });
            unreachable.Send(silent);

            // An empty spool is taken to mean that every queued WWW has finished.
            Assert.True(Harness.PlayUntil(() => SelnoRelWWWSpool.Count == 0));
            Assert.IsType<GetStoreFrontsResponse>(reached.selnorelResponse);
            Assert.IsType<SelnorelNetworkAccessError>(reported.selnorelError);
            Assert.Null(silent.selnorelError);
            Assert.Equal(2, httpErrors.Count);
            // Even though no server was reached, RequiredClientVersion ends as "0", not null;
            // compare the reset spool case, which leaves it null.
            Assert.Equal("0", unreachable.RequiredClientVersion);

            // ForceLogicNodeFromUrl redirects this connection to the live endpoint, and a later
            // send on it succeeds.
            unreachable.ForceLogicNodeFromUrl(harness.Endpoint);
            var forced = new GetStoreFronts();
            unreachable.Send(forced);
            Assert.True(Harness.PlayUntil(() => forced.selnorelResponse != null));
        }
    }

    [Fact]
    public void ASilentServerTimesOut()
    {
        using (var harness = new Harness())
        {
            // The listener is started but never accepts or reads, so connections open but no reply
            // ever comes.
            var silentServer = new TcpListener(IPAddress.Loopback, 0);
            silentServer.Start();
            var netter = new BasicSelnoRelter(new List<string> { harness.Endpoint });
            // Lets any WWW already queued against the harness finish before the endpoint list is
            // swapped for the silent one.
            Assert.True(Harness.PlayUntil(() => SelnoRelWWWSpool.Count == 0));
            netter.endPointUrls = new List<string> { "127.0.0.1:" + ((IPEndPoint)silentServer.LocalEndpoint).Port };
            // With a short RequestTimeout the pending request is given up. Its completion callback
            // still runs, and the error message is "Timed Out".
            netter.RequestTimeout = 0.3f;
            bool completed = false;
            var request = new GetStoreFronts { selnorelRequestCompleteCallback = done => completed = true };
            netter.Send(request, new BasicSelnoRelter.Options { networkErrorAsSelnoRelError = true });

            Assert.True(Harness.PlayUntil(() => completed));
            Assert.Equal("Timed Out", request.selnorelError.message);
            silentServer.Stop();
        }
    }

    [Fact]
    public void SpoolQueueCanBeResetAndEndpointsAreAddedOnce()
    {
        using (var harness = new Harness())
        {
            var netter = new BasicSelnoRelter(new List<string> { harness.Endpoint });
            // Endpoints are compared ignoring case: the upper-cased copy of an existing URL is
            // refused, the new URL is appended once, and the list keeps its order.
            netter.SafelyAddEndpoint(harness.Endpoint.ToUpperInvariant());
            netter.SafelyAddEndpoint("127.0.0.1:9");
            Assert.Equal(new List<string> { harness.Endpoint, "127.0.0.1:9" }, netter.endPointUrls);

            var request = new GetStoreFronts();
            netter.Send(request);
            // One Send leaves two spooled entries: the test's request and another queued by the
            // connection itself, whose loss leaves RequiredClientVersion null below.
            Assert.Equal(2, SelnoRelWWWSpool.Count);
            // ResetWWWSpoolQueue drops everything queued, so twenty frames later neither reply has
            // been handled.
            SelnoRelWWWSpool.ResetWWWSpoolQueue();
            Assert.Equal(0, SelnoRelWWWSpool.Count);
            Harness.PlayFrames(20);
            Assert.Null(netter.RequiredClientVersion);
            Assert.Null(request.selnorelResponse);
        }
    }

    [Fact]
    public void RequiredClientVersionIsReadForThePlatform()
    {
        using (var harness = new Harness())
        {
            // The platform is read when the connection is built: it is Android only during
            // construction, and the Android value 1.1.0 is still what arrives afterwards.
            Application.platform = RuntimePlatform.Android;
            var netter = new BasicSelnoRelter(new List<string> { harness.Endpoint });
            Application.platform = RuntimePlatform.LinuxPlayer;

            Assert.True(Harness.PlayUntil(() => netter.RequiredClientVersion != null));
            Assert.Equal("1.1.0", netter.RequiredClientVersion);
        }
    }

    [Fact]
    public void EncryptedRequestAndReplyRoundTrip()
    {
        using (var harness = new Harness())
        {
            // UseEncryption is a string flag; with it set, every recorded request carries an
            // obfusc header.
            BuildConfig.UseEncryption = "true";
            AuthenticatedSelnoRelter netter = SelnoRelterManager.Instance["Main"];
            // Session becomes set without any request from the test, so the connection opens its
            // session by itself.
            Assert.True(Harness.PlayUntil(() => netter.Session != null));
            var first = new RedeemRewardCode { RewardCode = "WELCOME2026" };
            var second = new RedeemRewardCode { RewardCode = "WELCOME2026" };
            netter.Send(first);
            netter.Send(second);

            Assert.True(Harness.PlayUntil(() => second.selnorelResponse != null));
            Assert.IsType<RedeemRewardCodeResponse>(first.selnorelResponse);
            // Every recorded obfusc value starts with Z and no two are equal, so the key differs
            // for each request rather than staying fixed for the session.
            string[] keys = harness.Server.Received.Select(received => received.Value["obfusc"]).ToArray();
            Assert.All(keys, key => Assert.StartsWith("Z", key));
            Assert.Equal(keys.Length, keys.Distinct().Count());
            // The last request the server saw carries the session's ID, tying requests sent after
            // setup to that session.
            Assert.Equal(netter.Session.SessionId, harness.Server.Received.Last().Value["sessionid"]);
        }
    }

    [Fact]
    public void SessionFollowsTheAnonymousIdentifier()
    {
        using (var harness = new Harness())
        {
            AuthenticatedSelnoRelter netter = SelnoRelterManager.Instance.GetSelnoRelter();
            Assert.True(Harness.PlayUntil(() => netter.Session != null));

            var request = new GetStoreFronts();
            netter.Send(request);
            Assert.True(Harness.PlayUntil(() => request.selnorelResponse != null));
            Dictionary<string, string> headers = harness.Server.Received.Last().Value;
            Assert.Equal(netter.Session.SessionId, headers["sessionid"]);
            Assert.Equal(netter.Session.SessionHandler, headers["sessionhandler"]);

            // Logout: a new provisional identifier, confirmed by the new session.
            string before = AnonymousIdentifierManager.AnonymousIdentifier;
            bool loggedOut = false;
            // Logout marks the identifier provisional at once, before any frame runs; the
            // completion callback fires only after the new session confirms the identifier.
            AnonymousIdentifierManager.OnSocialNetworkLogout(() => loggedOut = true);
            Assert.True(AnonymousIdentifierManager.AnonymousIdentifierIsProvisional);
            Assert.True(Harness.PlayUntil(() => loggedOut));
            Assert.False(AnonymousIdentifierManager.AnonymousIdentifierIsProvisional);
            Assert.NotEqual(before, AnonymousIdentifierManager.AnonymousIdentifier);

            // Login with an identifier the server holds as taken: the server's replacement is kept.
            harness.Server.Data["takenIdentifiers"] = new JsonArray("taken-id");
            var log = new List<string>();
            AnonymousIdentifierManager.OnAnonymousIdentifierChanged = () => log.Add("changed");
            AnonymousIdentifierManager.OnSocialNetworkLogin("taken-id", () => log.Add("complete"));
            Assert.True(Harness.PlayUntil(() => log.Count == 2));
            // The change callback runs before the completion callback, and the identifier that is
            // kept is the session's, not the one the server refused.
            Assert.Equal(new[] { "changed", "complete" }, log);
            Assert.Equal(netter.Session.AnonymousIdentifier, AnonymousIdentifierManager.AnonymousIdentifier);
            Assert.NotEqual("taken-id", AnonymousIdentifierManager.AnonymousIdentifier);

            // The same identifier again: only the completion runs.
            AnonymousIdentifierManager.OnSocialNetworkLogin(AnonymousIdentifierManager.AnonymousIdentifier, () => log.Add("same"));
            // Checked with no frames played: logging in with the unchanged identifier runs only
            // the completion callback, and it runs at once.
            Assert.Equal(new[] { "changed", "complete", "same" }, log);

            // With no primary connection a new identifier is reported at once.
            UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectOfType<SelnoRelterManager>().gameObject);
            AnonymousIdentifierManager.OnSocialNetworkLogin("other-id", () => log.Add("offline"));
            Assert.Equal(new[] { "changed", "complete", "same", "changed", "offline" }, log);
            // Clears the static callback so that later tests do not append to this test's log.
            AnonymousIdentifierManager.OnAnonymousIdentifierChanged = null;
        }
    }

    [Fact]
    public void ServerTimeDeltaComesFromThePollAndIsKept()
    {
        using (var harness = new Harness())
        {
            // A server clock offset of one hour: 3,600,000 ms.
            harness.Server.Data["clockOffsetMillis"] = 3600000L;
            SelnoRelterManager manager = SelnoRelterManager.Instance;

            // The wait only needs the delta to pass 3,500,000 ms, which leaves room for the time a
            // poll takes; the delta is then cached under ServerTimeCachedDelta as its decimal
            // string.
            Assert.True(Harness.PlayUntil(() => SelnoRelTime.ServerDeltaMillis > 3500000));
            Assert.Equal(SelnoRelTime.ServerDeltaMillis.ToString(), PlayerPrefs.GetString("ServerTimeCachedDelta"));
            // UtcNow adds the delta, so it reads about 60 minutes ahead of the machine clock.
            Assert.InRange((SelnoRelTime.UtcNow - DateTime.UtcNow).TotalMinutes, 59, 61);
            Assert.Equal(123456789L, SelnoRelTime.ConvertToEpoch(SelnoRelTime.ConvertToDateTime(123456789L)));
            DateTime day = new DateTime(2026, 12, 14, 15, 30, 0, DateTimeKind.Utc);
            // For the sample day, end minus start is 86,399,000 ms, which is 24 hours less one
            // second: the end of day is 23:59:59 and the start is midnight UTC.
            Assert.Equal(86399000L, SelnoRelTime.GetEndOfDay(day) - SelnoRelTime.GetStartOfDay(day));
            Assert.Equal(new DateTime(2026, 12, 14, 0, 0, 0, DateTimeKind.Utc), SelnoRelTime.ConvertToDateTime(SelnoRelTime.GetStartOfDay(day)));
            // Resets the static delta so later tests start with no offset.
            SelnoRelTime.ServerDeltaMillis = 0;
        }
    }

    [Fact]
    public void MaintenanceNoticeIsPendingThenActive()
    {
        using (var harness = new Harness())
        {
            var netter = new BasicSelnoRelter(new List<string> { harness.Endpoint });
            var screen = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured in a StringWriter so the maintenance messages can be
            // searched; the finally block restores the console even when an assert fails.
            Console.SetOut(screen);
            try
            {
                // The start is 125,500 ms ahead, and the notice reads 2:05: the half second is
                // dropped and the remaining 125 s are shown as minutes and two-digit seconds.
                harness.Server.Data["maintenanceStartTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 125500;
                var pending = new GetStoreFronts();
                netter.Send(pending);
                Assert.True(Harness.PlayUntil(() => pending.selnorelResponse != null));
                // One more frame is played before the status and the notice are checked.
                Harness.PlayFrames(1);
                Assert.Equal(SelnoRelWWWSpool.eMaintenanceStatus.Pending, SelnoRelWWWSpool.CurrentMaintenanceStatus);
                Assert.Contains("Server will go offline for maintenance in 2:05", screen.ToString());

                // With a start one second in the past, the next request fails with
                // MaintenanceModeActiveError and the status becomes UnderMaintenance.
                harness.Server.Data["maintenanceStartTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1000;
                var active = new GetStoreFronts();
                netter.Send(active);
                Assert.True(Harness.PlayUntil(() => active.selnorelError != null));
                Harness.PlayFrames(1);
                Assert.IsType<MaintenanceModeActiveError>(active.selnorelError);
                Assert.Equal(SelnoRelWWWSpool.eMaintenanceStatus.UnderMaintenance, SelnoRelWWWSpool.CurrentMaintenanceStatus);
                Assert.Contains("Server is currently offline for maintenance.", screen.ToString());

                // Once no start time is served, the next reply sets the status back to None.
                harness.Server.Data["maintenanceStartTime"] = null;
                var cleared = new GetStoreFronts();
                netter.Send(cleared);
                Assert.True(Harness.PlayUntil(() => cleared.selnorelResponse != null));
                Assert.Equal(SelnoRelWWWSpool.eMaintenanceStatus.None, SelnoRelWWWSpool.CurrentMaintenanceStatus);
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
