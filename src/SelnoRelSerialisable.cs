/*
 * Turns an object into JSON text. A subclass fills a dictionary of members in SerialiseMembers,
 * Serialise checks that it has a $classname entry and writes each key and value, and
 * ParseJSONValueElement writes each value by its type. Arrays, lists, dictionaries and nested
 * serialisable objects are handled recursively. Reading back is left to each subclass's
 * Deserialise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.Linq;
using System.Text;

namespace EvneDor
{
    public abstract class SelnoRelSerialisable
    {
        protected abstract void SerialiseMembers(Dictionary<string, object> json);

        public abstract void Deserialise(Dictionary<string, object> json);

        /// <summary>
        /// Type checks run in order and the first match wins; anything unmatched falls to
        /// Convert.ToString with invariant culture, so an int 5 becomes 5 and a double 0.5 becomes
        /// 0.5.
        /// </summary>
        protected void ParseJSONValueElement(StringBuilder output, object value)
        {
            // NULL?
            if (value == null)
            {
                output.Append("null");
                return;
            }

            // String?
            if (value is string)
            {
                // Backslashes are escaped first so that the backslashes added for quotes and
                // control characters are not doubled again.
                var sanitized = value.ToString().Replace("\\", "\\\\")
                    .Replace("\"", "\\\"")
                    .Replace("\n", "\\n")
                    .Replace("\r", "\\r")
                    .Replace("\t", "\\t");

                output.Append("\"" + sanitized + "\"");
                return;
            }

            // Bool?
            if (value is bool)
            {
                output.Append(((bool)value == true) ? "true" : "false");
                return;
            }

            // Float?
            if (value is float)
            {
                // Invariant culture keeps a dot as the decimal separator whatever the device
                // locale.
                output.Append(((double)(float)value).ToString(CultureInfo.InvariantCulture));
                return;
            }

            // Array?
            if (value.GetType().IsArray || value is List<object>)
            {
                if (value is List<object>)
                {
                    // A List<object> is turned into an array so that lists and arrays share the
                    // loop below.
                    value = (value as List<object>).ToArray();
                }

                output.Append("[");
                var objectArray = ((Array)value).Cast<object>().ToArray();
                for (int j = 0; j < objectArray.Length; j++)
                {
                    if (j > 0)
                    {
                        output.Append(",");
                    }
                    ParseJSONValueElement(output, objectArray[j]);
                }
                output.Append("]");
                return;
            }

            // EvneDorSerialisable
            if (value is EvneDorSerialisable)
            {
                // EvneDorSerialisable is checked before SelnoRelSerialisable, so a value that is
                // both goes through SelnoRelFullSerialiserBridge.
                output.Append(SelnoRelFullSerialiserBridge.Serialise(value));
                return;
            }

            // SelnoRelSerialisable
            if (value is SelnoRelSerialisable)
            {
                output.Append(((SelnoRelSerialisable)value).Serialise());
                return;
            }

            // Dictionary<string, object>
            if (value is Dictionary<string, object>)
            {
                Dictionary<string, object> values = (Dictionary<string, object>)value;
                output.Append("{");
                for (int i = 0; i < values.Count; i++)
                {
                    if (i > 0)
                    {
                        output.Append(",");
                    }
                    // Keys and values are taken by index from the Keys and Values collections,
                    // whose orders match, so each key is written with its own value.
                    output.Append("\"" + values.Keys.ToArray()[i] + "\" : ");
                    ParseJSONValueElement(output, values.Values.ToArray()[i]);
                }
                output.Append("}");
                return;
            }

            // Everything else...
            output.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public string Serialise()
        {
            var json = new Dictionary<string, object>();
            this.SerialiseMembers(json);

            // Have we got a classname?
            if (json.ContainsKey("$classname") == false)
            {
                // A missing $classname throws, and when this runs inside BasicSelnoRelter.Send the
                // batch stops before it is posted.
                throw new Exception("$classname not set on SelnoRelSerialisable object. Possibly a SelnoRelSerialisable with no representation in SelnoRelGeneratedClasses.");
            }

            StringBuilder output = new StringBuilder("{");

            var jsonKeys = json.Keys.ToArray();
            var jsonVals = json.Values.ToArray();

            // Iterate over our properties and create the JSON structure
            for (int i = 0; i < json.Count; i++)
            {
                // Members after the first are separated by a comma and CRLF, giving for example
                // {"$classname": "X",\r\n"id": 1}.
                output.Append((i > 0 ? ",\r\n" : "") + "\"" + jsonKeys[i] + "\": ");
                ParseJSONValueElement(output, jsonVals[i]);
            }

            output.Append("}");
            return output.ToString();
        }
    }
}
