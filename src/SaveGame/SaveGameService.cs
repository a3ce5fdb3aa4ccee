/*
 * Persists the game as two JSON stores, local and server, each wrapped in a SaveFile that acts as
 * both ISaver and ILoader. Load reads both files, runs CleanupBeforeOnLoad on every registered
 * ISaveable, then runs OnLoad on each in registration order. Only after that does it set IsLoaded
 * and raise Loaded. Save hands every saveable two empty stores and writes out whatever they filled
 * in. Only saveables registered before a call take part in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SaveGame
{
    /// <summary>
    /// Each implementer picks which store gets each key, and both stores are passed on every call.
    /// </summary>
    public interface ISaveable
    {
        void OnSave(ISaver saverLocal, ISaver saverServer);
        void CleanupBeforeOnLoad();
        void OnLoad(ILoader loaderLocal, ILoader loaderServer);
    }

    public interface ISaver
    {
        void SaveItem(string key, int value);
        void SaveItem(string key, bool value);
        void SaveItem(string key, float value);
        void SaveItem(string key, string value);
        void SaveItem(string key, DateTime value);
        void SaveItem(string key, JObject value);
        void SaveItem(string key, JArray value);
    }

    public interface ILoader
    {
        int LoadItem(string key, int defaultValue);
        bool LoadItem(string key, bool defaultValue);
        float LoadItem(string key, float defaultValue);
        DateTime LoadItem(string key, DateTime defaultValue);
        JObject LoadItem(string key, JObject defaultValue);
        JArray LoadItem(string key, JArray defaultValue);
        /// <summary>
        /// The out overloads return whether the key was present, which tells a stored value apart
        /// from a fallback default.
        /// </summary>
        bool LoadItem(string key, out int value, int defaultValue);
        bool LoadItem(string key, out string value, string defaultValue);
        bool LoadItem(string key, out DateTime value, DateTime defaultValue);
        bool LoadItem(string key, out JObject value);
    }

    /// <summary>
    /// One save file: a JSON object of keys. Dates are kept as ticks so they load back exactly.
    /// </summary>
    internal class SaveFile : ISaver, ILoader
    {
        /// <summary>
        /// Writes change this object in place, and Save reads it back through Data.
        /// </summary>
        private readonly JObject data;

        public SaveFile(JObject data)
        {
            this.data = data;
        }

        public JObject Data
        {
            get { return data; }
        }

        public void SaveItem(string key, int value) { data[key] = value; }
        public void SaveItem(string key, bool value) { data[key] = value; }
        public void SaveItem(string key, float value) { data[key] = value; }
        public void SaveItem(string key, string value) { data[key] = value; }
        /// <summary>
        /// Ticks carry no DateTimeKind, so a loaded date comes back with Unspecified kind.
        /// </summary>
        public void SaveItem(string key, DateTime value) { data[key] = value.Ticks; }
        /// <summary>
        /// The deep copy keeps the caller's later edits to the object out of the saved data.
        /// </summary>
        public void SaveItem(string key, JObject value) { data[key] = value.DeepClone(); }
        public void SaveItem(string key, JArray value) { data[key] = value.DeepClone(); }

        public int LoadItem(string key, int defaultValue) { return Load(key, defaultValue); }
        public bool LoadItem(string key, bool defaultValue) { return Load(key, defaultValue); }
        public float LoadItem(string key, float defaultValue) { return Load(key, defaultValue); }
        public JObject LoadItem(string key, JObject defaultValue) { return Load(key, defaultValue); }
        public JArray LoadItem(string key, JArray defaultValue) { return Load(key, defaultValue); }

        public DateTime LoadItem(string key, DateTime defaultValue)
        {
            DateTime value;
            LoadItem(key, out value, defaultValue);
            return value;
        }

        public bool LoadItem(string key, out int value, int defaultValue) { return TryLoad(key, out value, defaultValue); }
        public bool LoadItem(string key, out string value, string defaultValue) { return TryLoad(key, out value, defaultValue); }
        /// <summary>
        /// A missing key gives null here.
        /// </summary>
        public bool LoadItem(string key, out JObject value) { return TryLoad(key, out value, null); }

        public bool LoadItem(string key, out DateTime value, DateTime defaultValue)
        {
            long ticks;
            bool found = TryLoad(key, out ticks, defaultValue.Ticks);
            // On a missing key the default's ticks are used, so the default comes back unchanged.
            value = new DateTime(ticks);
            return found;
        }

        private T Load<T>(string key, T defaultValue)
        {
            T value;
            TryLoad(key, out value, defaultValue);
            return value;
        }

        /// <summary>
        /// A key counts as present even when its value does not convert. ToObject then throws
        /// instead of falling back to the default, for example when "abc" is stored where an int is
        /// read.
        /// </summary>
        private bool TryLoad<T>(string key, out T value, T defaultValue)
        {
            JToken token;
            if (data.TryGetValue(key, out token))
            {
                value = token.ToObject<T>();
                return true;
            }
            value = defaultValue;
            return false;
        }
    }

    /// <summary>
    /// Loads the save into every registered ISaveable and writes it back. The local and the server
    /// stores are two files under Application.persistentDataPath.
    /// </summary>
    public class SaveGameService
    {
        private static SaveGameService instance = new SaveGameService();
        private readonly List<ISaveable> saveables = new List<ISaveable>();

        public static SaveGameService Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// It starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action Loaded = () => { };

        public bool IsLoaded { get; private set; }

        public void Register(ISaveable saveable)
        {
            saveables.Add(saveable);
        }

        public void Load()
        {
            var local = new SaveFile(Read("save_local.json"));
            var server = new SaveFile(Read("save_server.json"));
            // This flag is only used in the log line. It is true when both files were absent or
            // empty.
            bool fresh = local.Data.Count == 0 && server.Data.Count == 0;

            // Every cleanup finishes before the first OnLoad runs.
            foreach (var saveable in saveables)
                saveable.CleanupBeforeOnLoad();
            foreach (var saveable in saveables)
                saveable.OnLoad(local, server);

            Debug.Log(string.Format("SaveGameService: {0} loaded into {1} saveables", fresh ? "fresh save" : "saved files", saveables.Count));
            // If any OnLoad throws, IsLoaded is not set and Loaded is not raised.
            IsLoaded = true;
            Loaded();
        }

        public void Save()
        {
            // Both stores start as fresh objects, so a key that no saveable writes in this pass
            // disappears from the files.
            var local = new SaveFile(new JObject());
            var server = new SaveFile(new JObject());
            foreach (var saveable in saveables)
                saveable.OnSave(local, server);

            // If writing the local file throws, the server file is not written.
            Write("save_local.json", local.Data);
            Write("save_server.json", server.Data);
            Debug.Log("SaveGameService: saved to " + Application.persistentDataPath);
        }

        private static JObject Read(string fileName)
        {
            var path = Path.Combine(Application.persistentDataPath, fileName);
            // A missing file loads as an empty object, while malformed JSON makes JObject.Parse
            // throw.
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        private static void Write(string fileName, JObject data)
        {
            // This does nothing when the folder already exists.
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), data.ToString());
        }
    }
}
