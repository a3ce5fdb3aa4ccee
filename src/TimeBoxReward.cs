using System.Collections.Generic;

/// <summary>
/// One day's time box rewards by rank, each in the QuestReward text form.
/// </summary>
public class TimeBoxReward
{
    private readonly SortedList<int, string> rewardsByRank;

    public TimeBoxReward(int dayId, SortedList<int, string> rewardsByRank)
    {
        this.rewardsByRank = rewardsByRank;
    }

    /// <summary>
    /// The ranks this day has a reward for, in ascending order.
    /// </summary>
    public IList<int> Ranks
    {
        get { return this.rewardsByRank.Keys; }
    }

    public QuestReward ParseReward(int rank)
    {
        return QuestReward.Parse(this.rewardsByRank[rank]);
    }

    /// <summary>
    /// Parses every rank's reward, so a bad one throws.
    /// </summary>
    public void ValidateRewards()
    {
        foreach (int rank in this.rewardsByRank.Keys)
        {
            this.ParseReward(rank);
        }
    }
}
