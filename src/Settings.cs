/*
 * Keeps one lazily built settings object whose LocalSave is read from the JSON file on first
 * access and written back, indented, only when Save is called.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The player's local settings, kept in settings.json under Application.persistentDataPath.
/// </summary>
public class Settings
{
    private static Settings instance;

    public class LocalSaveData
    {
        public bool IsDebugDiscounts { get; set; }
        public DateTime DebugDiscountsTime { get; set; }
        public bool IsTipsEnabled { get; set; } = true;
        public string FailedIAPID { get; set; }
        public string RateGameAnswer { get; set; }
    }

    public static Settings Instance
    {
        // The first read of Instance builds the object and so reads the file; later reads reuse
        // that same object.
        get { return instance ?? (instance = new Settings()); }
    }

    public LocalSaveData LocalSave { get; private set; }

    private static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "settings.json"); }
    }

    private Settings()
    {
        // Properties absent from the file keep their initializer values, so IsTipsEnabled stays
        // true unless the file sets it.
        LocalSave = File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<LocalSaveData>(File.ReadAllText(FilePath))
            : new LocalSaveData();
    }

    public void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(LocalSave, Formatting.Indented));
    }
}
