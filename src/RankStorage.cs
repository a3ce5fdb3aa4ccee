using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The player's rank (1 on a new game) and the rank rewards ("rankReward_&lt;rank&gt;" in config,
/// from rank 2 on), taken one rank at a time. Both levels are kept in the save.
/// </summary>
public class RankStorage : CommonReader, SaveGame.ISaveable
{
    private static RankStorage instance = new RankStorage();
    private readonly Dictionary<int, QuestReward> rewards = new Dictionary<int, QuestReward>();
    private int rewardTakenLevel;

    private RankStorage()
        : base("rankReward_")
    {
    }

    public static RankStorage Instance
    {
        get { return instance; }
    }

    public int PlayerLevel { get; private set; }

    public int LevelToTakeReward
    {
        get { return rewardTakenLevel + 1; }
    }

    public bool NeedTakeReward
    {
        get { return LevelToTakeReward <= PlayerLevel; }
    }

    public QuestReward Reward
    {
        get { return rewards[LevelToTakeReward]; }
    }

    /// <summary>
    /// Marks the pending rank reward taken; the caller gives it.
    /// </summary>
    public void TakeReward()
    {
        rewardTakenLevel++;
    }

    /// <summary>
    /// Raises the rank by one; each unit it makes buyable raises its currency's
    /// UnitsManager.NewUnitCanBeBoughtForCurrency.
    /// </summary>
    public void AddLevel()
    {
        PlayerLevel++;
        foreach (var unit in UnitsManager.Instance.UnitsCanBeBoughtForInGameCurrency.Where(u => u.RequiredRank == PlayerLevel).ToList())
            UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[unit.BuyCondition.Currency]();
    }

    public override void ClearLoadedItems()
    {
        rewards.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        for (int rank = 2; ; rank++)
        {
            var reward = (string)GetPrefixedValue(dict, rank.ToString(), null, false);
            if (reward == null)
                return true;
            rewards.Add(rank, QuestReward.Parse(reward));
        }
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("RankStorage.level", PlayerLevel);
        saverServer.SaveItem("RankStorage.rewardTakenLevel", rewardTakenLevel);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        PlayerLevel = loaderServer.LoadItem("RankStorage.level", 1);
        rewardTakenLevel = loaderServer.LoadItem("RankStorage.rewardTakenLevel", 1);
    }
}
