// Stand-in for Plugin.Settings (Xam.Plugins.Settings, not served here): the phone's preferences
// store, kept in one JSON file and written through on every change. Written from what the app
// calls; not the package's code.
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        /// <summary>Stores the value; returns whether the stored value changed.</summary>
        bool AddOrUpdateValue<T>(string key, T value);
        void Clear();
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        private static readonly object gate = new object();
        private static string filePath = "preferences.json";
        private static JsonFileSettings current;

        /// <summary>The preferences file; Current reads the new file after a change.</summary>
        public static string FilePath
        {
            get { lock (gate) return filePath; }
            set
            {
                if (string.IsNullOrEmpty(value)) throw new ArgumentException("A file path is needed.", nameof(value));
                lock (gate)
                {
                    if (value == filePath) return;
                    filePath = value;
                    current = null;
                }
            }
        }

        public static ISettings Current
        {
            get
            {
                lock (gate)
                    return current ?? (current = new JsonFileSettings(filePath));
            }
        }
    }

    internal sealed class JsonFileSettings : ISettings
    {
        private readonly string path;
        private readonly JsonObject values;
        private readonly object gate = new object();

        public JsonFileSettings(string path)
        {
            this.path = path;
            values = Load(path);
        }

        private static JsonObject Load(string path)
        {
            if (!File.Exists(path)) return new JsonObject();
            var text = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
            return JsonNode.Parse(text) as JsonObject
                ?? throw new InvalidDataException($"{path} does not hold a JSON object.");
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                if (!values.TryGetPropertyValue(key, out var node) || node == null)
                    return defaultValue;
                try
                {
                    return node.Deserialize<T>();
                }
                catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is FormatException)
                {
                    // Stored under another type: the key reads as unset.
                    return defaultValue;
                }
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                values.TryGetPropertyValue(key, out var old);
                bool existed = values.ContainsKey(key);
                if (value == null)
                {
                    // Storing null removes the key, so it reads as its default again.
                    if (!existed) return false;
                    values.Remove(key);
                }
                else
                {
                    var node = JsonSerializer.SerializeToNode(value);
                    if (existed && JsonNode.DeepEquals(old, node)) return false;
                    values[key] = node;
                }
                Save();
                return true;
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                values.Clear();
                Save();
            }
        }

        /// <summary>
        /// Each save writes the whole store to a .tmp file beside the preferences file and then
        /// moves it over that file; the plugin itself does no file writing and keeps values in the
        /// platform's preferences store, such as SharedPreferences on Android.
        /// </summary>
        private void Save()
        {
            var full = Path.GetFullPath(path);
            var dir = Path.GetDirectoryName(full);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var temp = full + ".tmp";
            File.WriteAllText(temp, values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, full, overwrite: true);
        }
    }
}
