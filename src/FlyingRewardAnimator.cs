using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Flies a given reward's parts to their counters, one flight per reward type. The flying art is
/// not on the stand-in host, so each flight is logged.
/// </summary>
public class FlyingRewardAnimator
{
    public class Positions
    {
        public FlyingMoney.AnimPosition StartPosition { get; set; }
    }

    /// <summary>
    /// setupPositions is called once for each reward type the reward has, to set where it flies from.
    /// </summary>
    public void AnimateReward(QuestReward reward, Action<RewardType, Positions> setupPositions)
    {
        foreach (RewardType rewardType in Enum.GetValues(typeof(RewardType)))
        {
            int amount = rewardType == RewardType.Items
                ? reward.Items.Values.Sum()
                : reward.Currencies[(InGameCurrencies)Enum.Parse(typeof(InGameCurrencies), rewardType.ToString())];
            if (amount == 0)
            {
                continue;
            }

            var positions = new Positions();
            setupPositions(rewardType, positions);
            Debug.Log("FlyingRewardAnimator: " + amount + " " + rewardType
                + (positions.StartPosition != null ? " from " + positions.StartPosition.ScreenPoint : string.Empty));
        }
    }
}

public class FlyingMoney
{
    /// <summary>
    /// Where a flight starts: a screen point, seen through a camera (null for the UI's); only the point is logged.
    /// </summary>
    public class AnimPosition
    {
        public AnimPosition(Vector3 screenPoint, Camera camera)
        {
            this.ScreenPoint = screenPoint;
        }

        public Vector3 ScreenPoint { get; private set; }
    }
}
