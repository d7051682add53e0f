using System;
using System.Collections.Generic;
using System.Globalization;

namespace EvneDor
{
    /// <summary>
    /// Reads values out of parsed JSON without throwing on missing keys or on the number type that
    /// the parser chose.
    /// </summary>
    public static class SafeDeserialisation
    {
        /// <summary>
        /// A missing key or a null value gives the default; numbers convert between long, int,
        /// double and float.
        /// </summary>
        public static T GetValueOrDefault<T>(this Dictionary<string, object> json, string key, T defaultValue = default(T))
        {
            object value;
            if (json == null || !json.TryGetValue(key, out value) || value == null) return defaultValue;
            if (value is T) return (T)value;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            return defaultValue;
        }

        /// <summary>
        /// A null list gives an empty array.
        /// </summary>
        public static T[] SafelyToArray<T>(this List<T> list)
        {
            return list == null ? new T[0] : list.ToArray();
        }
    }
}
