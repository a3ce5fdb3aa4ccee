using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a reward's entries, offers an info toggle for its items and animates the reward flying
/// out of the panel.
/// </summary>
public class RewardPanel : MonoBehaviour
{
    private const float FlyTime = 0.5f;
    private const float FlyHeight = 200f;

    [SerializeField] private TextV2 text;
    [SerializeField] private Toggle toggleInfo;
    [SerializeField] private Button toggleInfoButton;

    public event Action<Toggle> ToggleInfoClicked = delegate { };

    public Toggle ToggleInfo
    {
        get { return toggleInfo; }
    }

    private void Awake()
    {
        toggleInfoButton.onClick.AddListener(() => ToggleInfoClicked(toggleInfo));
    }

    /// <summary>
    /// The info toggle is offered only when asked for and the reward holds items.
    /// </summary>
    public void Set(QuestReward reward, bool showInfo, bool inOneLine = false)
    {
        text.text = GetRewardText(reward, inOneLine ? ", " : "\n");
        toggleInfo.gameObject.SetActive(showInfo && reward.Items.Count > 0);
    }

    /// <summary>
    /// A copy of the reward's text flies up out of the panel, then onComplete runs; the panel
    /// itself is emptied unless told to keep showing the reward.
    /// </summary>
    public void AnimateFlyingReward(QuestReward reward, Action onComplete = null, bool clearPanel = true)
    {
        var flying = Instantiate(text, transform);
        flying.text = GetRewardText(reward, "\n");
        if (clearPanel)
        {
            text.text = string.Empty;
        }

        flying.transform.DOLocalMove(flying.transform.localPosition + new Vector3(0, FlyHeight, 0), FlyTime, false).OnComplete(() =>
        {
            Destroy(flying.gameObject);
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    private static string GetRewardText(QuestReward reward, string separator)
    {
        var entries = new List<string>();
        foreach (var currency in reward.Currencies)
        {
            if (currency.Value != 0)
            {
                entries.Add(string.Format("{0}: {1}", currency.Key, currency.Value));
            }
        }
        foreach (var item in reward.Items)
        {
            entries.Add(string.Format("{0}: {1}", item.Key, item.Value));
        }
        return string.Join(separator, entries.ToArray());
    }
}
