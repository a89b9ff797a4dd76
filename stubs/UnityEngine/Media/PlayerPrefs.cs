// Stand-in for Unity's PlayerPrefs and JsonUtility (no Unity code; written from the game's calls).
// PlayerPrefs live in PlayerPrefs.json under Application.persistentDataPath, written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static JObject values;
        private static string loadedPath;

        static PlayerPrefs()
        {
            EngineHost.ResetCallbacks.Add(() => values = null);
        }

        public static int GetInt(string key, int defaultValue = 0) { return read(key, JTokenType.Integer, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return read(key, JTokenType.Float, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return read(key, JTokenType.String, defaultValue); }
        public static void SetInt(string key, int value) { store(key, new JValue(value)); }
        public static void SetFloat(string key, float value) { store(key, new JValue((double)value)); }
        public static void SetString(string key, string value) { store(key, new JValue(value ?? "")); }
        public static bool HasKey(string key) { return load().ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (load().Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            load().RemoveAll();
            Save();
        }

        public static void Save()
        {
            JObject current = load();
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            File.WriteAllText(loadedPath, current.ToString(Formatting.Indented));
        }

        private static T read<T>(string key, JTokenType type, T defaultValue)
        {
            JToken value = load()[key];
            return value != null && value.Type == type ? value.Value<T>() : defaultValue;
        }

        /// <summary>
        /// Every Set call rewrites the whole file at once here, while Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        private static void store(string key, JToken value)
        {
            load()[key] = value;
            Save();
        }

        private static JObject load()
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (values == null || path != loadedPath)
            {
                loadedPath = path;
                values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? new JObject()
                    : new JObject();
            }
            return values;
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            DateParseHandling = DateParseHandling.None
        };

        /// <summary>
        /// Newtonsoft here also accepts a top-level JSON array or primitive for T, whereas Unity's
        /// JsonUtility only reads a JSON object into a serializable class or struct.
        /// </summary>
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }

        private class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                        {
                            members.Add(field);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
