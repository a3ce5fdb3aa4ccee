/*
 * Holds per-unit upgrade levels for battle items, along with the server-configured costs and stat
 * tables that those levels index into. ClearLoadedItems, LoadItems and PostLoadItems run in that
 * order: reset the table, parse each human item's cost and parameter lists, then check their
 * lengths against the bus's max level. Save and load keep only the level dictionary and fill
 * absent items with level 0. Queries read the current level, gate upgrades on max level, bus level
 * and coins, and look up stat values by level.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class BattleItemUpgradeManager : CommonReader, SaveGame.ISaveable
{
    private BattleItemUpgradeManager()
        : base(string.Empty)
    {
    }

    public static BattleItemUpgradeManager Instance { get { return instance; } }

    #region Web config

    /// <summary>
    /// Only SpawnSpeed returns false; every other UpgradeType treats a larger value as an
    /// improvement.
    /// </summary>
    public static bool UpgradeTypeBiggerIsBetter(UpgradeType upgradeType)
    {
        return upgradeType != UpgradeType.SpawnSpeed;
    }

    public enum UpgradeType : byte
    {
        HitPoints,
        Healing,
        SpawnSpeed,
        Damage,
        Explosive,
        FireDamage,
        Duration
    }

    private class WebConfigEntry
    {
        public WebConfigEntry(List<int> costs, Dictionary<UpgradeType, List<float>> parameters)
        {
            Costs = costs;
            Parameters = parameters;
        }

        public List<int> Costs { get; private set; }
        public Dictionary<UpgradeType, List<float>> Parameters { get; private set; }
    }

    /// <summary>
    /// Null until ClearLoadedItems runs, so that call must come before LoadItems adds to it.
    /// </summary>
    private Dictionary<CreatureTemplate.CreatureType, WebConfigEntry> webconfig;

    public override void ClearLoadedItems()
    {
        webconfig = new Dictionary<CreatureTemplate.CreatureType, WebConfigEntry>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        foreach (var type in UnitsManager.Instance.HumanItems.Select(t => t.UnitId))
        {
            // There is one cost key per unit id; for example a value of "100,250,600" parses to
            // [100, 250, 600]. A missing key aborts the whole load.
            var upgCostStr = (string)GetValue(dict, "upgCost_" + type, null, true);
            if (upgCostStr == null)
                throw new InvalidOperationException("Missing webconfig key upgCost_" + type);
            List<int> costs = upgCostStr.Split(',').Select(int.Parse).ToList();

            var parameters = new Dictionary<UpgradeType, List<float>>();

            var itemUpgradeDict = GetValues(dict, "itemUpg_" + type, true);
            if (itemUpgradeDict == null)
                throw new InvalidOperationException("Missing webconfig key itemUpg_" + type);
            foreach (var item in itemUpgradeDict)
            {
                UpgradeType upgradeType;
                try
                {
                    // Keys that are not UpgradeType names are logged and skipped rather than
                    // failing the load.
                    upgradeType = (UpgradeType)Enum.Parse(typeof(UpgradeType), item.Key);
                }
                catch (Exception)
                {
                    Debug.LogWarning("Failed to parse BattleItemUpgradeManager.UpgradeType: " + item.Key);
                    continue;
                }
                // Values are parsed with the invariant culture, so "1.5" reads the same whatever
                // the device locale is.
                parameters.Add(upgradeType,
                    ((string)item.Value).Split(',')
                        .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList());
            }

            // This is also reached when every key was unrecognized, because those keys were
            // skipped above.
            if (parameters.Count == 0)
                throw new InvalidOperationException("parameters.Count == 0");

            webconfig.Add(type, new WebConfigEntry(costs, parameters));
        }
        return true;
    }

    public override void PostLoadItems()
    {
        // There is one cost per level step and one value per level. With MaxLevel 3, Costs needs 3
        // entries (0→1, 1→2, 2→3) and each parameter list needs 4 (levels 0 to 3), matching how
        // GetUpgradeCost and GetParameterValue index them.
        int maxLevel = BusManager.Instance.MaxLevel;
        foreach (var item in webconfig)
        {
            WebConfigEntry entry = item.Value;
            if (entry.Costs.Count != maxLevel)
                throw new InvalidOperationException(string.Format("item upgrade costs length must be equal to {0}, unit {1}", maxLevel, item.Key));

            foreach (List<float> parameterValues in entry.Parameters.Values)
            {
                if (parameterValues.Count != maxLevel + 1)
                    throw new InvalidOperationException(string.Format("item upgrade parameters length must be equal {0}, unit {1}", maxLevel + 1, item.Key));
            }
        }
    }

    #endregion Web config

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Only the levels are persisted, as a JSON object keyed by unit id.
        saverServer.SaveItem("BattleItemUpgradeManager.levels", JObject.FromObject(levels));
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        levels = new Dictionary<CreatureTemplate.CreatureType, int>();
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // With no saved entry, the empty JObject yields an empty dictionary, and the loop below
        // then seeds every human item at level 0. Saved entries for ids outside HumanItems are
        // kept as loaded.
        var jsonLevels = loaderServer.LoadItem("BattleItemUpgradeManager.levels", new JObject());
        levels = jsonLevels.ToObject<Dictionary<CreatureTemplate.CreatureType, int>>();

        foreach (CreatureTemplate.CreatureType itemId in
            UnitsManager.Instance.HumanItems.Select(t => t.UnitId))
        {
            if (!levels.ContainsKey(itemId))
                levels.Add(itemId, 0);
        }
    }

    /// <summary>
    /// Current level per item, starting at 0. GetCurrentLevel throws KeyNotFoundException for any
    /// id that OnLoad did not seed.
    /// </summary>
    private Dictionary<CreatureTemplate.CreatureType, int> levels;

    public int GetCurrentLevel(CreatureTemplate.CreatureType itemId)
    {
        return levels[itemId];
    }

    public bool HasResourcesForBattleItemUpgrade(CreatureTemplate.CreatureType itemId)
    {
        // Max level is tested first because GetUpgradeCost throws once an item is at max.
        bool maxLevel = IsMaxLevelReached(itemId);
        if (maxLevel)
            return false;

        bool needNewBusLevel = NeedNewBusLevelToUpgrade(itemId);
        if (needNewBusLevel)
            return false;

        bool hasCoins = MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins) >= GetUpgradeCost(itemId);
        if (!hasCoins)
            return false;

        return true;
    }

    public bool IsMaxLevelReached(CreatureTemplate.CreatureType itemId)
    {
        return GetCurrentLevel(itemId) >= BusManager.Instance.MaxLevel;
    }

    public int GetUpgradeCost(CreatureTemplate.CreatureType itemId)
    {
        if (IsMaxLevelReached(itemId))
            throw new InvalidOperationException("max level reached");

        int currentLevel = GetCurrentLevel(itemId);
        int cost = webconfig[itemId].Costs[currentLevel];
        return cost;
    }

    public bool NeedNewBusLevelToUpgrade(CreatureTemplate.CreatureType itemId)
    {
        int curLevel = GetCurrentLevel(itemId);
        // An item may not outgrow the bus. With bus Level 2, MaxLevel 5 and the item at 2, this
        // returns true. At max level it returns false, so the max-level reason takes precedence.
        return curLevel < BusManager.Instance.MaxLevel
            && curLevel >= BusManager.Instance.Level;
    }

    public void Upgrade(CreatureTemplate.CreatureType itemId)
    {
        // GetUpgradeCost is the only guard here, and it throws at max level; the coin and bus
        // checks are the ones in HasResourcesForBattleItemUpgrade. Coins are removed before the
        // level rises, so the cost is indexed by the pre-upgrade level.
        int cost = GetUpgradeCost(itemId);
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, cost);
        ++levels[itemId];
    }

    public float GetParameterValue(CreatureTemplate.CreatureType itemId, UpgradeType type)
    {
        int itemLevel = GetCurrentLevel(itemId);
        return GetParameterValue(itemId, type, itemLevel);
    }

    public float GetNextParameterValue(CreatureTemplate.CreatureType itemId, UpgradeType type)
    {
        // At max level there is no next row, so the current value is returned instead of reading
        // index MaxLevel + 1.
        if (IsMaxLevelReached(itemId))
            return GetParameterValue(itemId, type);
        return GetParameterValue(itemId, type, GetCurrentLevel(itemId) + 1);
    }

    private float GetParameterValue(CreatureTemplate.CreatureType itemId, UpgradeType type, int itemLevel)
    {
        WebConfigEntry entry = webconfig[itemId];

        // A missing type is only logged here; the indexer below then throws KeyNotFoundException.
        if (!entry.Parameters.ContainsKey(type))
            Debug.LogWarning(itemId.ToString() + " " + type.ToString());

        return entry.Parameters[type][itemLevel];
    }

    /// <summary>
    /// The sole instance, created on first use of the type, since the constructor is private.
    /// </summary>
    private static BattleItemUpgradeManager instance = new BattleItemUpgradeManager();
}
