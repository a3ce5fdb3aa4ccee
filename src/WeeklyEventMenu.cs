/*
 * Drives the weekly-event menu. It localizes its labels once in Awake, listens to
 * WeeklyEventManager, its EventData and LeaderboardService while enabled, and redraws whenever the
 * event state, the player's own record or the top list changes. The view is built in two layers:
 * UpdateMenuView picks which widgets are visible for the current event state, and
 * UpdateLeaderBoardCacheReferenses refreshes the leaderboard panels, start buttons, free-tries
 * count and global kill bar. Starting a battle is a request and response round trip: a click shows
 * the waiting indicator and asks the manager, and only the authorized callback takes coins and
 * fades into the mission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using EhQuests.Quests;
using EF;
using Leaderboards;

internal class WeeklyEventMenu : WindowMenu
{
    /// <summary>
    /// Full width in pixels of the global kill bar. The filler's width is this value times the kill
    /// progress, clamped to 0..320.
    /// </summary>
    private const int GlobalKillsCounterFillerWidth = 320;
    /// <summary>
    /// Zero. It serves as the scroll reset coordinate and also as the bar filler's height and lower
    /// width bound.
    /// </summary>
    private const int ScrollContentDefaultPosition = 0;
    
    [SerializeField] private TextV2 timerText;
    [SerializeField] private Image barFiller;
    [SerializeField] private TextV2 globalKillsCounter;
    [SerializeField] private WeeklyEventMenuPanelsController panels;
    [SerializeField] private GameObject infoPanel;
    [SerializeField] private TextV2 infoText;
    [SerializeField] private TextV2 freeTriesText;
    [SerializeField] private Button freeStartButton;
    [SerializeField] private TextV2 freeStartButtonText;
    [SerializeField] private Button coinsStartButton;
    [SerializeField] private CostNameplate startCost;
    [SerializeField] private TextV2 triesText;
    [SerializeField] private TextV2 nickText;
    [SerializeField] private TextV2 bestText;
    [SerializeField] private TextV2 totalText;
    [SerializeField] private TextV2 globalEventGoalText;
    [SerializeField] private TextV2 wallMart;
    [SerializeField] private RectTransform startButtonPlace;
    [SerializeField] private RectTransform scrollContent;
    [SerializeField] private TextV2 totalSurvivorsText;
    [SerializeField] private TextV2 totalSurvivorsNumbers;
    [SerializeField] private Animator animator;
    [SerializeField] private RawImage fadeFg;

    /// <summary>
    /// Animator state hashes for the waiting indicator, computed once in Awake so Play does not
    /// hash the names again.
    /// </summary>
    private int animGreen;
    private int animIdle;
    /// <summary>
    /// Localized strings cached in Awake. They are combined with live numbers each time the timer
    /// or the tries count is redrawn.
    /// </summary>
    private string freeTriesLocalText = string.Empty;
    private string timeLeftPrefix = string.Empty;
    private string timeToStartPrefix = string.Empty;
    private string timeToClaimReward = string.Empty;
    /// <summary>
    /// Leaderboard cast to IGameCenter in Awake. Its IsAuthenticated decides whether the start
    /// button shows and whether rewards are requested.
    /// </summary>
    private IGameCenter gameCenter;

    /// <summary>
    /// Label placed before the countdown for the current event state. Inactive gives an empty
    /// prefix, and any state outside the four handled ones throws.
    /// </summary>
    private string ActivePrefix
    {
        get
        {
            switch (WeeklyEventManager.Instance.EventData.EventState)
            {
                case WeeklyEventData.EventStates.Active:
                    return timeLeftPrefix;
                case WeeklyEventData.EventStates.RewardWaiting:
                    return timeToClaimReward;
                case WeeklyEventData.EventStates.Inactive:
                    return string.Empty;
                case WeeklyEventData.EventStates.Preparation:
                    return timeToStartPrefix;
                default:
                    throw new Exception();
            }
        }
    }

    /// <summary>
    /// Hands back no initializer and no post-present action, and leaves state saving running.
    /// </summary>
    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        initializer = null;
        actionAfterPresent = null;
        stopSavingState = false;
    }

    /// <summary>
    /// Texts here are set once. The global goal label reads KillsToComplete only at this point, so
    /// later changes to that value do not reach the label. The IGameCenter cast throws if the
    /// leaderboard does not implement that interface.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

        animGreen = Animator.StringToHash("Green");
        animIdle = Animator.StringToHash("Idle");
        totalSurvivorsText.text = LocalizationManager.Instance.Get("weeklyevent.menu.totalSurvivors");
        nickText.text = LocalizationManager.Instance.Get("weeklyevent.menu.nick");
        freeStartButtonText.text = LocalizationManager.Instance.Get("gui.btn.play");
        bestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        totalText.text = LocalizationManager.Instance.Get("weeklyevent.menu.total");
        triesText.text = LocalizationManager.Instance.Get("weeklyevent.menu.tries");
        freeTriesLocalText = LocalizationManager.Instance.Get("weeklyevent.menu.freeTries");
        infoText.text = LocalizationManager.Instance.Get("weeklyevent.menu.eventInfo");
        timeLeftPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeLeft");
        timeToStartPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeToStart");
        timeToClaimReward = LocalizationManager.Instance.Get("weeklyevent.menu.timeToClaimReward");
        wallMart.text = LocalizationManager.Instance.Get("weeklyevent.menu.wallMart");
        globalEventGoalText.text = string.Format("{0}: {1}", LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal"), NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Instance.EventData.KillsToComplete));

        coinsStartButton.onClick.AddListener(OnCoinsStartButtonClicked);
        freeStartButton.onClick.AddListener(OnFreeStartButtonClicked);
        gameCenter = (IGameCenter)LeaderboardService.Instance.Leaderboard;
    }

    /// <summary>
    /// Every subscription made here is removed in OnDisable, so these handlers run only while the
    /// menu is enabled. UpdateMenuView is called directly so the view matches the current state
    /// without waiting for EventStateChanged. The coroutine then fetches leaderboard data, signing
    /// in first if needed.
    /// </summary>
    private void OnEnable()
    {
        WeeklyEventManager.Instance.LeaderBoardMenuShown();
        startCost.SetCost(InGameCurrencies.Coins, WeeklyEventManager.Instance.EventData.StartCost);
        
        WeeklyEventManager.Instance.MeUpdated += WeeklyEventManager_MeUpdated;
        WeeklyEventManager.Instance.TopUpdated += WeeklyEventManager_TopUpdated;
        WeeklyEventManager.Instance.StartEventBattleAuthorized += WeeklyEventManager_StartEventBattleAuthorized;
        WeeklyEventManager.Instance.StartEventBattleAuthorizeFail += WeeklyEventManager_StartEventBattleFailed;
        WeeklyEventManager.Instance.EventData.TimerUpdated += EventData_TimerUpdated;
        WeeklyEventManager.Instance.EventData.EventStateChanged += UpdateMenuView;

        LeaderboardService.Instance.AuthenticationChanged += GameCenter_AuthenticationChanged;
        WeeklyEventManager.Instance.StartWaitingIndicator += Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator += Instance_StopWaitingIndicator;
        WeeklyEventManager.Instance.GiveRewardForParticipationInEvent += Instance_GiveRewardForParticipationInEvent;
        WeeklyEventManager.Instance.CloseWeeklyEventMenu += Instance_CloseWeeklyEventMenu;

        UpdateMenuView(WeeklyEventManager.Instance.EventData.EventState);

        StartCoroutine(CoShowGameCenterLogin());
    }

    private void Instance_CloseWeeklyEventMenu()
    {
        RaiseMenuClosed();
    }

    /// <summary>
    /// Init stores the reward for this position, and WeeklyEventRewardMenu.Show reads it to fill
    /// its reward panel.
    /// </summary>
    private void Instance_GiveRewardForParticipationInEvent(int position)
    {
        MenuManager.Instance.Present<WeeklyEventRewardMenu>(m => { m.Init(position); });
    }

    /// <summary>
    /// A refused start only clears the waiting indicator, because no coins have been taken by this
    /// point.
    /// </summary>
    private void WeeklyEventManager_StartEventBattleFailed()
    {
        Instance_StopWaitingIndicator();
    }

    private void OnDisable()
    {
        WeeklyEventManager.Instance.MeUpdated -= WeeklyEventManager_MeUpdated;
        WeeklyEventManager.Instance.TopUpdated -= WeeklyEventManager_TopUpdated;
        WeeklyEventManager.Instance.StartEventBattleAuthorized -= WeeklyEventManager_StartEventBattleAuthorized;
        WeeklyEventManager.Instance.StartEventBattleAuthorizeFail -= WeeklyEventManager_StartEventBattleFailed;
        WeeklyEventManager.Instance.EventData.TimerUpdated -= EventData_TimerUpdated;
        WeeklyEventManager.Instance.EventData.EventStateChanged -= UpdateMenuView;

        LeaderboardService.Instance.AuthenticationChanged -= GameCenter_AuthenticationChanged;
        WeeklyEventManager.Instance.StartWaitingIndicator -= Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator -= Instance_StopWaitingIndicator;
        WeeklyEventManager.Instance.GiveRewardForParticipationInEvent -= Instance_GiveRewardForParticipationInEvent;
        WeeklyEventManager.Instance.CloseWeeklyEventMenu -= Instance_CloseWeeklyEventMenu;
    }

    /// <summary>
    /// The waiting indicator is the fadeFg overlay plus the Green and Idle animator states. Button
    /// clicks here start it, and the manager's events can start or stop it.
    /// </summary>
    private void Instance_StopWaitingIndicator()
    {
        fadeFg.gameObject.SetActive(false);
        animator.Play(animIdle);
    }

    private void Instance_StartWaitingIndicator()
    {
        fadeFg.gameObject.SetActive(true);
        animator.Play(animGreen);
    }

    /// <summary>
    /// Follows the same rule as the Active branch of UpdateMenuView: the start button shows only
    /// for a signed-in player during an active event.
    /// </summary>
    private void GameCenter_AuthenticationChanged()
    {
        startButtonPlace.gameObject.SetActive(gameCenter.IsAuthenticated && WeeklyEventManager.Instance.EventData.EventState == WeeklyEventData.EventStates.Active);
    }

    /// <summary>
    /// Only checks the balance here. Coins are removed later, in
    /// WeeklyEventManager_StartEventBattleAuthorized, once the manager approves. Example: with
    /// StartCost 50 and 30 coins, the coins shop opens and no request is sent.
    /// </summary>
    private void OnCoinsStartButtonClicked()
    {
        if (WeeklyEventManager.Instance.EventData.StartCost > MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins))
        {
            MenuManager.Instance.Present<CurrenciesMenu>(m => m.Init(InGameCurrencies.Coins));
            return;
        }

        Instance_StartWaitingIndicator();
        WeeklyEventManager.Instance.RequestStartEventBattle();
    }

    private void OnFreeStartButtonClicked()
    {
        Instance_StartWaitingIndicator();
        WeeklyEventManager.Instance.RequestStartEventBattle();
    }

    /// <summary>
    /// Moves the overlay to this menu's parent as the last sibling, so it draws over the menu and
    /// its siblings. It then fades the overlay fully opaque over half a second and loads the event
    /// mission only after the fade completes. Passing true for worldPositionStays keeps the
    /// overlay's on-screen placement during the reparent.
    /// </summary>
    private void StartBattle()
    {
        fadeFg.transform.SetParent(transform.parent, true);
        fadeFg.transform.SetAsLastSibling();
        fadeFg.gameObject.SetActive(true);

        fadeFg.DOFade(1f, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            var missionInfo = MissionsStorage.Instance.Missions[WeeklyEventManager.Instance.EventData.MissionID];
            MapController.Instance.LoadBattle(missionInfo);
        });
    }

    /// <summary>
    /// The manager supplies the free flag. Only a paid start deducts StartCost, and it does so
    /// after authorization, so a refused request costs nothing.
    /// </summary>
    private void WeeklyEventManager_StartEventBattleAuthorized(bool free)
    {
        if (!free)
        {
            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, WeeklyEventManager.Instance.EventData.StartCost);
        }
        
        StartBattle();
    }

    /// <summary>
    /// ActivePrefix is read on every tick, so the prefix follows any state change without extra
    /// handling.
    /// </summary>
    private void EventData_TimerUpdated(TimeSpan currentTime)
    {
        timerText.text = string.Format("{0}: {1}", ActivePrefix, TimeUtils.GetDurationText(currentTime, 2));
    }

    /// <summary>
    /// A signed-in player gets leaderboard data right away. Otherwise it waits 3 seconds, then
    /// opens the sign-in UI and passes RequestLeaderBoardInfo as the callback to run after sign-in.
    /// </summary>
    private IEnumerator CoShowGameCenterLogin()
    {
        if (gameCenter.IsAuthenticated)
        {
            WeeklyEventManager.Instance.RequestLeaderBoardInfo();
            yield break;
        }

        yield return new WaitForSeconds(3);
        gameCenter.AuthenticateWithUI(WeeklyEventManager.Instance.RequestLeaderBoardInfo);
    }

    private IEnumerator CoShowRewardMenu()
    {
        if (!WeeklyEventManager.Instance.NeedShowRewardMenu)
        {
            yield break;
        }

        yield return new WaitForSeconds(1);
        MenuManager.Instance.Present<WeeklyEventRewardMenu>();
    }

    /// <summary>
    /// Visibility per state: Active shows everything, with the start button only when signed in.
    /// RewardWaiting and Inactive hide the start button, and Inactive also hides the timer.
    /// Preparation shows only the timer.
    /// </summary>
    private void UpdateMenuView(WeeklyEventData.EventStates state)
    {
        UpdateLeaderBoardCacheReferenses();
        
        switch (WeeklyEventManager.Instance.EventData.EventState)
        {
            case WeeklyEventData.EventStates.Active:
                timerText.gameObject.SetActive(true);
                barFiller.gameObject.SetActive(true);
                globalKillsCounter.gameObject.SetActive(true);
                totalSurvivorsNumbers.gameObject.SetActive(true);
                totalSurvivorsText.gameObject.SetActive(true);
                startButtonPlace.gameObject.SetActive(gameCenter.IsAuthenticated);
                break;
            
            case WeeklyEventData.EventStates.RewardWaiting:
                timerText.gameObject.SetActive(true);
                barFiller.gameObject.SetActive(true);
                globalKillsCounter.gameObject.SetActive(true);
                totalSurvivorsNumbers.gameObject.SetActive(true);
                totalSurvivorsText.gameObject.SetActive(true);
                startButtonPlace.gameObject.SetActive(false);
                break;
            
            case WeeklyEventData.EventStates.Inactive:
                timerText.gameObject.SetActive(false);
                barFiller.gameObject.SetActive(true);
                globalKillsCounter.gameObject.SetActive(true);
                totalSurvivorsNumbers.gameObject.SetActive(true);
                totalSurvivorsText.gameObject.SetActive(true);
                startButtonPlace.gameObject.SetActive(false);
                break;
            
            case WeeklyEventData.EventStates.Preparation:
                timerText.gameObject.SetActive(true);
                barFiller.gameObject.SetActive(false);
                globalKillsCounter.gameObject.SetActive(false);
                totalSurvivorsNumbers.gameObject.SetActive(false);
                totalSurvivorsText.gameObject.SetActive(false);
                startButtonPlace.gameObject.SetActive(false);
                break;
        }

        // Runs after every state redraw, including the one from OnEnable, so a signed-in player's
        // reward is requested whenever the menu opens or the state changes.
        if (gameCenter.IsAuthenticated)
        {
            WeeklyEventManager.Instance.RequestReward();
        }
    }

    /// <summary>
    /// The player's own record and the top list both feed the same refresh, since either can change
    /// the tries, the panels and the counters.
    /// </summary>
    private void WeeklyEventManager_MeUpdated()
    {
        UpdateLeaderBoardCacheReferenses();
    }

    private void WeeklyEventManager_TopUpdated()
    {
        UpdateLeaderBoardCacheReferenses();
    }

    /// <summary>
    /// Rebuilds the leaderboard-dependent parts from the manager's current Me, Top and global
    /// counts. It is called on every state redraw and on both leaderboard updates.
    /// </summary>
    private void UpdateLeaderBoardCacheReferenses()
    {
        // Leaderboard panels replace the info panel once the player has made at least one attempt
        // or the top list has any entry. With neither, the event info text shows instead.
        var dontShowInfoText =
            (WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0)
            || (WeeklyEventManager.Instance.Top != null && WeeklyEventManager.Instance.Top.Length > 0);
        // True while free tries remain (including when Me is null); it selects the free button,
        // and false selects the coin button.
        var hasFreeTriesLeft = WeeklyEventManager.Instance.Me == null
                              || (WeeklyEventManager.Instance.Me != null
                                  && WeeklyEventManager.Instance.Me.Attempt <
                                  WeeklyEventManager.Instance.EventData.FreeAttempts);

        // Float division keeps the fraction. Example: 250 global kills toward 1000 gives 0.25, so
        // the filler is 80 pixels wide.
        var progress = (float)WeeklyEventManager.Instance.GlobalKills / WeeklyEventManager.Instance.EventData.KillsToComplete;
        
        panels.gameObject.SetActive(dontShowInfoText);

        if (dontShowInfoText)
        {
            panels.Init();
        }

        infoPanel.gameObject.SetActive(!dontShowInfoText);
        // Each refresh scrolls the list back to the top.
        scrollContent.anchoredPosition = new Vector2(ScrollContentDefaultPosition, ScrollContentDefaultPosition);
        coinsStartButton.gameObject.SetActive(!hasFreeTriesLeft);
        freeStartButton.gameObject.SetActive(hasFreeTriesLeft);
        // Remaining free tries never go below zero. FreeAttempts 3 with Attempt 5 shows 0/3, and a
        // null Me counts as zero attempts, which shows 3/3.
        freeTriesText.text = string.Format("{0}: {1}/{2}", freeTriesLocalText, Mathf.Max(0, WeeklyEventManager.Instance.EventData.FreeAttempts - (WeeklyEventManager.Instance.Me == null ? 0 : WeeklyEventManager.Instance.Me.Attempt)), WeeklyEventManager.Instance.EventData.FreeAttempts);
        var barFillerDelta = new Vector2(GlobalKillsCounterFillerWidth * progress, ScrollContentDefaultPosition);
        // Clamps the width to 0..320, so kills past the goal leave the bar full.
        if (barFillerDelta.x < ScrollContentDefaultPosition) barFillerDelta.x = ScrollContentDefaultPosition;
        if (barFillerDelta.x > GlobalKillsCounterFillerWidth) barFillerDelta.x = GlobalKillsCounterFillerWidth;
        barFiller.rectTransform.sizeDelta = barFillerDelta;
        globalKillsCounter.text = NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Instance.GlobalKills);
        totalSurvivorsNumbers.text = NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Instance.TotalUsers);
    }
}
