using System;
using SaveGame;
using UnityEngine;

/// <summary>
/// One day's box of TimeBoxes: its state and the reward rank drawn for it. TimeBoxes saves and
/// loads it with its own state.
/// </summary>
public class TimeBoxInfo
{
    private readonly int dayId;

    public event Action<TimeBoxInfo> RewardClaimed = delegate { };

    public TimeBoxInfo(int dayId)
    {
        this.dayId = dayId;
    }

    public TimeBoxes.BoxState State { get; set; }

    public int? RewardRank { get; private set; }

    private string Key
    {
        get { return "TimeBoxInfo." + this.dayId + "."; }
    }

    /// <summary>
    /// Draws one of the ranks the day's reward has, each equally likely.
    /// </summary>
    public void AssignRewardRank()
    {
        var ranks = TimeBoxes.Instance.GetReward(this.dayId).Ranks;
        this.RewardRank = ranks[UnityEngine.Random.Range(0, ranks.Count)];
    }

    public void ClearRewardRank()
    {
        this.RewardRank = null;
    }

    public QuestReward ClaimRewardWithAnimating()
    {
        QuestReward reward = TimeBoxes.Instance.GetReward(this.dayId).ParseReward(this.RewardRank.Value);
        reward.Give(true);
        Game.Instance.FlyingRewardAnimator.AnimateReward(reward, (rewardType, positions) => { });
        this.RewardClaimed(this);
        return reward;
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem(this.Key + "State", this.State.ToString());
        if (this.RewardRank.HasValue)
        {
            saverServer.SaveItem(this.Key + "RewardRank", this.RewardRank.Value);
        }
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        string state;
        if (loaderServer.LoadItem(this.Key + "State", out state, null))
        {
            this.State = (TimeBoxes.BoxState)Enum.Parse(typeof(TimeBoxes.BoxState), state);
        }

        int rank;
        if (loaderServer.LoadItem(this.Key + "RewardRank", out rank, 0))
        {
            this.RewardRank = rank;
        }
    }
}
