using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvneDor
{
    /// <summary>
    /// Turns parsed JSON values into the objects and typed arrays that the model classes hold.
    /// </summary>
    public static class EvneDorTools
    {
        /// <summary>
        /// The object that the dictionary's "$classname" names, deserialised; null for null.
        /// </summary>
        public static object ConvertObject(Dictionary<string, object> json)
        {
            return ConvertObject(json, null);
        }

        /// <summary>
        /// Elements already of T are kept, dictionaries are turned into objects and numbers are
        /// converted.
        /// </summary>
        public static T[] ConvertArray<T>(object[] values)
        {
            return values.Select(value => (T)ConvertValue(typeof(T), value)).ToArray();
        }

        /// <summary>
        /// A copy in which every value that names its class is turned into that object.
        /// </summary>
        public static Dictionary<string, object> ConvertDictionary(Dictionary<string, object> json)
        {
            if (json == null) return null;
            return json.ToDictionary(pair => pair.Key, pair => ConvertValue(typeof(object), pair.Value));
        }

        /// <summary>
        /// Without a "$classname", the fallback type is created.
        /// </summary>
        internal static object ConvertObject(Dictionary<string, object> json, Type fallback)
        {
            if (json == null) return null;
            var obj = SelnoRelObjectCreator.CreateObject(json.GetValueOrDefault<string>("$classname"));
            if (obj == null && fallback != null && !json.ContainsKey("$classname")) obj = Activator.CreateInstance(fallback);
            var serialisable = obj as SelnoRelSerialisable;
            if (serialisable != null) serialisable.Deserialise(json);
            return obj;
        }

        internal static object ConvertValue(Type type, object value)
        {
            var json = value as Dictionary<string, object>;
            if (json != null && (type == typeof(object) ? json.ContainsKey("$classname") : !type.IsInstanceOfType(json)))
                return ConvertObject(json, type);

            var list = value as List<object>;
            if (list != null && type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++) array.SetValue(ConvertValue(type.GetElementType(), list[i]), i);
                return array;
            }

            if (value == null || type.IsInstanceOfType(value)) return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
