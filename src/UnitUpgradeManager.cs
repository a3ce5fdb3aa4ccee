using System.Collections.Generic;
using Newtonsoft.Json.Linq;

// Named by a using in WeeklyEventManager; the upgrade types below are global.
namespace Storage
{
}

/// <summary>
/// Upgrade ranks of the player's units, kept in the save; a unit never upgraded has no record.
/// </summary>
public class UnitUpgradeManager : SaveGame.ISaveable
{
    public class UnitUpgradeRecord
    {
        public int CurrentRank { get; set; }
    }

    private static UnitUpgradeManager instance = new UnitUpgradeManager();
    private Dictionary<CreatureTemplate.CreatureType, UnitUpgradeRecord> records = new Dictionary<CreatureTemplate.CreatureType, UnitUpgradeRecord>();

    public static UnitUpgradeManager Instance
    {
        get { return instance; }
    }

    public UnitUpgradeRecord GetRecord(CreatureTemplate.CreatureType unitId)
    {
        return records.GetValueOrDefault(unitId);
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("UnitUpgradeManager.records", JObject.FromObject(records));
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        records = loaderServer.LoadItem("UnitUpgradeManager.records", new JObject()).ToObject<Dictionary<CreatureTemplate.CreatureType, UnitUpgradeRecord>>();
    }
}
