/*
 * Adds session identification to the encrypted request path. After the base headers are filled,
 * the id and handler of the assigned session are copied into each outgoing request's headers.
 * While Session is null, requests go out without these two headers.
 */
using System.Collections.Generic;

using UnityEngine;

namespace EvneDor
{
    public class AuthenticatedSelnoRelter : EncryptedSelnoRelter
    {
        #region Individual

        private SelnoRelSession _session;

        public AuthenticatedSelnoRelter(List<string> endPointUrls) : base(endPointUrls)
        {
        }

        public AuthenticatedSelnoRelter(List<string> endPointUrls, Options defaultOptions) : base(endPointUrls, defaultOptions)
        {
        }

        public SelnoRelSession Session
        {
            get { return _session; }
            set { _session = value; }
        }

        #endregion

        public override void PopulateRequestHeaders(System.Collections.Generic.Dictionary<string, string> headers, Options options)
        {
            base.PopulateRequestHeaders(headers, options);

            if (this.Session != null)
            {
                headers["sessionid"] = this.Session.SessionId;
                headers["sessionhandler"] = this.Session.SessionHandler;
            }
        }
    }
}
