using System.Threading;

namespace EvneDor.SelnoRelStaticDataEditor
{
    /// <summary>
    /// Hands out the ids of entries that the static data editor adds.
    /// </summary>
    public static class SelnoRelUniqueIdProvider
    {
        private static int _lastId = 0;

        /// <summary>
        /// An id that has not been handed out before.
        /// </summary>
        public static int GetUniqueId()
        {
            return Interlocked.Increment(ref _lastId);
        }
    }
}
