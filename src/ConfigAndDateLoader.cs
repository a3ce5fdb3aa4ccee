using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Hands the config to every reader and keeps the NTP-based date, which the NTP time source gives.
/// </summary>
public class ConfigAndDateLoader
{
    private static ConfigAndDateLoader instance = new ConfigAndDateLoader();
    private DateTime lastNotifiedDate;

    public static ConfigAndDateLoader Instance
    {
        get { return instance; }
    }

    public event Action Loaded = () => { };
    public event Action<DateTime> NTPDateChanged = (d) => { };

    public bool IsLoaded { get; private set; }

    public DateTime NTPBasedDate
    {
        get { return Ntp.NtpClock.UtcNow; }
    }

    /// <summary>
    /// Each reader gets LoadItems; one that returns false gets the legacy LoadItem for every key
    /// under its prefix. PostLoadItems runs once all have read, then Loaded fires.
    /// </summary>
    public void Load(string configJson, IList<CommonReader> readers)
    {
        var config = (Dictionary<string, object>)ToObject(JObject.Parse(configJson));
        foreach (var reader in readers)
        {
            reader.ClearLoadedItems();
            if (reader.LoadItems(config))
                continue;
            foreach (var pair in config.Where(p => p.Key.StartsWith(reader.ItemPrefix, StringComparison.Ordinal)))
                reader.LoadItem(pair.Key, pair.Value);
        }
        foreach (var reader in readers)
            reader.PostLoadItems();

        Debug.Log(string.Format("ConfigAndDateLoader: {0} keys read by {1} readers", config.Count, readers.Count));
        IsLoaded = true;
        lastNotifiedDate = NTPBasedDate;
        Loaded();
    }

    /// <summary>
    /// Called every frame; raises NTPDateChanged once the date has moved by a second or more, either
    /// way.
    /// </summary>
    public void UpdateDate()
    {
        var date = NTPBasedDate;
        if ((date - lastNotifiedDate).Duration() < TimeSpan.FromSeconds(1))
            return;
        lastNotifiedDate = date;
        NTPDateChanged(date);
    }

    private static object ToObject(JToken token)
    {
        var obj = token as JObject;
        if (obj != null)
            return obj.Properties().ToDictionary(p => p.Name, p => ToObject(p.Value));
        return ((JValue)token).Value;
    }
}
