using UnityEngine;

/// <summary>
/// Leaderboard header before the first position of a reward bracket, showing that reward.
/// </summary>
public class WeeklyEventRewardPanel : MonoBehaviour
{
    [SerializeField] private TextV2 positionText;
    [SerializeField] private RewardPanel rewardPanel;

    public void Init(WeeklyEventRewardsStorage.EventReward reward)
    {
        positionText.text = string.Format("#{0}", reward.PositionsForReward.MinValue);
        rewardPanel.Set(reward.Reward, false);
    }
}
