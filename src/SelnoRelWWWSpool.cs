using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EvneDor
{
    public class SelnoRelWWWSpool : MonoBehaviour
    {
        private const string PROTOCOL_PREFIX = "http://";
        private const string PROTOCOL_PREFIX_SECURE = "https://";

        /// <summary>
        /// OnGUI replaces %TIMELEFT% with minutes and zero-padded seconds.
        /// </summary>
        public static string MaintenancePendingMessage
        {
            get { return m_MaintenancePendingMessage; }
            set { m_MaintenancePendingMessage = value; }
        }

        public static string MaintenanceActiveMessage
        {
            get { return m_MaintenanceActiveMessage; }
            set { m_MaintenanceActiveMessage = value; }
        }

        /// <summary>
        /// Requests can be queued before any instance exists but only advance when Update or the
        /// manual trigger runs.
        /// </summary>
        private static Queue<WWWTask> wwwQueue = new Queue<WWWTask>();
        /// <summary>
        /// Only one request is in flight at a time; null means the spool is idle.
        /// </summary>
        private static WWWTask currentTask = null;

        /// <summary>
        /// Attempts allowed per endpoint per request; three endpoints allow up to six attempts.
        /// </summary>
        private const int RETRIES_PER_NODE = 2;
        private static int lastSelectedServerIndex;
        /// <summary>
        /// Rebuilt for every dequeued task with one counter per endpoint index, so attempts never
        /// carry over between requests.
        /// </summary>
        private static int[] endpointConnectionAttempts;

        private static SelnoRelWWWSpool m_Instance;
        private static string m_MaintenancePendingMessage = DEFAULT_MAINTENANCE_PENDING_MESSAGE;
        private static string m_MaintenanceActiveMessage = DEFAULT_MAINTENANCE_ACTIVE_MESSAGE;

        private const string DEFAULT_MAINTENANCE_PENDING_MESSAGE = "Server will go offline for maintenance in %TIMELEFT%";
        private const string DEFAULT_MAINTENANCE_ACTIVE_MESSAGE = "Server is currently offline for maintenance.";

        /// <summary>
        /// Epoch milliseconds from the last finished response's header; null when that response had
        /// no such header.
        /// </summary>
        private static long? m_MaintenanceStartTime;
        protected GUIStyle m_MaintenanceMessageStyle;

        /// <summary>
        /// Queued tasks plus the one in flight, if any.
        /// </summary>
        public static int Count
        {
            get
            {
                return wwwQueue.Count + (currentTask == null ? 0 : 1);
            }
        }

        public enum eMaintenanceStatus
        {
            None = 0,
            Pending = 1,
            UnderMaintenance = 2
        }

        public static eMaintenanceStatus CurrentMaintenanceStatus
        {
            get
            {
                if (m_MaintenanceStartTime.HasValue)
                {
                    long nowEpoch = SelnoRelTime.ConvertToEpoch(SelnoRelTime.UtcNow);
                    // nowEpoch is the local clock in epoch milliseconds, because ConvertToEpoch
                    // removes the offset UtcNow added; a start time later than that means Pending.
                    if (m_MaintenanceStartTime > nowEpoch)
                    {
                        return eMaintenanceStatus.Pending;
                    }
                    else
                    {
                        return eMaintenanceStatus.UnderMaintenance;
                    }
                }
                return eMaintenanceStatus.None;
            }
        }

        public void OnGUI()
        {
            if (m_MaintenanceStartTime.HasValue)
            {
                long nowEpoch = SelnoRelTime.ConvertToEpoch(SelnoRelTime.UtcNow);
                // The 1x1 black background texture is created once, on the first frame that draws
                // a message.
                if (m_MaintenanceMessageStyle.normal.background == null)
                {
						Texture2D colourTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
						colourTexture.SetPixel(0, 0, Color.black);
						colourTexture.Apply();
						m_MaintenanceMessageStyle.normal.background = colourTexture;
                }
                string displayMessage = m_MaintenanceActiveMessage;
                if (m_MaintenanceStartTime > nowEpoch)
                {
                    // Example: 125,000 ms left gives 2 minutes and 5 seconds, shown as "2:05";
                    // minutes are not padded.
                    long msLeft = (m_MaintenanceStartTime ?? 0) - nowEpoch;

                    long minutesLeft = msLeft / 60000;
                    long secondsLeft = (msLeft / 1000) %60;

                    displayMessage = m_MaintenancePendingMessage.Replace("%TIMELEFT%", minutesLeft + ":" + secondsLeft.ToString("D2") );
                }
                // Drawn in a fixed 300x30 area at the top-left of the screen.
                GUI.Label(new Rect(0, 0, 300, 30), displayMessage, m_MaintenanceMessageStyle);
            }
        }

        #region Unity Callbacks
        private void Awake()
        {
            m_MaintenanceMessageStyle = new GUIStyle();
			// Yellow text on no background; OnGUI fills in the background before the first draw.
			m_MaintenanceMessageStyle.normal = new GUIStyleState() { textColor = Color.yellow, background = null };
            m_MaintenanceMessageStyle.alignment = TextAnchor.MiddleCenter;
            if (m_Instance != null)
            {
                Debug.LogError("ASSERT: Reassigning SelnoRelWWWSpool. Is this intentional? Probably not.");
                Destroy(m_Instance.gameObject);
            }
            // Keeps the spool alive across scene loads so queued requests keep progressing.
            DontDestroyOnLoad(this.gameObject);
        }

		private void Update()
        {
            _SpoolUpdate();
        }
        #endregion

        /// <summary>
        /// Call this method somewhere in your main thread loop.
        /// <para>By default the spool will process internally.  However, if you installed the extension into a thread whose update loop has very high overhead in relation to your requests you might want to turn this off and update manually.</para>
        /// <para>If doing to call this method somewhere in the main thread time to keep the spool running.  If you're not calling this reguarly, no requests can be made.</para>
        /// </summary>
        public static void TriggerSpoolUpdateManually()
        {
            _SpoolUpdate();
        }

        private static void _SpoolUpdate()
        {
            if (currentTask == null)
            {
                // There is no current task, so we can start on the next one, prodivided we have one
                if ( wwwQueue.Count > 0 )
                {
                    currentTask = wwwQueue.Dequeue();
                    DebugLog("Unqueuing a request: " + currentTask.index);

                    // With an empty endPoints array, PerformWWWInitiation finds no endpoint and
                    // returns false, so the task is dropped without its callback.
                    endpointConnectionAttempts = new int[ currentTask.endPoints.Length ];

                    if (!PerformWWWInitiation())
                    {
                        DebugLog("Nulling a request: " + currentTask.index);
                        currentTask = null;
                    }
                }
            }
            else
            {
                // Timeout is in seconds against unscaledTime, so time scale does not affect it; a
                // value of 0 or less disables it. Example: a 10-second timeout started at 100
                // expires after 110.
                bool expired = currentTask.Timeout > 0 && Time.unscaledTime - currentTask.StartTime > currentTask.Timeout;

                // Wait for the current task to be completed
                if (currentTask.www.isDone || !string.IsNullOrEmpty(currentTask.www.error) || expired)
                {
                    DebugLog("Finished a request: " + currentTask.index);

                    // Every finished attempt, failed ones included, updates the maintenance time;
                    // a response without the header clears it.
                    if (currentTask.www.responseHeaders.ContainsKey("maintenancepending"))
                    {
                        m_MaintenanceStartTime = long.Parse(currentTask.www.responseHeaders["maintenancepending"]);
                    }
                    else
                    {
                        m_MaintenanceStartTime = null;
                    }

                    // A timeout calls the callback with true and does not fail over to another
                    // endpoint.
                    if ( expired )
                    {
                        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor )
                            Debug.LogWarning("SelnoRelWWWSpool: HTTP Error. Request timed out.");

                        try
                        {
                            // Callback exceptions are logged and swallowed so the spool moves on
                            // to the next task.
                            currentTask.onWebRequestFinished(currentTask.www, true);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                        DebugLog("After retry, nulling a request: " + currentTask.index);
                        currentTask = null;
                    }
                    else if ( string.IsNullOrEmpty( currentTask.www.error ) )
                    {
                        // We succeeded
                        try
                        {
                            DebugLog("Calling onWebRequestFinished for request: " + currentTask.index);
                            currentTask.onWebRequestFinished(currentTask.www, false);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }

                        currentTask = null;
                    }
                    else
                    {
                        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                            Debug.LogWarning("SelnoRelWWWSpool: HTTP Error. Failing over to another node. (" + currentTask.www.error + ")");

                        if ( !PerformWWWInitiation() )
                        {
                            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                                Debug.LogWarning("SelnoRelWWWSpool: HTTP Error.  No more nodes to failover on. Passing error back to application. (" + currentTask.www.error + ")");

                            try
                            {
                                currentTask.onWebRequestFinished( currentTask.www, false );
                            }
                            catch (System.Exception e)
                            {
                                Debug.LogException(e);
                            }
                            DebugLog("After retry, nulling a request: " + currentTask.index);
                            currentTask = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Without postData the request is a GET; timeout is in seconds and defaults to -1, which
        /// disables it.
        /// </summary>
        public static void SendRequest(string[] endPoints, string path, System.Action<WWW, bool> onWebRequestFinished, float timeout = -1)
        {
			WWWTask task = new WWWTask() { endPoints = endPoints, path = path, onWebRequestFinished = onWebRequestFinished, Timeout = timeout };
			wwwQueue.Enqueue(task);
		}

        public static void SendRequest(string[] endPoints, string path, byte[] postData, System.Action<WWW, bool> onWebRequestFinished, float timeout = -1)
        {
			WWWTask task = new WWWTask() { endPoints = endPoints, path = path, onWebRequestFinished = onWebRequestFinished, postData = postData, Timeout = timeout };
            wwwQueue.Enqueue(task);
        }

		public static void SendRequest(string[] endPoints, string path, byte[] postData, Dictionary<string, string> headers, System.Action<WWW, bool> onWebRequestFinished, float timeout = -1)
        {
            // Headers are used only together with postData; PerformWWWInitiation ignores them for
            // GET requests.
            WWWTask task = new WWWTask() { endPoints = endPoints, path = path, onWebRequestFinished = onWebRequestFinished, postData = postData, headers = headers, Timeout = timeout };
            wwwQueue.Enqueue(task);
            DebugLog("Queuing a request: " + task.index);
            }

        private static bool PerformWWWInitiation()
        {
            // Checks that some endpoint is still below its limit before the random pick, so the
            // loop below always ends.
            bool anyLeftInLimit = false;
            for ( int i = 0; i < endpointConnectionAttempts.Length; ++i )
            {
                if ( endpointConnectionAttempts[i] < RETRIES_PER_NODE )
                {
                    anyLeftInLimit = true;
                }
            }

            if (!anyLeftInLimit)
                return false;

            do
            {
                // The integer form of Random.Range excludes the maximum, so the result is always a
                // valid index.
                lastSelectedServerIndex = Random.Range(0, currentTask.endPoints.Length);
            }
            while (endpointConnectionAttempts[lastSelectedServerIndex] >= RETRIES_PER_NODE );

            if (currentTask.postData == null)
            {
                // The endpoint and path are joined without a separator, so one of them must supply
                // the slash.
                currentTask.www = new WWW( SanitiseEndpointUrl( currentTask.endPoints[lastSelectedServerIndex] + currentTask.path ) );
                DebugLog("Started GET for request: " + currentTask.index);
            }
            else
            {
                if (currentTask.headers == null)
                {
                    currentTask.www = new WWW( SanitiseEndpointUrl( currentTask.endPoints[lastSelectedServerIndex] + currentTask.path ), currentTask.postData);
                    DebugLog("Started POST (without headers) for request: " + currentTask.index);
                }
                else
                {
                    currentTask.www = new WWW( SanitiseEndpointUrl( currentTask.endPoints[lastSelectedServerIndex] + currentTask.path ), currentTask.postData, currentTask.headers);
                    DebugLog("Started POST (with headers) for request: " + currentTask.index);
                }
            }
            // Reset on every attempt, so the timeout applies to each attempt rather than to the
            // whole request.
            currentTask.StartTime = Time.unscaledTime;

            // Counts attempts started, including the one now in flight.
            endpointConnectionAttempts[lastSelectedServerIndex]++;
            return true;
        }

        private static string SanitiseEndpointUrl(string url)
        {
            if (url.ToLowerInvariant().StartsWith(PROTOCOL_PREFIX) || url.ToLowerInvariant().StartsWith(PROTOCOL_PREFIX_SECURE))
            {
                return url;
            }
            else
            {
                return PROTOCOL_PREFIX + url;
            }
        }

        public static void DebugLog(string msg)
        {
        }

        /// <summary>
        /// Resets the www spool queue by cancelling all pending web requests.
        /// </summary>
        public static void ResetWWWSpoolQueue()
        {
            if (wwwQueue != null)
            {
                // Queued tasks are discarded without their callbacks running.
                while (wwwQueue.Count > 0)
                wwwQueue.Dequeue();
            }
            if (currentTask != null)
                currentTask.onWebRequestFinished = (WWW ignored, bool timedOut) => { };
        }

        public class WWWTask
        {
            public string[] endPoints;
            public string path;
            public byte[] postData;
            public Dictionary<string, string> headers;
            public System.Action<WWW, bool> onWebRequestFinished;
            public WWW www;
            /// <summary>
            /// Increasing number taken from the static counter when the task is built, used in
            /// debug messages.
            /// </summary>
            public int index = indexCounter++;
            public static int indexCounter = 0;
            public float StartTime;
            public float Timeout = -1;
        }
    }
}
