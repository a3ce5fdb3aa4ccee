/*
 * Tracks which reward tiles were collected as a list of coordinates. The list is saved to the
 * server saver as a JSON array and restored by appending into a fresh collection.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SaveGame;

/// <summary>
/// The coordinates of the map tiles whose reward was collected.
/// </summary>
public class CellCollection
{
    private readonly List<CellCoord> collectedRewardTileCoords = new List<CellCoord>();

    public IList<CellCoord> CollectedRewardTileCoords
    {
        // Returns the live list, so callers see later additions, and duplicate coordinates are
        // kept.
        get { return collectedRewardTileCoords; }
    }

    public void AddCollectedRewardTileCoord(CellCoord coord)
    {
        collectedRewardTileCoords.Add(coord);
    }
}

/// <summary>
/// The map tiles' state kept in the save.
/// </summary>
public class TilesStorage : ISaveable
{
    private const string CollectedKey = "TilesStorage.CollectedRewardTileCoords";

    private static TilesStorage instance = new TilesStorage();

    public static TilesStorage Instance
    {
        get { return instance; }
    }

    public CellCollection CellCollection { get; private set; } = new CellCollection();

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem(CollectedKey, JArray.FromObject(CellCollection.CollectedRewardTileCoords));
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        // Without the new collection, OnLoad would append onto the coordinates left from a
        // previous load.
        CellCollection = new CellCollection();
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // A missing key loads as an empty array, leaving the collection empty.
        foreach (var coord in loaderServer.LoadItem(CollectedKey, new JArray()).ToObject<List<CellCoord>>())
        {
            CellCollection.AddCollectedRewardTileCoord(coord);
        }
    }
}
