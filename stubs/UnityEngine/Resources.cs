// Stand-in for the Unity engine's Resources, TextAsset and JsonUtility: assets are files in the
// Resources folder under Application.dataPath; a ScriptableObject is filled from its file's JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Several files differing only in extension: this stub takes the first by name whatever T is,
    /// and any T that is not a ScriptableObject gets a TextAsset; Unity returns the asset of type
    /// T.
    /// </summary>
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
    }

    public static class Resources
    {
        // As in the engine, loading the same asset again gives the same object.
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load<Object>(path); }

        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.GetDirectoryName(Path.Combine(Application.dataPath, "Resources", path));
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault()
                : null;
            if (file == null) return null;

            string key = file + "|" + typeof(T).FullName;
            Object asset;
            if (!loaded.TryGetValue(key, out asset) || asset == null)
            {
                if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
                {
                    asset = (Object)Activator.CreateInstance(typeof(T), true);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
                }
                else
                {
                    asset = new TextAsset(File.ReadAllText(file));
                }
                loaded[key] = asset;
            }
            return asset as T;
        }
    }

    public static class JsonUtility
    {
        /// <summary>Sets the object's public and [SerializeField] fields from the JSON.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            Overwrite(JsonNode.Parse(json) as JsonObject, objectToOverwrite);
        }

        private static void Overwrite(JsonObject json, object target)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                JsonNode node;
                if (json.TryGetPropertyValue(field.Name, out node))
                    field.SetValue(target, ToValue(node, field.FieldType));
            }
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsDefined(typeof(NonSerializedAttribute)) && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        yield return field;
        }

        private static object ToValue(JsonNode node, Type type)
        {
            if (node == null) return null;
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (JsonNode item in node.AsArray()) list.Add(ToValue(item, elementType));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (node is JsonObject jsonObject)
            {
                object value = Activator.CreateInstance(type, true);
                Overwrite(jsonObject, value);
                return value;
            }
            if (type.IsEnum) return Enum.Parse(type, node.ToString());
            return Convert.ChangeType(node.GetValue<object>().ToString(), type, CultureInfo.InvariantCulture);
        }
    }
}
