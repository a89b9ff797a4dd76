// Stand-in for Unity: Resources.Load from EngineHost.ResourcesFolder and registered prefabs/assets; TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text { get { return decodeText(data); } }

        public byte[] bytes { get { return data; } }

        public override string ToString()
        {
            return text;
        }

        internal static string decodeText(byte[] data)
        {
            bool bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF;
            return bom ? Encoding.UTF8.GetString(data, 3, data.Length - 3) : Encoding.UTF8.GetString(data);
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = EngineHost.AssetKey(path);
            if (EngineHost.Assets.TryGetValue(key, out Object registered) && registered)
            {
                return systemTypeInstance.IsInstanceOfType(registered) ? registered : null;
            }
            bool sprite = systemTypeInstance == typeof(Sprite);
            string cacheKey = sprite ? key + "#Sprite" : key;
            if (!cache.TryGetValue(cacheKey, out Object asset) || !asset)
            {
                asset = loadFile(key, sprite);
                if (asset == null)
                {
                    return null;
                }
                cache[cacheKey] = asset;
            }
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        private static Object loadFile(string key, bool sprite)
        {
            string file = findFile(key);
            if (file == null)
            {
                return null;
            }
            string name = Path.GetFileNameWithoutExtension(file);
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (extension == ".png" || extension == ".jpg")
            {
                Texture2D texture = sprite ? Load<Texture2D>(key) : null;
                if (texture == null)
                {
                    texture = new Texture2D(2, 2);
                    texture.LoadImage(File.ReadAllBytes(file));
                    texture.name = name;
                }
                if (!sprite)
                {
                    return texture;
                }
                Sprite created = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                created.name = name;
                return created;
            }
            // Every file that is not .png or .jpg loads as a TextAsset here, whereas Unity imports
            // other files, such as audio, as their own asset types.
            TextAsset textAsset = new TextAsset(File.ReadAllBytes(file));
            textAsset.name = name;
            return textAsset;
        }

        private static string findFile(string key)
        {
            string directory = EngineHost.ResourcesFolder;
            string[] parts = key.Split('/');
            for (int index = 0; index < parts.Length; index++)
            {
                if (!Directory.Exists(directory))
                {
                    return null;
                }
                bool last = index == parts.Length - 1;
                string found = null;
                foreach (string entry in last ? Directory.GetFiles(directory) : Directory.GetDirectories(directory))
                {
                    string entryName = last ? Path.GetFileNameWithoutExtension(entry) : Path.GetFileName(entry);
                    if (string.Equals(entryName, parts[index], StringComparison.OrdinalIgnoreCase) && !entry.EndsWith(".meta"))
                    {
                        if (found == null || string.CompareOrdinal(entry, found) < 0)
                        {
                            found = entry;
                        }
                    }
                }
                if (found == null)
                {
                    return null;
                }
                directory = found;
            }
            return directory;
        }

        internal static void ClearCache()
        {
            cache.Clear();
        }
    }
}
