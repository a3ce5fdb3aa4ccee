using System.Collections.Generic;

/// <summary>
/// The player's bus: its level (1 on a new game, kept in the save) caps battle item upgrades; the
/// max level comes from config.
/// </summary>
public class BusManager : CommonReader, SaveGame.ISaveable
{
    private static BusManager instance = new BusManager();

    private BusManager()
        : base("bus_")
    {
    }

    public static BusManager Instance
    {
        get { return instance; }
    }

    public int MaxLevel { get; private set; }
    public int Level { get; set; }

    public override void ClearLoadedItems()
    {
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        MaxLevel = int.Parse((string)dict[ItemPrefix + "maxLevel"]);
        return true;
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("BusManager.level", Level);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        Level = loaderServer.LoadItem("BusManager.level", 1);
    }
}
