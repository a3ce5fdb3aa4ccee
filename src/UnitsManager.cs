/*
 * Holds the unit templates read from config, keyed by creature type, together with the player's
 * owned counts and battle deck, which go to the server save. Queries filter the templates against
 * the player's rank from RankStorage and against the owned counts. The config must be loaded
 * before OnLoad runs, since a save without a deck builds the default deck from the templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// The units of the shipped config, how many of each the player owns and the deck selected for
/// battle (a new game starts with the free rank 1 units).
/// </summary>
public class UnitsManager : CommonReader, SaveGame.ISaveable
{
    private static UnitsManager instance = new UnitsManager();
    private readonly Dictionary<CreatureTemplate.CreatureType, CreatureTemplate> units = new Dictionary<CreatureTemplate.CreatureType, CreatureTemplate>();
    /// <summary>
    /// Unit type to owned count; a type with no entry counts as zero.
    /// </summary>
    private Dictionary<CreatureTemplate.CreatureType, int> owned = new Dictionary<CreatureTemplate.CreatureType, int>();

    private UnitsManager()
        : base("unit_")
    {
        // A no-op handler per currency, as MoneyManager.CurrencyChanged has.
        NewUnitCanBeBoughtForCurrency = new SortedList<InGameCurrencies, Action>();
        foreach (var currency in MoneyManager.AllCurrencies)
            NewUnitCanBeBoughtForCurrency.Add(currency, () => { });
        UnitsSelectedForBattle = new List<CreatureTemplate.CreatureType>();
    }

    public static UnitsManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Raised per currency when a unit becomes buyable for it (RankStorage.AddLevel).
    /// </summary>
    public SortedList<InGameCurrencies, Action> NewUnitCanBeBoughtForCurrency { get; private set; }

    public List<CreatureTemplate.CreatureType> UnitsSelectedForBattle { get; private set; }

    public IEnumerable<CreatureTemplate> HumanItems
    {
        get { return units.Values.Where(u => IsHumanItem(u.UnitId)); }
    }

    /// <summary>
    /// Unlocked by the player's rank, not owned yet and priced in an in-game currency.
    /// </summary>
    public IEnumerable<CreatureTemplate> UnitsCanBeBoughtForInGameCurrency
    {
        get
        {
            // A unit with RequiredRank 3 and a positive price shows here at player level 3 or
            // above, until one is owned.
            return units.Values.Where(u => u.RequiredRank <= RankStorage.Instance.PlayerLevel
                && u.BuyCondition.Price > 0 && GetUnitCount(u.UnitId) == 0);
        }
    }

    public static bool IsHumanPerson(CreatureTemplate.CreatureType unitId)
    {
        // Persons take ids above None and below 100, and items take 100 to 199; a type in neither
        // range gets false from both checks.
        return unitId > CreatureTemplate.CreatureType.None && (int)unitId < 100;
    }

    public static bool IsHumanItem(CreatureTemplate.CreatureType unitId)
    {
        return (int)unitId >= 100 && (int)unitId < 200;
    }

    public CreatureTemplate GetCreature(CreatureTemplate.CreatureType unitId)
    {
        // Throws KeyNotFoundException for a type that had no config entry.
        return units[unitId];
    }

    public CreatureTemplate.CostInfo GetUnitCost(CreatureTemplate.CreatureType unitId)
    {
        return units[unitId].Cost;
    }

    public int GetUnitCount(CreatureTemplate.CreatureType unitId)
    {
        return owned.GetValueOrDefault(unitId);
    }

    public void AddUnit(CreatureTemplate.CreatureType unitId, int count)
    {
        // Adds to the current count, so owning 2 and adding 3 leaves 5.
        owned[unitId] = GetUnitCount(unitId) + count;
    }

    public IEnumerable<CreatureTemplate.CreatureType> GetUnitsUnlockedAtPlayerRank(int rank)
    {
        return units.Values.Where(u => u.RequiredRank == rank).Select(u => u.UnitId);
    }

    /// <summary>
    /// Refills result: required rank -> the units that rank unlocks, for ranks above the player's.
    /// </summary>
    public void GetUnavailableUnits_NeedPlayerRank(SortedList<int, List<CreatureTemplate.CreatureType>> result)
    {
        // Cleared first, so entries from a previous call never remain.
        result.Clear();
        // With player level 2 and units needing ranks 3, 3 and 5, result becomes {3: [first,
        // second], 5: [third]}, with the SortedList keeping the ranks ascending.
        foreach (var unit in units.Values.Where(u => u.RequiredRank > RankStorage.Instance.PlayerLevel))
        {
            if (!result.ContainsKey(unit.RequiredRank))
                result.Add(unit.RequiredRank, new List<CreatureTemplate.CreatureType>());
            result[unit.RequiredRank].Add(unit.UnitId);
        }
    }

    public override void ClearLoadedItems()
    {
        units.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        foreach (CreatureTemplate.CreatureType unitId in Enum.GetValues(typeof(CreatureTemplate.CreatureType)))
        {
            // A type whose values come back null has no config entry and is left out of units.
            var values = GetValues(dict, ItemPrefix + unitId, false);
            if (values != null)
                units.Add(unitId, new CreatureTemplate(unitId, values));
        }
        return true;
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("UnitsManager.owned", JObject.FromObject(owned));
        saverServer.SaveItem("UnitsManager.deck", JArray.FromObject(UnitsSelectedForBattle));
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // A missing key gives an empty set of owned counts.
        owned = loaderServer.LoadItem("UnitsManager.owned", new JObject()).ToObject<Dictionary<CreatureTemplate.CreatureType, int>>();
        var deck = loaderServer.LoadItem("UnitsManager.deck", (JArray)null);
        // With no saved deck, as on a new game, the deck is every loaded rank 1 unit whose price
        // is zero.
        UnitsSelectedForBattle = deck != null
            ? deck.ToObject<List<CreatureTemplate.CreatureType>>()
            : units.Values.Where(u => u.RequiredRank == 1 && u.BuyCondition.Price == 0).Select(u => u.UnitId).ToList();
    }
}
