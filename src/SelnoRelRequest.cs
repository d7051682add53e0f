using System;

namespace EvneDor
{
    /// <summary>
    /// A request object also carries its own result: after a send, either selnorelResponse or
    /// selnorelError is set, or neither when a timeout or HTTP error is not reported as an error.
    /// </summary>
    public class SelnoRelRequest : EvneDor.SelnoRelObject
    {
        #region Individual

        private Action<SelnoRelRequest> _selnorelRequestCompleteCallback;

        public Action<SelnoRelRequest> selnorelRequestCompleteCallback
        {
            get { return _selnorelRequestCompleteCallback; }
            set { _selnorelRequestCompleteCallback = value; }
        }

        private bool _cancelled = false;

        public bool Cancelled
        {
            get { return _cancelled; }
            private set { _cancelled = value; }
        }

        /// <summary>
        /// Cancelling only suppresses callbacks; a cancelled request is still serialised and sent
        /// with its batch.
        /// </summary>
        public void CancelRequest()
        {
            Cancelled = true;
        }
        #endregion

        public SelnoRelResponse selnorelResponse = null;

        public SelnoRelError selnorelError = null;

    }
}
