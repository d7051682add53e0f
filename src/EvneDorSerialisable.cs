using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EvneDor
{
    /// <summary>
    /// Marks a class as one of the server's data structures.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EvneDorDataStructureAttribute : Attribute
    {
    }

    /// <summary>
    /// Base of the store's data structures, which the full serialiser writes and reads through
    /// their public fields; subclasses may also name their fields by hand.
    /// </summary>
    public class EvneDorSerialisable : SelnoRelSerialisable
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            WriteFields(json);
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (json != null && json.ContainsKey(field.Name))
                {
                    field.SetValue(this, EvneDorTools.ConvertValue(field.FieldType, json[field.Name]));
                }
            }
        }

        /// <summary>
        /// Writes the class's own full name and every public field, whatever name a subclass's
        /// SerialiseMembers gives.
        /// </summary>
        internal string SerialiseFields()
        {
            var json = new Dictionary<string, object>();
            WriteFields(json);
            var output = new StringBuilder();
            ParseJSONValueElement(output, json);
            return output.ToString();
        }

        private void WriteFields(Dictionary<string, object> json)
        {
            json["$classname"] = GetType().FullName;
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                json[field.Name] = field.GetValue(this);
            }
        }
    }

    /// <summary>
    /// Hands EvneDorSerialisable values to the full serialiser and back.
    /// </summary>
    public static class SelnoRelFullSerialiserBridge
    {
        public static string Serialise(object value)
        {
            return ((EvneDorSerialisable)value).SerialiseFields();
        }

        /// <summary>
        /// Each element becomes the class that its "$classname" names, or the given type when it
        /// names none; a null list gives an empty array.
        /// </summary>
        public static object[] Deserialise(Type type, List<object> values)
        {
            return values.SafelyToArray().Select(value => EvneDorTools.ConvertValue(type, value)).ToArray();
        }
    }
}
