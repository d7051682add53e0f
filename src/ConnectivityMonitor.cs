using System;
using UnityEngine;

namespace EvneDor
{
    /// <summary>
    /// Polls a connection's server for its time every interval and keeps SelnoRelTime in step
    /// with it; the primary connection's monitor also keeps its session.
    /// </summary>
    public class ConnectivityMonitor
    {
        private const string SERVER_TIME_PATH = "/servertime";

        private static AuthenticatedSelnoRelter _primary;

        private readonly BasicSelnoRelter m_SelnoRelter;
        private readonly float m_PollingInterval;
        private float m_NextPollTime = 0f;
        private bool m_PollInFlight = false;
        private bool m_SessionRequested = false;
        private bool m_Destroyed = false;
        private string m_ForcedEndPoint = null;

        /// <summary>
        /// The first authenticated connection made, until it is destroyed.
        /// </summary>
        public static AuthenticatedSelnoRelter Primary
        {
            get { return _primary; }
        }

        public ConnectivityMonitor(BasicSelnoRelter selnoRelter, int lPollingIntervalInSeconds)
        {
            m_SelnoRelter = selnoRelter;
            m_PollingInterval = lPollingIntervalInSeconds;
            if (_primary == null) _primary = selnoRelter as AuthenticatedSelnoRelter;
        }

        /// <summary>
        /// Sends one poll when the interval has passed and no poll is in flight; the first call
        /// polls at once.
        /// </summary>
        public void Update()
        {
            if (m_Destroyed || m_PollInFlight || Time.unscaledTime < m_NextPollTime) return;

            m_PollInFlight = true;
            m_NextPollTime = Time.unscaledTime + m_PollingInterval;
            string[] endpoints = m_ForcedEndPoint != null ? new string[] { m_ForcedEndPoint } : m_SelnoRelter.endPointUrls.ToArray();
            SelnoRelWWWSpool.SendRequest(endpoints, SERVER_TIME_PATH, (www, timedOut) =>
            {
                m_PollInFlight = false;
                long serverTime;
                if (m_Destroyed || timedOut || !string.IsNullOrEmpty(www.error) || !long.TryParse(www.text, out serverTime)) return;

                SelnoRelTime.SynchroniseWithServerTime(serverTime);

                // The server is reached: the primary connection starts its first session.
                if (m_SelnoRelter == _primary && _primary.Session == null && !m_SessionRequested) RefreshSession(null);
            });
        }

        /// <summary>
        /// Asks the server for a new session for the anonymous identifier, confirms a provisional
        /// identifier or takes the one the server sends instead, then runs the callback.
        /// </summary>
        public void RefreshSession(Action<SelnoRelRequest> callback)
        {
            m_SessionRequested = true;
            var request = new SelnoRelSessionRequest
            {
                AnonymousIdentifier = AnonymousIdentifierManager.AnonymousIdentifier,
                IsProvisional = AnonymousIdentifierManager.AnonymousIdentifierIsProvisional
            };
            request.selnorelRequestCompleteCallback = (req) =>
            {
                m_SessionRequested = false;
                var session = req.selnorelResponse as SelnoRelSession;
                var authenticated = m_SelnoRelter as AuthenticatedSelnoRelter;
                if (session != null && authenticated != null)
                {
                    authenticated.Session = session;
                    if (!string.IsNullOrEmpty(session.AnonymousIdentifier) && session.AnonymousIdentifier != request.AnonymousIdentifier)
                        AnonymousIdentifierManager.OnNewIdentifierProvidedByServer(session.AnonymousIdentifier);
                    else if (request.IsProvisional)
                        AnonymousIdentifierManager.ConfirmProvisionalIdentifier();
                }
                if (callback != null) callback(req);
            };
            m_SelnoRelter.Send(request, new BasicSelnoRelter.Options { networkErrorAsSelnoRelError = true });
        }

        public void ForceLogicNodeFromUrl(string lUrl)
        {
            m_ForcedEndPoint = lUrl;
        }

        public void Destroy()
        {
            m_Destroyed = true;
            if (m_SelnoRelter == _primary) _primary = null;
        }
    }
}
