/*
 * Parses JSON text with System.Text.Json and copies the parsed tree into ordinary collections, so
 * the document can be disposed afterwards. Callers such as SafeDeserialisation and EvneDorTools
 * then work only with dictionaries, lists and primitives.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace EvneDor.MiniJSON
{
    /// <summary>
    /// Turns JSON text into plain values: Dictionary&lt;string, object&gt;, List&lt;object&gt;, long for
    /// whole numbers, double, string, bool or null.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Gives null for text that is not JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                // Trailing commas are accepted, so [1,2,] parses as a two-element list. Invalid
                // text throws JsonException, which is turned into null below.
                using (JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
                {
                    return ToValue(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dictionary = new Dictionary<string, object>();
                    // When an object repeats a key, the later value replaces the earlier one.
                    foreach (JsonProperty property in element.EnumerateObject()) dictionary[property.Name] = ToValue(property.Value);
                    return dictionary;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray()) list.Add(ToValue(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long whole;
                    // Whole numbers that fit in a long stay exact, while 9223372036854775808 (one
                    // past long's maximum) and 2.5 both come back as double.
                    return element.TryGetInt64(out whole) ? whole : (object)element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
