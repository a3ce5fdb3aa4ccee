/*
 * Holds the missions read from config and the player's results per mission. LoadItems fills
 * Missions, SetMissionStars updates the results, OnSave writes those results to the server store
 * only, and OnLoad replaces them wholesale. Listeners learn of star changes through
 * TotalEarnedStarsChanged, which fires only when the sum actually moves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The missions of the shipped config ("mission_1", "mission_2", … until one is missing) and what
/// the player earned in each (best stars, opened extra cars), kept in the save.
/// </summary>
public class MissionsStorage : CommonReader, SaveGame.ISaveable
{
    public class MissionData
    {
        public int Stars { get; set; }
        public List<string> OpenedCars { get; set; } = new List<string>();
    }

    private static MissionsStorage instance = new MissionsStorage();
    private Dictionary<int, MissionData> data = new Dictionary<int, MissionData>();

    private MissionsStorage()
        : base("mission_")
    {
        Missions = new Dictionary<int, MissionInfo>();
    }

    public static MissionsStorage Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// It starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event Action<int, int> TotalEarnedStarsChanged = (oldTotalStars, newTotalStars) => { };

    public Dictionary<int, MissionInfo> Missions { get; private set; }

    public int GetTotalEarnedStars()
    {
        return data.Values.Sum(d => d.Stars);
    }

    /// <param name="create">adds empty data for a mission not played yet; otherwise that gives null</param>
    public MissionData GetMissionData(int missionId, bool create)
    {
        MissionData missionData;
        // When the id is absent and create is false, TryGetValue leaves missionData null.
        if (!data.TryGetValue(missionId, out missionData) && create)
            data.Add(missionId, missionData = new MissionData());
        return missionData;
    }

    /// <summary>
    /// Records a finished mission's stars; the best result counts.
    /// </summary>
    public void SetMissionStars(int missionId, int stars)
    {
        int oldTotal = GetTotalEarnedStars();
        var missionData = GetMissionData(missionId, true);
        // The best result is kept. With 3 stored and 2 passed in, the value stays 3, the total is
        // unchanged and no event fires.
        missionData.Stars = Math.Max(missionData.Stars, stars);
        if (GetTotalEarnedStars() != oldTotal)
            TotalEarnedStarsChanged(oldTotal, GetTotalEarnedStars());
    }

    public override void ClearLoadedItems()
    {
        Missions.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // The loop has no upper bound, and the first missing id ends the load. With mission_1,
        // mission_2 and mission_4 in config, only the first two load.
        for (int id = 1; ; id++)
        {
            var values = GetValues(dict, ItemPrefix + id, false);
            if (values == null)
                return true;
            // "1.5,0,-2" gives (1.5, 0, -2). Fewer than three parts, or any part that is not a
            // number, throws.
            float[] position = ((string)values["carPosition"]).Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            var car = new MissionInfo.ExtraCar((string)values["car"], new Vector3(position[0], position[1], position[2]));
            // Add throws on an id that is already present, so ClearLoadedItems must run before
            // loading again.
            Missions.Add(id, new MissionInfo(id, car));
        }
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("MissionsStorage.missions", JObject.FromObject(data));
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // An absent key loads an empty object, which gives an empty dictionary. The JSON property
        // names turn back into int keys.
        data = loaderServer.LoadItem("MissionsStorage.missions", new JObject()).ToObject<Dictionary<int, MissionData>>();
    }
}
