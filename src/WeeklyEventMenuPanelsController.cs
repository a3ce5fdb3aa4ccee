/*
 * Builds the leaderboard list for the weekly event. Awake creates 201 hidden rows, plus a hidden
 * reward header before each slot where a reward band starts. Init then activates and fills as many
 * rows as the manager's Top holds. The player's row also appears in a separate pinned panel,
 * panelMe, and Update shows or hides it depending on where the player's in-list row sits relative
 * to it. Reset hides everything and runs on every Init and on disable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Leaderboards;

internal class WeeklyEventMenuPanelsController : MonoBehaviour
{
    [SerializeField] private WeeklyEventPanel prefabPanel;
    [SerializeField] private WeeklyEventRewardPanel prefabRewardPanel;
    [SerializeField] private VerticalLayoutGroup panelsGroup;
    [SerializeField] private ScrollRectWatchDog scrollRectWD;
    [SerializeField] private WeeklyEventPanel panelMe;

    private readonly List<WeeklyEventPanel> panels = new List<WeeklyEventPanel>();
    private readonly List<WeeklyEventRewardPanel> rewardPanels = new List<WeeklyEventRewardPanel>();
    private WeeklyEventPanel panelMeInTop;
    private Vector3[] panelMeCorners = new Vector3[4];
    private Vector3[] panelMeInTopCorners = new Vector3[4];
    /// <summary>
    /// Rows are pooled up front. The last row also serves as the player's own row when the player
    /// is outside the top.
    /// </summary>
    private const int TopSize = 201;

    private void Awake()
    {
        for (var i = 0; i < TopSize; i++)
        {
            // A reward header goes before index i when some reward's MinValue minus one equals i.
            if (CanShowRewardPanelAtPosition(i))
            {
                var rewardPanel = Instantiate(prefabRewardPanel, panelsGroup.transform);
                rewardPanel.gameObject.SetActive(false);
                rewardPanels.Add(rewardPanel);
            }

            var panel = Instantiate(prefabPanel, panelsGroup.transform);
            panel.gameObject.SetActive(false);
            panels.Add(panel);
        }
    }

    public void Init()
    {
        Reset();

        // Each entry uses panels[i], so Top must hold at most TopSize entries.
        var resultsCount = WeeklyEventManager.Instance.Top == null ? 0 : WeeklyEventManager.Instance.Top.Length;
        var rewardPanelPrefabIndex = 0;

        for (var i = 0; i < resultsCount; i++)
        {
            if (CanShowRewardPanelAtPosition(i))
            {
                rewardPanels[rewardPanelPrefabIndex].gameObject.SetActive(true);
                // Headers are paired with Rewards in the order they appear, so the k-th header
                // shown gets Rewards[k].
                rewardPanels[rewardPanelPrefabIndex].Init(WeeklyEventManager.EventRewards.Rewards[rewardPanelPrefabIndex]);
                rewardPanelPrefabIndex++;
            }

            var panel = panels[i];
            var player = WeeklyEventManager.Instance.Top[i];
            // CurrentPlayerTopPosition is 1-based, and 0 means the player is not in Top.
            var isCurrentPlayer = i + 1 == WeeklyEventManager.Instance.CurrentPlayerTopPosition;
            // An empty deck shows "???" in place of the first deck id.
            var deckId = player.Deck.Length < 1 ? "???" : player.Deck[0].ToString();
            var nickname = player.Nick;
            var bestScore = player.Best.ToString();
            var totalScore = player.Score.ToString();

            if (isCurrentPlayer)
            {
                panelMe.Init(true, i, deckId, nickname, bestScore, totalScore);
                panelMeInTop = panel;
            }

            panel.gameObject.SetActive(true);
            panel.Init(isCurrentPlayer, i, deckId, nickname, bestScore, totalScore);
        }

        // A player outside the top who has attempted the event gets the last pooled row, with
        // index -1 and their level in the deck-id slot.
        if (WeeklyEventManager.Instance.CurrentPlayerTopPosition == 0 && WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0)
        {
            var level = RankStorage.Instance.PlayerLevel.ToString();
            var nickname = LeaderboardService.Instance.GameCenterPlayerAlias;
            var bestScore = WeeklyEventManager.Instance.Me.Best.ToString();
            var totalScore = WeeklyEventManager.Instance.Me.Total.ToString();

            panelMeInTop = panels[TopSize - 1];
            panels[TopSize - 1].gameObject.SetActive(true);
            panels[TopSize - 1].Init(true, -1, level, nickname, bestScore, totalScore);

            panelMe.Init(true, -1, level, nickname, bestScore, totalScore);
        }

        ((RectTransform)panelMe.transform).GetWorldCorners(panelMeCorners);
    }

    private void Update()
    {
        if (panelMeInTop == null)
        {
            return;
        }

        ((RectTransform)panelMeInTop.transform).GetWorldCorners(panelMeInTopCorners);

        // Corner 3 is bottom-right and corner 1 is top-left. shouldHide is true while the pinned
        // panel's bottom, captured once in Init, lies above the list row's top, and in that case
        // the pinned panel is made active.
        var shouldHide = panelMeCorners[3].y > panelMeInTopCorners[1].y;
        //if the current position not same the current state, so set it to opposite
        if (panelMe.gameObject.activeInHierarchy ^ shouldHide)
        {
            panelMe.gameObject.SetActive(shouldHide);
        }
    }

    private void OnDisable()
    {
        Reset();
    }

    private void Reset()
    {
        panelMe.gameObject.SetActive(false);
        panelMeInTop = null;

        foreach (var rewardPanel in rewardPanels)
        {
            rewardPanel.gameObject.SetActive(false);
        }

        foreach (var panel in panels)
        {
            panel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Compares against MinValue minus one, so a band starting at position 1 matches index 0.
    /// </summary>
    private bool CanShowRewardPanelAtPosition(int position)
    {
        return WeeklyEventManager.EventRewards.Rewards.Any(x => x.PositionsForReward.MinValue - 1 == position);
    }
}
