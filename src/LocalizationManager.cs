using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The localized strings shipped in Resources/strings.json; a missing key is returned as it is.
/// </summary>
public class LocalizationManager
{
    private static LocalizationManager instance;
    private readonly Dictionary<string, string> strings;

    public static LocalizationManager Instance
    {
        get { return instance ?? (instance = new LocalizationManager()); }
    }

    private LocalizationManager()
    {
        strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("strings").text);
    }

    public string Get(string key)
    {
        string value;
        return strings.TryGetValue(key, out value) ? value : key;
    }
}
