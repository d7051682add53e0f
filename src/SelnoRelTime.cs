/*
 * Keeps the millisecond offset between the server clock and the local UTC clock, stored in
 * PlayerPrefs so it survives restarts. SynchroniseWithServerTime sets the offset, and
 * ServerDeltaMillis loads it from PlayerPrefs on first read. UtcNow applies the offset to the
 * local clock, and the conversion helpers add or subtract it between Unix epoch milliseconds and
 * DateTime.
 */
using UnityEngine;
using System;

namespace EvneDor
{
    public class SelnoRelTime
    {
        /// <summary>
        /// The offset is stored as a string because PlayerPrefs has no 64-bit integer setter.
        /// </summary>
        private const string CACHED_DELTA_KEY = "ServerTimeCachedDelta";

        private static long _serverDeltaMillis;
        /// <summary>
        /// Cleared on the first read, so PlayerPrefs is read at most once per run.
        /// </summary>
        private static bool _needsCacheRetrieval = true;

	    public static long ServerDeltaMillis {
		    get {
                if (_needsCacheRetrieval)
                {
                    _needsCacheRetrieval = false;
                    
                    if (PlayerPrefs.HasKey(CACHED_DELTA_KEY))
                    {
                        // long.Parse throws if the stored string is not a valid integer.
                        _serverDeltaMillis = long.Parse(PlayerPrefs.GetString(CACHED_DELTA_KEY));
                    }
                    else
                    {
                        _serverDeltaMillis = 0L;
                    }
                }

                return _serverDeltaMillis;
		    }
            set {
                // Only writes PlayerPrefs when the value differs from the stored one, which avoids
                // a disk save on every sync.
                if (value != ServerDeltaMillis)
                {
                    PlayerPrefs.SetString(CACHED_DELTA_KEY, value.ToString());
				    PlayerPrefs.Save();
                }

                // The comparison above reads through the getter, which loads the stored value
                // first, so an unchanged offset is never written again.
                _serverDeltaMillis = value;
            }
	    }

	    /// <summary>
	    /// Example: a server time of 1,000,500 with a local clock of 1,000,000 gives an offset of
	    /// 500, so UtcNow runs 500 ms ahead of the local clock.
	    /// </summary>
	    public static void SynchroniseWithServerTime(long serverTime) {
            ServerDeltaMillis = serverTime - _localUtcMillis;
	    }

        private static DateTime _epochZero = new DateTime (1970,1,1,0,0,0,DateTimeKind.Utc);

        private static long _localUtcMillis {
            get {
                return (long) DateTime.UtcNow.Subtract(_epochZero).TotalMilliseconds;
            }
        }

        public static DateTime UtcNow {
            get {
                long ticksToEpoch = _epochZero.Ticks;
                // Converts local milliseconds plus the offset into ticks (10,000 per millisecond)
                // after the epoch, so the result has millisecond precision.
                return new DateTime( (_localUtcMillis + ServerDeltaMillis) * TimeSpan.TicksPerMillisecond + ticksToEpoch, DateTimeKind.Utc);
            }
        }

        [Obsolete("Use ConvertToDateTime instead. These functions had inconsistent boolean arguments that can cause serious problems!")]
        public static DateTime EpochToDateTime(long pEpoch, bool includeServerOffset = true)
        {
            DateTime result = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            result = result.AddMilliseconds ((includeServerOffset ? ServerDeltaMillis : 0) + pEpoch);
            return result;
        }

        /// <summary>
        /// The flag here is inverted compared with ConvertToEpoch: passing false subtracts the
        /// offset.
        /// </summary>
        [Obsolete("Use ConvertToEpoch instead. These functions had inconsistent boolean arguments that can cause serious problems if they catch you out!")]
        public static long DateTimeToEpoch(DateTime pTime, bool ignoreServerOffset = false)
        {
            long result = (long) pTime.Subtract (_epochZero).TotalMilliseconds;
            if (!ignoreServerOffset)
                result -= ServerDeltaMillis;
            return result;
        }

        public static DateTime ConvertToDateTime(long pEpoch, bool pIncludeServerOffset = true)
        {
            DateTime result = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Example: epoch 0 with an offset of 500 gives 00:00:00.500 on the epoch day.
            result = result.AddMilliseconds((pIncludeServerOffset ? ServerDeltaMillis : 0) + pEpoch);
            return result;
        }

        public static long ConvertToEpoch(DateTime pTime, bool pIncludeServerOffset = true)
        {
            // Subtract ignores DateTime.Kind, so a local-time value is measured as if it were UTC.
            long result = (long)pTime.Subtract(_epochZero).TotalMilliseconds;
            // Subtracting the offset undoes ConvertToDateTime, so ConvertToEpoch(UtcNow) returns
            // the plain local clock in epoch milliseconds.
            if (pIncludeServerOffset)
                result -= ServerDeltaMillis;
            return result;
        }

        public static long GetStartOfDay(DateTime lTime)
        {
            // Takes the date parts of lTime as given, builds midnight UTC, and subtracts the
            // offset through DateTimeToEpoch.
            return DateTimeToEpoch(new DateTime(lTime.Year, lTime.Month, lTime.Day, 0, 0, 0, DateTimeKind.Utc));
        }

        public static long GetEndOfDay(DateTime lTime)
        {
            // Uses 23:59:59, the last whole second, so milliseconds after it fall outside the
            // range.
            return DateTimeToEpoch(new DateTime(lTime.Year, lTime.Month, lTime.Day, 23, 59, 59, DateTimeKind.Utc));
        }

    }
}
