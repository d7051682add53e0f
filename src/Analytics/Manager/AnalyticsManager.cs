/*
 * Collects analytics events in a static pending list and sends them as one batch through a
 * BasicSelnoRelter once a server session ID is known and the device has a connection. Until then,
 * each frame's pending events are appended to a cache file with one event per line. Initialise
 * must run first: it finds or creates the component, stores version, platform and user, and _Init
 * builds the list, the cache path and the sender before requesting a session. The session reply
 * sets the shared session ID and reads the cache file back into the pending list. Update watches
 * for connection changes and flushes or caches events each frame, while OnApplicationPause ends
 * the session on pause and starts a new one on resume only after the reuse window.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

namespace EvneDor.Analytics.Manager
{
    public class AnalyticsManager : MonoBehaviour
    {
        /// <summary>
        /// Marker meaning no session is known yet; events tagged with it are held back or cached,
        /// and Update retags them before sending.
        /// </summary>
        private const string NULL_SESSION_ID = "FAS_NULL";

        private static AnalyticsManager m_Instance;
        private static string m_Version;
        private static string m_UserId;
        private static string m_Platform;
        private static bool m_VerboseLogging;
        /// <summary>
        /// Starts at the marker, so events logged before any session reply are tagged with it.
        /// </summary>
        private static string m_SessionId = NULL_SESSION_ID;
        private static bool m_CachingAllowed = true;

        private static List<EvneDor.Analytics.Events.EventLog> m_Pending;
        /// <summary>
        /// Built on first use, because the backing field starts as default(DateTime) and the check
        /// below replaces that default once.
        /// </summary>
        private static DateTime Epoch
        {
            get
            {
                if (m_Epoch == default(DateTime))
                {
                    m_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                }
                return m_Epoch;
            }
        }
        private static DateTime m_Epoch;
        /// <summary>
        /// One sender shared by session start, session end and event batches, always used with the
        /// same options object.
        /// </summary>
        private static BasicSelnoRelter m_SelnoRel;
        private static BasicSelnoRelter.Options m_SelnoRelOptions;
        /// <summary>
        /// Reset to false in _Init, so the first Update that sees a connection also runs
        /// _OnConnectionUp and loads the cache file.
        /// </summary>
        private static bool m_PrevConnectionState;
        private static string m_OfflineCacheFile;
        /// <summary>
        /// Set when the app pauses; it stays 0 until the first pause, and a resume compares against
        /// it.
        /// </summary>
        private static long m_SessionEndTimestamp;
        /// <summary>
        /// Milliseconds; for example, 30 minutes gives 30 * 60 * 1000 = 1,800,000.
        /// </summary>
        private static long m_SessionReuseWindow;

        public static bool AllowFileCache
        {
            set { m_CachingAllowed = value; }
            get { return m_CachingAllowed; }
        }

        /// <summary>
        /// Calling this again re-runs _Init, which replaces the pending list, so unsent events are
        /// dropped, and requests a new session.
        /// </summary>
        public static void Initialise(string lVersion, string lUserID, string[] lSelnoRelEndpoints, int lSessionReuseMinutes, bool lVerboseLogging = false)
        {
            if (m_Instance == null)
            {
                // Reuses a component already in the scene before creating a new object for it.
                m_Instance = FindObjectOfType<AnalyticsManager>();
                if (m_Instance == null)
                {
                    GameObject gameObject = new GameObject("FuzzAnalytics");
                    // Keeps the object across scene loads so Update and the pause callback keep
                    // running.
                    DontDestroyOnLoad(gameObject);

                    m_Instance = gameObject.AddComponent<AnalyticsManager>();
                }
            }
            m_Version = lVersion;
            m_Platform = Application.platform.ToString();
            m_VerboseLogging = lVerboseLogging;
            SetUserID(lUserID);
            // The product is computed in int before it is widened to long, so it holds only up to
            // 35791 minutes.
            m_SessionReuseWindow = lSessionReuseMinutes * 60 * 1000;

            m_Instance._Init(lSelnoRelEndpoints);
        }

        private void _Init(string[] lSelnoRelEndpoints)
        {
            m_Pending = new List<Events.EventLog>();
            // The cache file lives under persistentDataPath; _OnConnectionUp deletes it once it
            // has read it.
            m_OfflineCacheFile = Path.Combine(Application.persistentDataPath, "FuzzyAnalytics.log");
            m_PrevConnectionState = false;
            m_SelnoRelOptions = new BasicSelnoRelter.Options();

            m_SelnoRelOptions.networkErrorAsSelnoRelError = false;
            m_SelnoRelOptions.errorMode = BasicSelnoRelter.ErrorMode.REPORT_ERROR;

            m_SelnoRel = new BasicSelnoRelter(new List<string>(lSelnoRelEndpoints), m_SelnoRelOptions, 30);
            m_SelnoRel.ClientVersion = m_Version;

            // The session request goes out at once, so the sender must exist before this call.
            _StartNewSession();
        }

        private static void _StartNewSession ()
        {
            // Resets to the marker before the request, so events logged while the reply is awaited
            // wait for the new ID.
            m_SessionId = NULL_SESSION_ID;
            Events.SessionStartRequest request = new Events.SessionStartRequest();
            request.ClientVersion = m_Version;
            request.ClientPlatform = m_Platform;
            request.UserId = m_UserId;
            request.StartTime = _GetNowTimestamp();

            // On an error or an empty reply the ID stays the marker, so events keep waiting or
            // being cached until a later session succeeds.
            request.selnorelRequestCompleteCallback = delegate(SelnoRelRequest lRequest)
            {
                if (lRequest.selnorelError != null)
                {
                    _LogError("SelnoRelError: " + lRequest.selnorelError.message);
                }
                else if (lRequest.selnorelResponse != null)
                {   
                    Events.SessionIdResponse response = lRequest.selnorelResponse as Events.SessionIdResponse;
                    m_SessionId = response.SessionId;
                    // Events cached while the session was pending are read back to go out with it.
                    _OnConnectionUp();
                    // A reply carrying the marker itself leaves the manager in the no-session
                    // state, and events keep waiting.
                    if (m_SessionId.Equals(NULL_SESSION_ID)) {
                        _LogError("Error: Server responded with null session ID, unable to start analytics session.");
                    }
                }
                else
                {
                    _LogError("Error: We didnt get a response back...we were expecting a response back.");
                }
            };
                
            m_SelnoRel.Send(request, m_SelnoRelOptions);
        }

        /// <summary>
        /// The session ID is not reset here, so events logged after a pause still carry the ended
        /// session's ID.
        /// </summary>
        private static void _EndSession ()
        {
            _Log("Ending session: " + m_SessionId);
            // OnApplicationPause(false) compares against this stamp to choose between reusing the
            // session and starting a new one.
            m_SessionEndTimestamp = _GetNowTimestamp();

            Events.SessionEndRequest request = new Events.SessionEndRequest();
            request.SessionId = m_SessionId;
            request.Timestamp = m_SessionEndTimestamp;

            m_SelnoRel.Send(request, m_SelnoRelOptions);
        }

        public static void SetUserID(string lUserId)
        {
            m_UserId = lUserId;
        }

        /// <summary>
        /// Only adds the event to the list; Update does the sending. It relies on Initialise having
        /// created the list.
        /// </summary>
        public static void LogEvent(string lEventKey, Dictionary<string, object> lParameters = null)
        {
            // Events carry the session ID current at the moment they are logged, which can be the
            // null marker until the session reply; Update fills it in before sending.
            m_Pending.Add(new EvneDor.Analytics.Events.EventLog(m_SessionId, _GetNowTimestamp(), lEventKey, lParameters));
        }

        
        private static long _GetNowTimestamp()
        {
            // Milliseconds since the Unix epoch in UTC; for example, 1.5 seconds past the epoch
            // gives 1500.
            return (long)DateTime.Now.ToUniversalTime().Subtract(Epoch).TotalMilliseconds;
        }

        #region Monobehaviour_Functions
        private void Update()
        {
            // Any reachability other than NotReachable counts as connected, whether carrier data
            // or local network.
            bool currentConnectionState = Application.internetReachability != NetworkReachability.NotReachable;
            if (currentConnectionState && !m_PrevConnectionState)
            {
                // Connection just come back online.
                _OnConnectionUp();
            }
            else if (!currentConnectionState && m_PrevConnectionState)
            {
                // Connection just gone offline.
                _OnConnectionDown();
            }
            // Stored for the next frame, so each up or down change is acted on once.
            m_PrevConnectionState = currentConnectionState;

            if (m_Pending != null && m_Pending.Count > 0)
            {
                // Sending needs both a connection and a real session ID; if either is missing, the
                // batch is cached instead.
                if (currentConnectionState && !m_SessionId.Equals(NULL_SESSION_ID))
                {
                    // Events logged before the session reply take its ID now.
                    foreach (Events.EventLog pendingEvent in m_Pending)
                    {
                        if (pendingEvent.SessionId == NULL_SESSION_ID) pendingEvent.SessionId = m_SessionId;
                    }
                    // The whole list goes as one array and is cleared right after Send returns,
                    // whatever the request's outcome.
                    m_SelnoRel.Send(m_Pending.ToArray(), m_SelnoRelOptions);
                    m_Pending.Clear();
                }
                else
                {
                    // With caching off, offline events stay in memory and are tried again every
                    // frame.
                    if (m_CachingAllowed == true)
                    {
                        // AppendText creates the file if it does not exist, so repeated offline
                        // frames add to one file.
                        using (StreamWriter sw = File.AppendText(m_OfflineCacheFile))
                        {
                            for (int lIndex = 0; lIndex < m_Pending.Count; lIndex++)
                            {
                                // Serialise breaks lines between fields; the cache keeps one event a line.
                                sw.WriteLine(m_Pending[lIndex].Serialise().Replace("\r\n", " "));
                            }
                            // The list is cleared only after every event has been written.
                            m_Pending.Clear();
                        }
                    }
                }
            }
        }

        private void OnApplicationPause(bool lPaused)
        {
            _Log("OnApplicationPause Called with state: " + lPaused);
            if (lPaused)
            {
                _EndSession();
            }
            else
            {
                // Example with a 1,800,000 ms window: a resume 600,000 ms after the pause reuses
                // the session, and one 2,000,000 ms after starts a new one. With no earlier pause
                // the stamp is 0, so a new session starts.
                long timeNow = _GetNowTimestamp();
                if (timeNow-m_SessionEndTimestamp < m_SessionReuseWindow)
                {
                    // Session is in the window, we can re-use this session.
                    _Log("Session has not expired, we can re-use this session.");
                }
                else
                {
                    _Log("Session has expired, we must start a new session.");
                    _StartNewSession();
                }
            }
        }
        #endregion

        #region logging
        private static void _Log(string lMessage)
        {
            if (m_VerboseLogging)
            {
                // Informational messages appear only when verbose logging was requested in
                // Initialise.
                Debug.Log(string.Format("[FuzzyAnalytics]{0}", lMessage));
            }
        }

        private static void _LogError(string lMessage)
        {
            // Errors are logged whatever the verbose setting.
            Debug.LogError(string.Format("[FuzzyAnalytics]{0}", lMessage));
        }
        #endregion

        /// <summary>
        /// Every line of the cache file is parsed as JSON and added back to the pending list.
        /// Update then sends the events, or writes them back if there is still no session.
        /// </summary>
        private static void _OnConnectionUp()
        {
            // Check for an offline cache file.
            if (File.Exists(m_OfflineCacheFile))
            {
                string[] localEvents = File.ReadAllLines(m_OfflineCacheFile);
                for (int lIndex = 0; lIndex < localEvents.Length; lIndex++) {
                    m_Pending.Add(EvneDor.Analytics.Events.EventLog.FromJson(localEvents[lIndex]));
                }
                // Deleting the file after reading keeps the same events from being loaded twice.
                File.Delete(m_OfflineCacheFile);
            }
        }

        private static void _OnConnectionDown()
        {
        }
    }
}
