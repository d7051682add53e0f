/*
 * Batches SelnoRel requests into one JSON envelope, posts it to the endpoints through
 * SelnoRelWWWSpool, and writes each reply back onto the request at the same position. Send wraps
 * serialising, header filling and posting in a closure, and an optional pre-send hook gets the
 * batch and that closure and decides when to continue. When the post finishes, a timeout, an HTTP
 * error or a parsed body fills selnorelResponse or selnorelError. An optional response hook then
 * gets the batch and HandleCallbacks, which fires the per-request callbacks. Construction also
 * starts a fetch of the minimum client version and creates the connectivity monitor that Update
 * and Destroy forward to.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvneDor.MiniJSON;

namespace EvneDor
{
    public class BasicSelnoRelter
    {
        #region Individual

        /// <summary>
        /// Per-send settings; a null Options given to Send falls back to defaultOptions.
        /// </summary>
        [Serializable]
        public class Options
        {
            public ErrorMode errorMode;
            /// <summary>
            /// When true, a timeout or HTTP error puts a SelnorelNetworkAccessError on every
            /// request in the batch so their callbacks fire; when false, those requests keep
            /// neither result and HandleCallbacks skips them.
            /// </summary>
            public bool networkErrorAsSelnoRelError = false;
        }

        /// <summary>
        /// The numeric value of the mode is what PopulateRequestHeaders sends in the errormode
        /// header.
        /// </summary>
        public enum ErrorMode
        {
            THROW_ERROR = 0,
            REPORT_ERROR = 1,
        }

        public string ClientVersion = null;
        public string ClientPlatform = null;
        public string ClientBuildType = null;
        public string ClientLocale = null;
        /// <summary>
        /// Created at the end of the constructor; Update, Destroy and ForceLogicNodeFromUrl each
        /// check it for null before use.
        /// </summary>
        protected ConnectivityMonitor connectivityMonitor;

        public ConnectivityMonitor Monitor
        {
            get { return connectivityMonitor; }
        }

        /// <summary>
        /// When set, this single URL replaces the whole endpoint list for every later Send.
        /// </summary>
        protected string m_ForcedEndPoint = null;

        public delegate void HttpErrorCallbackDelegate(WWW www);

        private HttpErrorCallbackDelegate _encounteredHttpError;

        /// <summary>
        /// Handlers are combined in a compare-and-swap loop: each attempt builds a new delegate
        /// from the value it read and retries if another thread changed the field meanwhile, so
        /// concurrent adds and removes are not lost.
        /// </summary>
        public event HttpErrorCallbackDelegate httpErrorCallback
        {
            add
            {
                HttpErrorCallbackDelegate _oldEvent, _currentEvent;
                _currentEvent = _encounteredHttpError;
                do
                {
                    _oldEvent = _currentEvent;
                    HttpErrorCallbackDelegate _newEvent = (HttpErrorCallbackDelegate)Delegate.Combine(_oldEvent, value);
                    _currentEvent = System.Threading.Interlocked.CompareExchange(ref _encounteredHttpError, _newEvent, _oldEvent);
                }
                while (_currentEvent != _oldEvent);
            }

            remove
            {
                HttpErrorCallbackDelegate _oldEvent, _currentEvent;
                _currentEvent = _encounteredHttpError;
                do
                {
                    _oldEvent = _currentEvent;
                    HttpErrorCallbackDelegate _newEvent = (HttpErrorCallbackDelegate)Delegate.Remove(_oldEvent, value);
                    _currentEvent = System.Threading.Interlocked.CompareExchange(ref _encounteredHttpError, _newEvent, _oldEvent);
                }
                while (_currentEvent != _oldEvent);
            }
        }

        /// <summary>
        /// Stays null until the asynchronous version request completes, then holds the server's
        /// text on success or "0" on failure.
        /// </summary>
        private string requiredClientVersion = null;

        public string RequiredClientVersion
        {
            get { return requiredClientVersion; }
        }

        private List<string> _endPointUrls;

        /// <summary>
        /// Read on every Send, so endpoints added later through SafelyAddEndpoint apply to later
        /// batches.
        /// </summary>
        public List<string> endPointUrls
        {
            get { return _endPointUrls; }
            set { _endPointUrls = value; }
        }

        private Options _defaultOptions;

        public Options defaultOptions
        {
            get { return _defaultOptions; }
            set { _defaultOptions = value; }
        }

        /// <summary>
        /// Runs after a request's own completion callback, and only for requests that end with a
        /// selnorelError.
        /// </summary>
        private System.Action<SelnoRelRequest> _defaultSelnoRelErrorCallback;

        public System.Action<SelnoRelRequest> defaultSelnoRelErrorCallback
        {
            get { return _defaultSelnoRelErrorCallback; }
            set { _defaultSelnoRelErrorCallback = value; }
        }

        /// <summary>
        /// Handed unchanged to SelnoRelWWWSpool.SendRequest for every batch.
        /// </summary>
        public float RequestTimeout = -1f;

        public delegate void AllRequestResponsesDelegate(SelnoRelRequest[] request, HandleCallbacksDelegate continueProcessingCallback);

        protected AllRequestResponsesDelegate _OnResponseReceivedForRequests;

        /// <summary>
        /// Holds at most one handler: adding replaces any existing one and logs an error, and
        /// removing clears it whatever delegate is passed. The handler must call the continuation
        /// it receives, or no request callbacks run.
        /// </summary>
        public event AllRequestResponsesDelegate OnResponseReceivedForRequests
        {
            add
            {
                if (_OnResponseReceivedForRequests != null)
                {
                    Debug.LogError("[SelnoRel] OnResponseReceivedForRequests is being set, but it is not null! Replacing existing callback...");
                }
                _OnResponseReceivedForRequests = value;
            }
            remove
            {
                _OnResponseReceivedForRequests = null;
            }
        }

        public delegate void AllRequestsPreSendDelegate(SelnoRelRequest[] request, HandleCallbacksDelegate continueProcessingCallback);

        protected AllRequestsPreSendDelegate _OnRequestsPreSend;

        /// <summary>
        /// Single-handler like OnResponseReceivedForRequests; the handler gets the batch and the
        /// send closure, and nothing is posted until it calls that closure.
        /// </summary>
        public event AllRequestsPreSendDelegate OnRequestsPreSend
        {
            add
            {
                if (_OnRequestsPreSend != null)
                {
                    Debug.LogError("[SelnoRel] OnRequestsPreSend is being set, but it is not null! Replacing existing callback...");
                }
                _OnRequestsPreSend = value;
            }
            remove
            {
                _OnRequestsPreSend = null;
            }
        }
        #endregion

        public BasicSelnoRelter(List<string> endPointUrls, int lPollingIntervalInSeconds = 30)
        {
            this.endPointUrls = endPointUrls;
            defaultOptions = new Options { errorMode = BasicSelnoRelter.ErrorMode.THROW_ERROR };
            // Maps the running platform to the name used in the clientplatform header and the
            // version URL; platforms not listed take the default branch.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                    ClientPlatform = "webplayer";
                    break;

                case RuntimePlatform.WebGLPlayer:
                    ClientPlatform = "webgl";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    ClientPlatform = "ios";
                    break;
                case RuntimePlatform.Android:
                    ClientPlatform = "android";
                    break;
                default:
                    ClientPlatform = "ios";
                    break;
            }


            string[] endpoints = endPointUrls.ToArray();
            if ( !string.IsNullOrEmpty( m_ForcedEndPoint ) )
            {
                endpoints = new string[] { m_ForcedEndPoint };
            }

            // The request completes later, so RequiredClientVersion may still be null when the
            // constructor returns.
            SelnoRelWWWSpool.SendRequest(endpoints, "/required-client-version/" + ClientPlatform, (www, timedOut) =>
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    requiredClientVersion = www.text;
                    Debug.Log("[SelnoRel] Minimum Client Version for platform '" + ClientPlatform + "' is " + requiredClientVersion);
                }
                else
                {
                    requiredClientVersion = "0";
                    Debug.LogError("[SelnoRel] Could not get required client version from selnorel!");
                }
            });

            // The monitor gets this instance and the polling interval, which defaults to 30
            // seconds.
            connectivityMonitor = new ConnectivityMonitor(this, lPollingIntervalInSeconds);
        }

        public BasicSelnoRelter(List<string> endPointUrls, Options defaultOptions, int lPollingIntervalInSeconds = 30)
            : this(endPointUrls, lPollingIntervalInSeconds)
        {
            // The chained constructor has already set THROW_ERROR defaults; this line replaces
            // them with the caller's options.
            this.defaultOptions = defaultOptions;
        }

        internal virtual void Update()
        {
            if (connectivityMonitor != null) connectivityMonitor.Update();
        }

        internal virtual void Destroy()
        {
            if (connectivityMonitor != null) connectivityMonitor.Destroy();
        }

        public void SafelyAddEndpoint(string endpointkey)
        {
            // do not add the same private group twice
            foreach (string key in endPointUrls)
            {
                if (key.ToLowerInvariant() == endpointkey.ToLowerInvariant())
                {
                    return;
                }
            }

            endPointUrls.Add(endpointkey);
        }

        public void Send(SelnoRelRequest request)
        {
            Send(new SelnoRelRequest[] { request }, null);
        }

        public void Send(SelnoRelRequest request, Options options)
        {
            Send(new SelnoRelRequest[] { request }, options);
        }

        public virtual void Send(SelnoRelRequest[] incomingRequests, Options options)
        {
            // Options are fixed once per Send and captured by the closure, so changing
            // defaultOptions later does not affect a batch still waiting in a pre-send hook.
            if (options == null)
            {
                options = defaultOptions;
            }

            // Wrapping the send in a delegate lets a pre-send hook delay it; the closure works on
            // the array it is called with, which is whatever the hook passes on.
            HandleCallbacksDelegate toBeCarriedOut = (requests) =>
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                // Headers are built when the closure runs rather than when Send is called, so the
                // encrypted subclass advances its key generator at the moment of posting.
                PopulateRequestHeaders(headers, options);

                StringBuilder requestBuilder = new StringBuilder();
                // For two requests the body reads {"r": [A,B]}, where A and B are each request's
                // Serialise output.
                requestBuilder.Append("{\"r\": [");
                foreach (SelnoRelRequest request in requests)
                {
                    if (request != requests[0]) requestBuilder.Append(",");
                    requestBuilder.Append(request.Serialise());
                    // Earlier results are cleared before posting, so a reused request object
                    // carries only this round's outcome.
                    request.selnorelError = null;
                    request.selnorelResponse = null;
                }
                requestBuilder.Append("]}");

                string[] endpoints = endPointUrls.ToArray();
                if (string.IsNullOrEmpty(m_ForcedEndPoint) == false)
                {
                    // remap the end points
                    endpoints = new string[] { m_ForcedEndPoint };
                }

                // GenerateRequestBytes is virtual, so a subclass can compress or scramble the
                // UTF-8 body before it is posted.
                SelnoRelWWWSpool.SendRequest(endpoints, "/api", GenerateRequestBytes(requestBuilder.ToString()), headers, (www, timedOut) =>
                {
                    // Have we been timed out?
                    if (timedOut == true)
                    {
                        // A timed-out batch goes on to the response hook and callbacks like an
                        // HTTP error.
                        HandleTimeout(www, requests, options);
                    }
                    // Handle requests
                    else if (string.IsNullOrEmpty(www.error))
                    {
                        HandleResponses(www, requests, options);
                    }
                    else
                    {
                        HandleHTTPError(www, requests, options);
                    }

                    // we got a response, but we can reply first (allows for scenarios including needing to fetch a bundle before we proceed)
                    if (_OnResponseReceivedForRequests != null)
                    {
                        _OnResponseReceivedForRequests(requests, HandleCallbacks);
                    }
                    else  // else auto-proceed
                    {
                        HandleCallbacks(requests);
                    }
                }, RequestTimeout);
            };

            // fire off a metric before the request is sent
            if (_OnRequestsPreSend != null)
            {
                _OnRequestsPreSend(incomingRequests, toBeCarriedOut);
            }
            else  // else immediately send our prepared request
            {
                toBeCarriedOut(incomingRequests);
            }

        }

        protected virtual byte[] GenerateRequestBytes(string requestString)
        {
            // Plain UTF-8 without a byte-order mark, since GetBytes never writes a preamble.
            var encoder = new System.Text.UTF8Encoding();
            return encoder.GetBytes(requestString);
        }

        public delegate void HandleCallbacksDelegate(SelnoRelRequest[] requests);

        /// <summary>
        /// Runs once results are filled in. A request with neither result, such as after a timeout
        /// with networkErrorAsSelnoRelError off, is skipped with a warning. For a request with an
        /// error, its own callback runs before the default error callback.
        /// </summary>
        protected void HandleCallbacks(SelnoRelRequest[] requests)
        {
            for (int i = 0; i < requests.Length; i++)
            {
                // only process callbacks if the request will actually be sent somewhere
                if (!requests[i].Cancelled)
                {
                    // We should always have a response of some sort - if we dont, we shouldnt fire the callback
                    if (requests[i].selnorelError == null && requests[i].selnorelResponse == null)
                    {
                        Debug.LogWarning("[SelnoRel] SelnoRelResponse is empty and no SelnoRelError generated. Skipping callback.");
                        continue;
                    }

                    if (requests[i].selnorelRequestCompleteCallback != null)
                    {
                        requests[i].selnorelRequestCompleteCallback(requests[i]);
                    }

                    // Is this a selnorel error? If it is - and we have the default selnorel error callback set, do that too
                    if (requests[i].selnorelError != null)
                    {
                        if (defaultSelnoRelErrorCallback != null)
                            defaultSelnoRelErrorCallback(requests[i]);
                    }
                }
            }
        }

        public virtual void HandleResponses(WWW www, SelnoRelRequest[] requests, Options options)
        {
            HandleResponses(www.text, requests, options);
        }

        /// <summary>
        /// Replies are matched to requests by position in the r array, so the nth reply goes to
        /// requests[n].
        /// </summary>
        public virtual void HandleResponses(string responseString, SelnoRelRequest[] requests, Options options)
        {
            var parsedValue = Json.Deserialize(responseString) as Dictionary<string, object>;

            if (parsedValue == null)
            {
                Debug.LogError("[SelnoRel] Fatal Error: Returned data is not JSON parsable. " + responseString);
                // A body that does not parse as a JSON object gives every request in the batch one
                // shared error object.
                FillRequestsWithErrors("Fatal Error: Returned data is not JSON parsable.", requests);
                return;
            }

            // A reply without an r array fails the whole batch the same way.
            var rawResponses = (parsedValue.ContainsKey("r") ? parsedValue["r"] : null) as List<object>;
            if (rawResponses == null)
            {
                Debug.LogError("[SelnoRel] Fatal Error: Returned JSON is not in correct format, must have a root array called r. " + responseString);
                FillRequestsWithErrors("Fatal Error: Returned JSON is not in correct format.", requests);
                return;
            }

            int i = 0;
            // Each item is read as an object with a $classname key. The counter also advances when
            // a class cannot be created, so later replies stay paired with their own requests.
            foreach (Dictionary<string, object> item in rawResponses)
            {
                // SelnoRelObjectCreator turns the class name into an instance. When it returns
                // null, this position is skipped and its request keeps no result after Send's
                // reset.
                var obj = (SelnoRelResponse)SelnoRelObjectCreator.CreateObject((string)item["$classname"]);
                if (obj == null)
                {
                    Debug.LogError("[SelnoRel] Server Error: " + (string)item["$classname"] + " is not a valid return type.");
                    i++;
                    continue;
                }

                obj.Deserialise(item);

                // if response is a SelnoRelError, assign to the error portion of the response, else put it in the response
                if (obj is SelnoRelError)
                {
                    // Setting the error also clears the response, so each request holds at most
                    // one result.
                    requests[i].selnorelError = (SelnoRelError)obj;
                    requests[i].selnorelResponse = null;

                    // Session authentication errors are logged only in the Windows or macOS
                    // editor, while every other error is logged as a warning.
                    if (obj is SessionAuthenticationError)
                    {
                        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                        {
                            Debug.LogWarning("[SelnoRel] SessionAuthenticationError message: " + requests[i].selnorelError.message);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("[SelnoRel] Server SelnoRelError message: " + requests[i].selnorelError.message);
                    }
                }
                else
                {
                    requests[i].selnorelError = null;
                    requests[i].selnorelResponse = obj;
                }

                i++;
            }
        }

        private void FillRequestsWithErrors(String errorString, SelnoRelRequest[] requests)
        {
            // One error instance is shared by all requests, so a change made through one request
            // shows on all of them.
            SelnoRelError errorEncountered = new SelnoRelError()
            {
                message = errorString
            };
            for (int i = 0; i < requests.Length; i++) requests[i].selnorelError = errorEncountered;
        }

        /// <summary>
        /// With networkErrorAsSelnoRelError on, all requests share one SelnorelNetworkAccessError
        /// carrying the WWW error text. The WWW object then goes to httpErrorCallback subscribers,
        /// or is logged when there are none.
        /// </summary>
        public virtual void HandleHTTPError(WWW www, SelnoRelRequest[] requests, Options options)
        {
            if (options.networkErrorAsSelnoRelError == true)
            {
                var networkError = new SelnorelNetworkAccessError();
                networkError.message = www.error;
                foreach (var req in requests)
                {
                    req.selnorelError = networkError;
                }
            }

            if (_encounteredHttpError != null)
            {
                _encounteredHttpError(www);
            }
            else
            {
                Debug.LogError("[SelnoRel] Uncaught WWW Error: " + www.error);
            }
        }

        /// <summary>
        /// Unlike HandleHTTPError, a timeout reaches no httpErrorCallback subscriber and is not
        /// logged here; it only marks the requests, with the message "Timed Out", when the option
        /// is set.
        /// </summary>
        public virtual void HandleTimeout(WWW www, SelnoRelRequest[] requests, Options options)
        {
            if (options.networkErrorAsSelnoRelError == true)
            {
                var networkError = new SelnorelNetworkAccessError();
                networkError.message = "Timed Out";
                foreach (var req in requests)
                {
                    req.selnorelError = networkError;
                }
            }
        }

        public virtual void PopulateRequestHeaders(Dictionary<string, string> headers, Options options)
        {
            // ErrorMode is sent as its number, so REPORT_ERROR becomes "1"; the four client fields
            // are added only when they are not null.
            headers["errormode"] = ((int)options.errorMode).ToString();
            if (ClientVersion != null) headers["clientversion"] = ClientVersion;
            if (ClientPlatform != null) headers["clientplatform"] = ClientPlatform;
            if (ClientBuildType != null) headers["clientbuildtype"] = ClientBuildType;
            if (ClientLocale != null) headers["clientlocale"] = ClientLocale;
        }

        /// <summary>
        /// The URL is stored only when a monitor exists. It then replaces the endpoint list for
        /// later Sends and is also handed to the monitor.
        /// </summary>
        public void ForceLogicNodeFromUrl( string lUrl )
        {
            if( connectivityMonitor != null )
            {
                m_ForcedEndPoint = lUrl;
                connectivityMonitor.ForceLogicNodeFromUrl( lUrl );
            }
            else
            {
                Debug.LogError( "Unable to force logic node url, no connectivity monitor present." );
            }
        }
    }
}
