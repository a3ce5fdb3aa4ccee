/*
 * Reads typed settings out of a string-keyed config dictionary for subclasses, which override
 * LoadItems, PostLoadItems and ClearLoadedItems. Every lookup goes through TryGetDictionaryValue,
 * which lets an environment-specific key override the plain one. GetPrefixedValue prepends the
 * ItemPrefix given to the constructor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class CommonReader
{
    private const string KeySuffixDev = "@dev";
    private const string KeySuffixProdTest = "@prodtest";

    public virtual bool LoadItems(Dictionary<string, object> dict)
    {
        return false;
    }

    public virtual void PostLoadItems()
    {
    }

    [Obsolete("Use LoadItems instead")]
    public virtual bool LoadItem(string unparsedKey, object value)
    {
        return true;
    }

    /// <summary>
    /// Example: with ItemPrefix "unit_" and keyToPrefix "speed", the key looked up is "unit_speed".
    /// </summary>
    protected object GetPrefixedValue(Dictionary<string, object> dict, string keyToPrefix, object defaultValue, bool warn = true)
    {
        return GetValue(dict, ItemPrefix + keyToPrefix, defaultValue, warn);
    }

    public object GetValue(Dictionary<string, object> dict, string key, object defaultValue, bool warn = true)
    {
        object value;
        if (TryGetDictionaryValue(dict, key, out value))
            return value;
        if (warn)
            Debug.LogWarning(String.Format("key {0} not found", key));
        return defaultValue;
    }

    protected Dictionary<string, object> GetValues(Dictionary<string, object> dict, string key, bool warn = true)
    {
        object value;
        if (TryGetDictionaryValue(dict, key, out value))
        {
            // Throws InvalidCastException if the found value is not a Dictionary<string, object>.
            // A missing key gives null instead.
            return (Dictionary<string, object>)value;
        }

        if (warn)
            Debug.LogWarning(String.Format("key {0} not found", key));
        return null;
    }

    private bool TryGetDictionaryValue(Dictionary<string, object> dict, string keyWithoutSuffix, out object value)
    {
        if (Game.IsProductionTesting)
        {
            if (dict.TryGetValue(keyWithoutSuffix + KeySuffixProdTest, out value))
                return true;
        }
        else if (Game.IsDevelopment)
        {
            if (dict.TryGetValue(keyWithoutSuffix + KeySuffixDev, out value))
                return true;
        }

        return dict.TryGetValue(keyWithoutSuffix, out value);
    }

    public CommonReader(string itemPrefix)
    {
        ItemPrefix = itemPrefix;
    }

    public string ItemPrefix { get; private set; }

    public abstract void ClearLoadedItems();
}
