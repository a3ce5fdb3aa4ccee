/*
 * A singleton runs a five-day cycle of reward boxes and a separate cooldown-based reward. Config
 * loading fills a reward table and durations for each day. Save loading builds one TimeBoxInfo per
 * configured day and restores the active day, its state and its start date. ProcessTimeBoxes moves
 * the active day through Claimed, Opening and ReadyToClaim using the NTP-based Now, and
 * AssignBoxesStatesByActiveDay then gives every box its state and raises events. Init must
 * subscribe before config and save loading finish, and ProcessTimeBoxes throws until the save is
 * loaded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SaveGame;
using Newtonsoft.Json;
using UnityEngine;

public class TimeBoxes : CommonReader, ISaveable
{
    /// <summary>
    /// Day ids run from DayFirst to DayLast inclusive, so 1 through 5; DaysIds, the config reader
    /// and the wrap-around after the last day all use this range.
    /// </summary>
    public const int DayFirst = 1;
    public const int DayLast = 5;
    public const int DaysCount = 5;

    /// <summary>
    /// Each event starts with an empty delegate, so it can be raised without a null check even when
    /// nobody has subscribed.
    /// </summary>
    public event Action FeatureBecameAvailable = delegate {};
    public event Action<bool> CanClaimStateChanged = delegate {};
    public event Action TimeBoxesViewed = delegate {};
    public event Action BoxesStatesAssigned = delegate {};
    public event Action MrBuffStateChanged = delegate {};
    
    #region Properties
    public bool IsFeatureAvailable { get; private set; }
    public bool CanClaim { get; private set; }
    /// <summary>
    /// Moment the active box started opening; it becomes claimable at StartOpenDate + DurationOpen,
    /// and the claim window closes DurationClaim after that.
    /// </summary>
    public DateTime? StartOpenDate { get; private set; }
    public int? ActiveDayID { get; private set; }
    public BoxState ActiveDayState { get; private set; }
    /// <summary>
    /// All timing here reads the NTP-based date from the loader, not the device clock.
    /// </summary>
    public DateTime Now { get { return ConfigAndDateLoader.Instance.NTPBasedDate; } }
    public DateTime? MrBuffLastClaim { get; private set; }
    public TimeSpan MrBuffCooldown {get; private set;}
    public string MrBuffReward {get; private set;}
    public bool MrBuffReadyToClaim {get; private set;}

    public TimeSpan DurationOpen { get; private set; }
    public TimeSpan DurationClaim { get; private set; }
    public TimeSpan DurationSpinsRestore { get; private set; }
    public int SpinsRestoreAmount { get; private set; }

    public IEnumerable<int> DaysIds {
        get {
            for (int dayId = DayFirst; dayId <= DayLast; dayId++) {
                yield return dayId;
            }
        }
    }

    /// <summary>
    /// Zero unless the active box is Opening. Example: opening began at 10:00, DurationOpen is 4h
    /// and Now is 12:30, so this returns 1h30m; once 14:00 has passed it returns zero.
    /// </summary>
    public TimeSpan TimeUntilClaim {
        get {
            if (ActiveDayState != BoxState.Opening) {
                return TimeSpan.Zero;
            }
            // This relies on StartOpenDate being set whenever the state is Opening, which every
            // Opening transition in ProcessTimeBoxes does.
            var claimDate = StartOpenDate.Value + DurationOpen;
            if (Now >= claimDate) {
                return TimeSpan.Zero;
            }
            return claimDate - Now;
        }
    }

    public IEnumerable<TimeBoxInfo> BoxInfos {
        get {
            foreach (var pair in timeBoxInfos) {
                yield return pair.Value;
            }
        }
    }
    #endregion
    
    /// <summary>
    /// Rewards come from config in LoadItems; infos are rebuilt in OnLoad with one per reward key,
    /// so both exist only after config and save have loaded.
    /// </summary>
    Dictionary<int, TimeBoxReward> timeBoxRewards = new Dictionary<int, TimeBoxReward>();
    Dictionary<int, TimeBoxInfo> timeBoxInfos = new Dictionary<int, TimeBoxInfo>();
    
    public static TimeBoxes Instance { get { return instance; } }
    /// <summary>
    /// Created eagerly; the private constructor gives CommonReader an empty key prefix.
    /// </summary>
    private static TimeBoxes instance = new TimeBoxes(); 

    private TimeBoxes() : base(string.Empty) {
    }
    
    #region Functions
    /// <summary>
    /// Writes nothing in production builds.
    /// </summary>
    private static void Log(string message) {
        if (!Game.IsProduction) {
            Debug.Log("TimeBoxes: " + message);
        }
    }
    /// <summary>
    /// The handlers only run for loads that finish after this call, so it has to be called first.
    /// </summary>
    public void Init() {
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
        SaveGameService.Instance.Loaded += OnSaveGameLoaded;
        
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
    }
    
    /// <summary>
    /// Throws for any day not filled by LoadItems, such as 0 or 6.
    /// </summary>
    public TimeBoxReward GetReward(int dayId) {
        if (!timeBoxRewards.ContainsKey(dayId)) {
            throw new Exception("Invalid day for get TimeBox reward: " + dayId);
        }
        return timeBoxRewards[dayId];
    }
    
    public TimeBoxInfo GetBoxInfo(int dayId) {
        if (!timeBoxInfos.ContainsKey(dayId)) {
            throw new Exception("Invalid day for get TimeBox info: " + dayId);
        }
        return timeBoxInfos[dayId];
    }
    
    // Close current box
    public QuestReward Claim() {
        Log("Claim");
        if (ActiveDayState != BoxState.ReadyToClaim) {
            throw new Exception("TimeBoxes: active day state is not ready to claim");
        }
        
        var boxInfo = GetBoxInfo(ActiveDayID.Value);
        return boxInfo.ClaimRewardWithAnimating();
    }

    /// <summary>
    /// Parses the active day's reward at the rank assigned to the box and reports whether it
    /// includes a positive amount of the given currency; it returns false whenever the box is not
    /// claimable.
    /// </summary>
    public bool CanClaimWithCurrency(InGameCurrencies currency) {
        if (ActiveDayState != BoxState.ReadyToClaim) {
            return false;
        }

        TimeBoxInfo boxInfo = GetBoxInfo(ActiveDayID.Value);
        return 
            GetReward(ActiveDayID.Value).
            ParseReward(boxInfo.RewardRank.Value).
            Currencies[currency] > 0;
    }
    #endregion

    #region Load/Save
    /// <summary>
    /// Clearing the rewards here lets LoadItems add the day keys again without duplicate-key
    /// exceptions.
    /// </summary>
    public override void ClearLoadedItems() {
        var spinsRestore = MoneyManager.Instance.GetRestoreCurrency(InGameCurrencies.Spins);
        spinsRestore.Clear();
        
        timeBoxRewards.Clear();
    }

    /// <summary>
    /// The option keys are read with the indexer, so a missing key throws instead of falling back
    /// to a default.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict) {
        DurationSpinsRestore = TimeUtils.ParseInvariant(dict["TimeBoxesOptions_Spins_RestoreDuration"].ToString());
        SpinsRestoreAmount = Convert.ToInt32(dict["TimeBoxesOptions_Spins_RestoreAmount"].ToString());

        RestoreCurrency spinsRestore = MoneyManager.Instance.GetRestoreCurrency(InGameCurrencies.Spins);
        spinsRestore.SetupConfigValues(DurationSpinsRestore, SpinsRestoreAmount);

        MrBuffCooldown = TimeUtils.ParseInvariant(dict["TimeBoxesOptions_MrBuff_cooldown"].ToString());
        MrBuffReward = dict["TimeBoxesOptions_MrBuff_reward"].ToString();
        
        DurationOpen = TimeUtils.ParseInvariant(dict["TimeBoxesOptions_Boxes_DurationOpen"].ToString());
        DurationClaim = TimeUtils.ParseInvariant(dict["TimeBoxesOptions_Boxes_DurationClaim"].ToString());
        
        // Reads timeBoxReward_rank_1, _2 and so on until GetValues returns null; the flag is true
        // only for rank 1. Example: ranks 1 to 3 are present, so each day's SortedList holds keys
        // 1, 2 and 3.
        int rank = 1;
        Dictionary<int, SortedList<int, string>> rewardsData = new Dictionary<int, SortedList<int, string>>();
        foreach (int dayId in this.DaysIds) {
            rewardsData.Add(dayId, new SortedList<int, string>());
        }
        while (true) {
            Dictionary<string, object> rankDict = GetValues(dict, "timeBoxReward_rank_" + rank, rank == 1);
            if (rankDict == null) {
                break;
            }
            foreach (int dayId in this.DaysIds) {
                string reward = (string) GetValue(rankDict, "Day_" + dayId, null, true);
                // Every rank must define all five days; a missing or empty day aborts the whole
                // load.
                if (string.IsNullOrEmpty(reward)) {
                    throw new Exception(string.Format("Reward for TimeBoxes not found: rank {0} day {1}", rank, dayId));
                }
                rewardsData[dayId].Add(rank, reward);
            }
            
            rank++;
        }
        foreach (var pair in rewardsData) {
            int dayId = pair.Key;
            SortedList<int, string> timeBoxRewardsValues = pair.Value;
            timeBoxRewards.Add(dayId, new TimeBoxReward(dayId, timeBoxRewardsValues));
        }
        return true;
    }
    
    /// <summary>
    /// Runs once the whole config is loaded, so reward strings can be validated. The MrBuff reward
    /// is parsed only so that bad syntax throws; the result is discarded.
    /// </summary>
    private void OnConfigLoaded() {
        foreach (var boxReward in timeBoxRewards) {
            boxReward.Value.ValidateRewards();
        }
        QuestReward.Parse(MrBuffReward); //check for validity

        // Buffs must unlock at or before the star count that unlocks TimeBoxes.
        if (WebConfigParams.Instance.BuffUnlockStars > WebConfigParams.Instance.TimeBoxesUnlockStars) {
            throw new Exception("Buffs unlocking after TimeBoxes is not supported. Check unlocking stars in config.");
        }
    }
    #endregion
    #region Save
    /// <summary>
    /// Optional fields are written only when set, so on load an absent key leaves the value reset
    /// by CleanupBeforeOnLoad.
    /// </summary>
    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer) {
        saverServer.SaveItem("TimeBoxes.ClaimCounter", claimCounter);
        
        foreach (var pair in timeBoxInfos) {
            var timeBoxInfo = pair.Value;
            timeBoxInfo.OnSave(saverLocal, saverServer);
        }
        
        if (StartOpenDate != null) {
            saverServer.SaveItem("TimeBoxes.startOpenDate", StartOpenDate.Value);
        }
        if (ActiveDayID != null) {
            saverServer.SaveItem("TimeBoxes.activeDayID", ActiveDayID.Value);
        }
        if (ActiveDayState != BoxState.None) {
            saverServer.SaveItem("TimeBoxes.activeDayState", ActiveDayState.ToString());
        }
        
        if (MrBuffLastClaim.HasValue) {
            saverServer.SaveItem("TimeBoxes.MrBuffLastClaim", MrBuffLastClaim.Value);
        }
    }

    /// <summary>
    /// Resets so that missing save keys come back as null or None; claimCounter is not reset here
    /// because OnLoad always assigns it, with a default of 0.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad() {
        timeBoxInfos.Clear();
        StartOpenDate = null;
        ActiveDayID = null;
        ActiveDayState = BoxState.None;
        MrBuffLastClaim = null;
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer) {
        claimCounter = loaderServer.LoadItem("TimeBoxes.ClaimCounter", 0);

        // Boxes are built from the reward keys, so the config must load before the save or no
        // boxes exist and GetBoxInfo throws.
        foreach (var pair in timeBoxRewards) {
            var day = pair.Key;
            var timeBoxInfo = new TimeBoxInfo(day);
            timeBoxInfo.OnLoad(loaderLocal, loaderServer);
            timeBoxInfo.RewardClaimed += OnRewardClaimed;
            timeBoxInfos.Add(day, timeBoxInfo);
        }

        DateTime startOpenDate;
        if (loaderServer.LoadItem("TimeBoxes.startOpenDate", out startOpenDate, DateTime.MinValue)) {
            StartOpenDate = startOpenDate;
        }

        int activeDayID;
        if (loaderServer.LoadItem("TimeBoxes.activeDayID", out activeDayID, 0)) {
            ActiveDayID = activeDayID;
        }

        string activeDayState;
        if (loaderServer.LoadItem("TimeBoxes.activeDayState", out activeDayState, null)) {
            // The state is stored by member name, so the saved text must match a BoxState name or
            // Enum.Parse throws.
            ActiveDayState = (BoxState) Enum.Parse(typeof(BoxState), activeDayState);
        }

        DateTime mrBuffLastClaim;
        if (loaderServer.LoadItem("TimeBoxes.MrBuffLastClaim", out mrBuffLastClaim, DateTime.MinValue)) {
            MrBuffLastClaim = mrBuffLastClaim;
        }
    }
    
    /// <summary>
    /// Checks the unlock without raising the event, so loading a save does not start box
    /// processing.
    /// </summary>
    private void OnSaveGameLoaded() {
        UpdateIsFeatureAvailable(false);
    }
    #endregion
    
    #region Public
    public void TimeBoxesMenuShowed() {
        TimeBoxesViewed();
        
        // The first menu view starts the buff cooldown; before that UpdateMrBuff does nothing.
        if (MrBuffLastClaim == null) {
            MrBuffLastClaim = Now;
        }
        UpdateMrBuff();
    }
    #endregion
    #region Update Features State
    /// <summary>
    /// On each NTP update only an Opening box can advance, and claim windows are never expired
    /// here; the buff is checked again only while it is not ready.
    /// </summary>
    private void OnNTPDateChanged(DateTime ntpDate) {
        if (ActiveDayState == BoxState.Opening) {
            ProcessTimeBoxes(false, false);
        }
        if (!MrBuffReadyToClaim) {
            UpdateMrBuff();
        }
    }
    private void OnTotalEarnedStarsChanged(int oldTotalStars, int newTotalStars) {
        UpdateIsFeatureAvailable(true);
    }
    /// <summary>
    /// One-way: once available, the star count is not checked again. On unlock through a star
    /// change, boxes are processed and assigned before FeatureBecameAvailable, so listeners see the
    /// boxes' states already set.
    /// </summary>
    private void UpdateIsFeatureAvailable(bool raiseEvent) {
        if (!IsFeatureAvailable) {
            var currentStars = MissionsStorage.Instance.GetTotalEarnedStars();
            var unlockingStars = WebConfigParams.Instance.TimeBoxesUnlockStars;
            IsFeatureAvailable = currentStars >= unlockingStars;
            
            if (raiseEvent && IsFeatureAvailable) {
                ProcessTimeBoxes(false, true);
                FeatureBecameAvailable();
            }
        }
    }
    #endregion
    #region Handlers
    private int claimCounter = 0;
    
    private void OnRewardClaimed(TimeBoxInfo info) {
        Log("Reward claimed");

        ActiveDayState = BoxState.Claimed;
        ProcessTimeBoxes(false, false);

        // Post-increment means the check sees 0, 1, 2, 3 and so on, so the request menu is tried
        // on the 1st, 4th, 7th claim and every third claim after that.
        if (claimCounter++ % 3 == 0) {
            NotificationManager.Instance.TryShowNotificationRequestMenu();
        }
    }
    #endregion
    /// <param name="allowClaimRemove">true to restart from the first day when the claim period has expired</param>
    public void ProcessTimeBoxes(bool allowClaimRemove, bool requireBoxesAssign) {
        // The steps below run in sequence within one call, so states can cascade: a just-claimed
        // day can move to Opening and then straight to ReadyToClaim if DurationOpen has already
        // passed.
        if (SaveGameService.Instance.IsLoaded == false) {
            throw new Exception("ProcessTimeBoxes(): save is not loaded");
        }
        bool newStateFound = false;
        
        // start process
        if (ActiveDayID == null) {
            // The first start back-dates StartOpenDate by DurationOpen, so day 1 is claimable at
            // once and its claim window counts from now.
            if (!IsFeatureAvailable) {
                return;
            }
            
            ActiveDayID = DayFirst;
            ActiveDayState = BoxState.ReadyToClaim;
            StartOpenDate = Now - DurationOpen;
            newStateFound = true;
        }

        // process Claimed state
        if (ActiveDayState == BoxState.Claimed) {
            // After the last day the cycle wraps back to day 1.
            if (ActiveDayID == DayLast) {
                ActiveDayID = DayFirst;
            } else {
                ActiveDayID++;
            }
            
            ActiveDayState = BoxState.Opening;
            StartOpenDate = Now;
            newStateFound = true;
        }

        // process Opening state
        if (ActiveDayState == BoxState.Opening) {
            // If StartOpenDate is null the nullable comparison is false and the box stays Opening.
            if ((StartOpenDate + DurationOpen) <= Now) {
                ActiveDayState = BoxState.ReadyToClaim;
                newStateFound = true;
            }
        }

        if (ActiveDayState == BoxState.ReadyToClaim) {
            if (allowClaimRemove) {
                // Example: opening began at 10:00, DurationOpen is 4h and DurationClaim is 20h, so
                // at or after 10:00 the next day the cycle restarts at day 1. StartOpenDate is set
                // to that expiry time, not Now, so time spent offline counts toward the new
                // opening.
                var claimRemoveDate = StartOpenDate.Value + DurationOpen + DurationClaim;
                if (claimRemoveDate <= Now) {
                    ActiveDayID = DayFirst;
                    ActiveDayState = BoxState.Opening;
                    // Because the Opening check has already run, a reset box stays Opening until
                    // the next call even if its open time has passed.
                    StartOpenDate = claimRemoveDate;
                    newStateFound = true;
                }
            }
        }
        
        // Box states are reassigned only when something changed or the caller asks for it.
        if (newStateFound || requireBoxesAssign) {
            AssignBoxesStatesByActiveDay();
        }
    }
    
    /// <summary>
    /// Based on ActiveDayID, assigns the state of every box.
    /// </summary>
    private void AssignBoxesStatesByActiveDay() {
        // Days before the active one become Claimed and days after it Locked, and both lose their
        // rank. The active box takes the active state and gets a rank only if it has none and is
        // Opening or ReadyToClaim, so a rank survives repeated calls.
        Log(string.Format("Assign boxes states by active day. Active day {0}. Active day state {1}.", ActiveDayID, ActiveDayState));
        if (ActiveDayID == null) {
            throw new Exception("ActiveDayID is null but trying to AssignBoxesStatesByActiveDay");
        }
        foreach (var dayId in DaysIds) {
            TimeBoxInfo boxInfo = GetBoxInfo(dayId);
            if (dayId == ActiveDayID.Value) {
                boxInfo.State = ActiveDayState;
                if (boxInfo.RewardRank == null) {
                    if (ActiveDayState == BoxState.Opening || ActiveDayState == BoxState.ReadyToClaim) {
                        boxInfo.AssignRewardRank();
                    }
                }
            } else if (dayId < ActiveDayID) {
                boxInfo.State = BoxState.Claimed;
                boxInfo.ClearRewardRank();
            } else if (dayId > ActiveDayID) {
                boxInfo.State = BoxState.Locked;
                boxInfo.ClearRewardRank();
            } else {
                throw new Exception(string.Format("Unexpected dayId {0}. Active day {1}.", dayId, ActiveDayID));
            }
        }
        
        // CanClaim is updated before BoxesStatesAssigned, so handlers of that event read the
        // current flag.
        UpdateCanClaimState(true);
        
        BoxesStatesAssigned();
    }
    
    /// <summary>
    /// The event fires only when the value actually flips.
    /// </summary>
    private void UpdateCanClaimState(bool raiseEvent = true) {
        var newCanClaim = ActiveDayState == BoxState.ReadyToClaim;
        if (newCanClaim != CanClaim) {
            CanClaim = newCanClaim;
            if (raiseEvent) {
                CanClaimStateChanged(newCanClaim);
            }
        }
    }
    
    /// <summary>
    /// Example: last claim at 12:00 with a 6h cooldown becomes ready at 18:00. The event fires only
    /// on a change, and nothing happens until the first menu view sets MrBuffLastClaim.
    /// </summary>
    private void UpdateMrBuff() {
        if (this.MrBuffLastClaim == null) {
            return;
        }
        
        var readyToClaim = (this.MrBuffLastClaim + this.MrBuffCooldown <= this.Now);
        if (readyToClaim == this.MrBuffReadyToClaim) {
            return;
        }
        
        this.MrBuffReadyToClaim = readyToClaim;
        this.MrBuffStateChanged();
    }
    public void GiveMrBuffReward(Vector3 screenPoint) {
        if (!this.MrBuffReadyToClaim) {
            throw new Exception("Mr. buff not ready to claim");
        }
        
        // Restarting the cooldown before giving the reward lets the UpdateMrBuff call at the end
        // flip readiness back to false and raise MrBuffStateChanged.
        this.MrBuffLastClaim = this.Now;
        var reward = QuestReward.Parse(this.MrBuffReward);
        reward.Give(true);
        
        Game.Instance.FlyingRewardAnimator.AnimateReward(
            reward, 
            delegate(RewardType rewardType, FlyingRewardAnimator.Positions positions) {
                // The fly-to animation starts at the screen point the caller passed.
                positions.StartPosition = new FlyingMoney.AnimPosition(screenPoint, null);
            }
        );
        this.UpdateMrBuff();
    }
    
    /// <summary>
    /// Forces the given day into ReadyToClaim as if it had just finished opening, then reassigns
    /// every box around it.
    /// </summary>
    public void DebugOpenDay(int dayID) {
        ActiveDayID = dayID;
        ActiveDayState = BoxState.ReadyToClaim;
        StartOpenDate = Now - DurationOpen;

        ProcessTimeBoxes(false, true);
    }

    /// <summary>
    /// States are saved by name through ToString and Enum.Parse, so renaming a member breaks
    /// loading existing saves.
    /// </summary>
    public enum BoxState {
        None = 0,
        Locked = 1,
        Opening = 2,
        ReadyToClaim = 3,
        Claimed = 4,
    }
}
