using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Weekly event rewards by leaderboard position, from the config's weeklyEventRewards_positions:
/// each key is the first (1-based) position of a bracket, which runs up to the next bracket; the
/// last bracket takes every position after it.
/// </summary>
public class WeeklyEventRewardsStorage : CommonReader
{
    public WeeklyEventRewardsStorage()
        : base("weeklyEventRewards_")
    {
        Rewards = new List<EventReward>();
    }

    /// <summary>
    /// Sorted by PositionsForReward.MinValue.
    /// </summary>
    public List<EventReward> Rewards { get; private set; }

    public QuestReward GetReward(int position)
    {
        return Rewards.Last(r => r.PositionsForReward.MinValue <= position).Reward;
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        var positions = (Dictionary<string, object>)GetPrefixedValue(dict, "positions", null);
        Rewards = positions
            .Select(p => new EventReward(int.Parse(p.Key, CultureInfo.InvariantCulture), QuestReward.Parse((string)p.Value)))
            .OrderBy(r => r.PositionsForReward.MinValue)
            .ToList();
        return true;
    }

    public override void ClearLoadedItems()
    {
        Rewards = new List<EventReward>();
    }

    public class EventReward
    {
        public EventReward(int minPosition, QuestReward reward)
        {
            PositionsForReward = new Positions { MinValue = minPosition };
            Reward = reward;
        }

        public Positions PositionsForReward { get; private set; }
        public QuestReward Reward { get; private set; }
    }

    public class Positions
    {
        public int MinValue { get; set; }
    }
}
