/*
 * Runs the client side of a weekly leaderboard event. It loads the event definition from web
 * config, caches the leaderboard and the player's own record, and sends JSON POST commands to an
 * HTTP server. A battle takes two commands. RequestStartEventBattle asks the game-center service
 * for an identity signature, and the reply to "start" supplies a token. SendEventBattleResults
 * later sends "post" with that token and the snapshot taken at start. Every command runs through
 * CoExecuteCommand, and the public events tell the UI about each change. Reward and notification
 * state rest on two event ids kept in the server save, where int.MaxValue means no reward is
 * pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using Storage;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Acts both as a config reader for the "weeklyEvent_" web-config section and as a saveable object.
/// OnSave, CleanupBeforeOnLoad and OnLoad split the state between the local and server savers.
/// </summary>
public class WeeklyEventManager : CommonReader, SaveGame.ISaveable
{
    /// <summary>
    /// Created eagerly, so Instance is non-null from first access. CommandTemplate's constructor
    /// reads Instance.EventData, so commands can only be built after LoadItems has run.
    /// </summary>
    private static WeeklyEventManager instance = new WeeklyEventManager();

    private const string TestServerRewardURL = "https://weekly-events.example/test/rewards";
    private const string ProductionServerRewardURL = "https://weekly-events.example/prod/rewards";
    private const string TestServerURL = "https://weekly-events.example/test/top";
    private const string ProductionServerURL = "https://weekly-events.example/prod/top";
    private const string Bid = "com.torralio.DeadAheadTactics";

    public const int TopListPositionsAmount = 200;
    private const int WeeklyEventVersion = 1;

    /// <summary>
    /// Every event starts with an empty handler, so the code invokes them directly without null
    /// checks.
    /// </summary>
    public event Action StartWaitingIndicator = delegate { };

    public event Action StopWaitingIndicator = delegate { };

    public event Action NotificationUpgraded = delegate { };

    public event Action<bool> StartEventBattleAuthorized = delegate { };

    public event Action StartEventBattleAuthorizeFail = delegate { };

    public event Action ResultsSuccessfullySended = delegate { };

    public event Action ResultsSendFail = delegate { };

    public event Action TopUpdated = delegate { };

    public event Action MeUpdated = delegate { };

    /// <summary>
    /// Receives the leaderboard position returned by a successful "reward" command.
    /// </summary>
    public event EventReward GiveRewardForParticipationInEvent = delegate (int u) { };

    public event Action CloseWeeklyEventMenu = delegate { };

    /// <summary>
    /// Stays false until the first RequestLeaderBoardInfo after a cache clear. While false, that
    /// call forces both the "me" and "top" requests.
    /// </summary>
    private bool leaderBoardCacheWasRequested;
    /// <summary>
    /// NTP-based time of the last successful "top" reply. RequestTop compares it against the
    /// configured cooldown.
    /// </summary>
    private DateTime lastTopRequestDateTime;
    /// <summary>
    /// Token from the "start" reply, sent back with "post". It is emptied after a successful post
    /// and in CleanupBeforeOnLoad, so each token serves one battle.
    /// </summary>
    private string authenticationToken;
    private Leaderboards.IGameCenter gameCenter;
    private MeTemplate me;
    private TopListPlayer[] top;
    private int globalKills;
    private int currentPlayerTopPosition;
    private int totalUsers;
    /// <summary>
    /// Event id whose reward is still owed. int.MaxValue means none, so every comparison against
    /// CurrentEventId with "&lt;" fails.
    /// </summary>
    private int eventIdForGiveReward;
    /// <summary>
    /// Id of the event whose leaderboard menu was last shown. int.MinValue means none has been
    /// shown yet.
    /// </summary>
    private int eventIdForShowNotification;
    /// <summary>
    /// Player id, alias and record captured when "start" was sent. "post" reuses them even if the
    /// signed-in player has changed since.
    /// </summary>
    private string startLocalPlayerId;
    private string startLocalPlayerAlias;
    private MeTemplate startMe;
    private static readonly WeeklyEventRewardsStorage rewards = new WeeklyEventRewardsStorage();
    /// <summary>
    /// Names of commands currently in flight. CoExecuteCommand uses this list to drop a second
    /// command of the same name and to decide when to stop the waiting indicator.
    /// </summary>
    private List<string> activeCommands = new List<string>();
    /// <summary>
    /// In-flight requests, kept so that CleanupBeforeOnLoad can abort them.
    /// </summary>
    private List<UnityWebRequest> activeRequestsStorage = new List<UnityWebRequest>();

    /// <summary>
    /// The prefix passed to the base reader scopes the keys that LoadItems looks up, such as
    /// "instance".
    /// </summary>
    public WeeklyEventManager()
        : base("weeklyEvent_")
    {
    }

    public static WeeklyEventManager Instance { get { return instance; } }

    public static WeeklyEventRewardsStorage EventRewards { get { return rewards; } }

    public bool NeedShowLeaderboardMenu { get; set; }

    public string OnStartEventBattleLocalPlayerAlias
    {
        get { return startLocalPlayerAlias; }
    }

    private string RewardServerURL
    {
        get { return Game.IsProduction ? ProductionServerRewardURL : TestServerRewardURL; }
    }

    private string ServerURL
    {
        get { return Game.IsProduction ? ProductionServerURL : TestServerURL; }
    }

    public bool AllCommandsExecuted
    {
        get { return activeCommands.Count == 0; }
    }

    /// <summary>
    /// Unlocked once total earned mission stars reach the web-config threshold. For example, with
    /// 30 stars and a threshold of 30 the feature is available.
    /// </summary>
    public bool IsFeatureAvailiable
    {
        get
        {
            var battleStars = MissionsStorage.Instance.GetTotalEarnedStars();
            var battleStarsRequired = WebConfigParams.Instance.WeeklyEventsUnlockStars;

            return battleStars >= battleStarsRequired;
        }
    }

    /// <summary>
    /// True when a reward is owed for an earlier event, or for the current one once it has left the
    /// Active and RewardWaiting states. For example, with current id 12, a stored 11 gives true, a
    /// stored 12 gives true only after the event ends, and int.MaxValue gives false. RequestReward
    /// checks the same condition.
    /// </summary>
    public bool NeedShowRewardMenu
    {
        get
        {
            return (EventData.EventState != WeeklyEventData.EventStates.Active
                    && EventData.EventState != WeeklyEventData.EventStates.RewardWaiting
                    && eventIdForGiveReward == EventData.CurrentEventId)
                   || eventIdForGiveReward < EventData.CurrentEventId;
        }
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this reads as: a reward is owed, or the event is
    /// Active and its leaderboard menu has not been shown for this event id.
    /// </summary>
    public bool NeedShowNotification
    {
        get
        {
            return NeedShowRewardMenu
                   || eventIdForShowNotification != EventData.CurrentEventId
                   && EventData.EventState == WeeklyEventData.EventStates.Active;
        }
    }

    public MeTemplate StartMe
    {
        get { return startMe; }
    }

    /// <summary>
    /// Each setter below also logs the new value with a timestamp. Assigning null logs null instead
    /// of serialising.
    /// </summary>
    public MeTemplate Me
    {
        get { return me; }
        set
        {
            me = value;
            Debug.LogFormat("<color=purple>WeeklyEventManager.MeUpdated at {1}\nto {0}</color>\n", me == null ? null : JObject.FromObject(me), DateTime.Now);
        }
    }

    public TopListPlayer[] Top
    {
        get { return top; }
        set
        {
            top = value;
            Debug.LogFormat("<color=purple>WeeklyEventManager.TopUpdated at {1}\nto {0}</color>\n", top == null ? null : JArray.FromObject(top), DateTime.Now);
        }
    }

    public int GlobalKills
    {
        get { return globalKills; }
        set
        {
            globalKills = value;
            Debug.LogFormat("<color=purple>WeeklyEventManager.GlobalKillsUpdated at {1}\nto {0}</color>\n", globalKills, DateTime.Now);
        }
    }

    public int TotalUsers
    {
        get { return totalUsers; }
        set
        {
            totalUsers = value;
            Debug.LogFormat("<color=purple>WeeklyEventManager.TotalUsersUpdated at {1}\nto {0}</color>\n", totalUsers, DateTime.Now);
        }
    }

    public int CurrentPlayerTopPosition
    {
        get { return currentPlayerTopPosition; }
        set
        {
            currentPlayerTopPosition = value;
            Debug.LogFormat("<color=purple>WeeklyEventManager.CurrentPlayerTopPositionUpdated at {1}\nto {0}</color>\n", currentPlayerTopPosition, DateTime.Now);
        }
    }

    public WeeklyEventData EventData { get; private set; }

    /// <summary>
    /// Clears the pending reward by setting the sentinel, so NeedShowRewardMenu and RequestReward
    /// turn false.
    /// </summary>
    public void WeeklyEventRewardClaimed()
    {
        eventIdForGiveReward = int.MaxValue;

        NotificationUpgraded();
    }

    /// <summary>
    /// Records the current event id so that NeedShowNotification stops firing for this event.
    /// </summary>
    public void LeaderBoardMenuShown()
    {
        eventIdForShowNotification = EventData.CurrentEventId;
        NeedShowLeaderboardMenu = false;
        NotificationUpgraded();
    }

    /// <summary>
    /// The leaderboard cache and the top-request time go to the local saver only. The reward and
    /// notification ids go to the server saver, so they follow the player's account.
    /// </summary>
    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        var saveLeaderBoardInfo = new JObject
        {
            {"top", Top == null ? null : JToken.FromObject(Top)},
            {"globalKills", JToken.FromObject(GlobalKills)},
            {"position", JToken.FromObject(CurrentPlayerTopPosition)},
            {"me", Me == null ? null : JToken.FromObject(Me)},
            {"users",JToken.FromObject(TotalUsers) }
        };

        saverLocal.SaveItem("WeeklyEventsManager.LeaderBoardCache", saveLeaderBoardInfo);
        saverLocal.SaveItem("WeeklyEventsManager.LastTopRequestDateTime", lastTopRequestDateTime);

        saverServer.SaveItem("WeeklyEventManager.eventIdForGiveReward", eventIdForGiveReward);
        saverServer.SaveItem("WeeklyEventManager.eventIdForShowNotification", eventIdForShowNotification);
    }

    /// <summary>
    /// Resets all state to the sentinels and aborts in-flight requests before a load. Aborted
    /// coroutines take the "Request aborted" branch in CoExecuteCommand and exit without callbacks.
    /// </summary>
    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        lastTopRequestDateTime = DateTime.MinValue;
        authenticationToken = String.Empty;
        activeCommands.Clear();

        eventIdForShowNotification = int.MinValue;
        eventIdForGiveReward = int.MaxValue;

        startLocalPlayerId = string.Empty;
        startLocalPlayerAlias = string.Empty;

        // The leaderboard service is fetched again here, so gameCenter is set even if Init has not
        // yet been called.
        gameCenter = (Leaderboards.IGameCenter)Leaderboards.LeaderboardService.Instance.Leaderboard;

        foreach (var request in activeRequestsStorage)
        {
            request.Abort();
        }
        activeRequestsStorage.Clear();
        
        ClearLeaderboardCache();
    }

    /// <summary>
    /// When the newer keys are missing, the defaults come from other saved keys. A saved
    /// anyZombiesKilled of true marks the current event as owing a reward. Otherwise no reward is
    /// owed.
    /// </summary>
    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        var anyZombiesKilled = loaderServer.LoadItem("WeeklyEventsManager.anyZombiesKilled", false);
        eventIdForGiveReward = loaderServer.LoadItem("WeeklyEventManager.eventIdForGiveReward", anyZombiesKilled ? EventData.CurrentEventId : int.MaxValue);
        
        var lastEventId = loaderServer.LoadItem("WeeklyEventsManager.lastEventId", int.MinValue);
        eventIdForShowNotification = loaderServer.LoadItem("WeeklyEventManager.eventIdForShowNotification", lastEventId > int.MinValue ? lastEventId : int.MinValue);
        
        lastTopRequestDateTime = loaderLocal.LoadItem("WeeklyEventsManager.LastTopRequestDateTime", DateTime.MinValue);

        // An empty JObject default leaves every cached field unchanged when nothing was saved.
        // Each field is restored only if its key exists.
        var loadedLeaderBoardInfo = loaderLocal.LoadItem("WeeklyEventsManager.LeaderBoardCache", new JObject());

        JToken savedValueConteiner;
        if (loadedLeaderBoardInfo.TryGetValue("top", out savedValueConteiner))
            Top = savedValueConteiner.ToObject<TopListPlayer[]>();

        if (loadedLeaderBoardInfo.TryGetValue("globalKills", out savedValueConteiner))
            GlobalKills = savedValueConteiner.ToObject<int>();

        if (loadedLeaderBoardInfo.TryGetValue("position", out savedValueConteiner))
            CurrentPlayerTopPosition = savedValueConteiner.ToObject<int>();

        if (loadedLeaderBoardInfo.TryGetValue("me", out savedValueConteiner))
            Me = savedValueConteiner.ToObject<MeTemplate>();
        
        if (loadedLeaderBoardInfo.TryGetValue("users", out savedValueConteiner))
            TotalUsers = savedValueConteiner.ToObject<int>();
    }

    /// <summary>
    /// Disposes the previous event definition before it is dropped, so a reload does not leave an
    /// old EventData still around.
    /// </summary>
    public override void ClearLoadedItems()
    {
        if (EventData != null)
        {
            EventData.Dispose();
        }
        EventData = null;
    }

    /// <summary>
    /// Requires the "instance" entry of this config section to be a dictionary. If it is missing or
    /// of another type, loading throws instead of leaving EventData null.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        Dictionary<string, object> eventJson = GetPrefixedValue(dict, "instance", null, true) as Dictionary<string, object>;

        if (eventJson == null)
        {
            throw new Exception(@"Event data not found! Check tab ""GlobalEvent"" in WebConfig!");
        }

        EventData = new WeeklyEventData(eventJson);
        // The state-change subscription drives notification refreshes and clears the cache when a
        // new event enters preparation.
        EventData.EventStateChanged += OnEventStateChanged;

        return true;
    }

    private void OnEventStateChanged(WeeklyEventData.EventStates state)
    {
        NotificationUpgraded();

        if (state == WeeklyEventData.EventStates.Preparation)
        {
            ClearLeaderboardCache();
        }
    }

    /// <summary>
    /// Fires MeUpdated and TopUpdated after zeroing, so listeners redraw with empty data. Resetting
    /// the flag makes the next RequestLeaderBoardInfo force fresh requests.
    /// </summary>
    private void ClearLeaderboardCache()
    {
        leaderBoardCacheWasRequested = false;
        Top = null;
        GlobalKills = 0;
        CurrentPlayerTopPosition = 0;
        Me = null;
        TotalUsers = 0;
        MeUpdated();
        TopUpdated();
    }

    /// <summary>
    /// Must run before any request method, since they all dereference gameCenter.
    /// </summary>
    public void Init()
    {
        gameCenter = (Leaderboards.IGameCenter)Leaderboards.LeaderboardService.Instance.Leaderboard;
        gameCenter.AuthenticationChanged += GameCenter_AuthenticationChanged;
    }

    /// <summary>
    /// A sign-in refreshes data only while the weekly event menu is showing. A sign-out always
    /// drops the cached leaderboard.
    /// </summary>
    private void GameCenter_AuthenticationChanged()
    {
        if (MenuManager.Instance == null)
        {
            return;
        }

        var menuGetter = MenuManager.Instance.FindMenuGetter(typeof(WeeklyEventMenu));

        if (menuGetter == null)
        {
            return;
        }

        if (gameCenter.IsAuthenticated)
        {
            if (menuGetter.GetMenu().IsShowing)
                RequestLeaderBoardInfo();
        }
        else
        {
            ClearLeaderboardCache();
        }
    }

    /// <summary>
    /// Only the first call after a cache clear forces both requests. Later calls skip "me" entirely
    /// and let "top" obey its cooldown.
    /// </summary>
    public void RequestLeaderBoardInfo()
    {
        RequestMe(!leaderBoardCacheWasRequested);
        RequestTop(!leaderBoardCacheWasRequested);

        leaderBoardCacheWasRequested = true;
    }

    /// <summary>
    /// Flat layout: player level, then a unit type and level pair for each selected unit. Three
    /// units give 1 + 3*2 = 7 entries, for example [level, t0, l0, t1, l1, t2, l2].
    /// </summary>
    private int[] GetBattleDeckInfo()
    {
        var selectedUnitTypes = UnitsManager.Instance.UnitsSelectedForBattle.ToList();
        var deckInfo = new int[1 + selectedUnitTypes.Count * 2];

        deckInfo[0] = RankStorage.Instance.PlayerLevel;

        for (int i = 0; i < selectedUnitTypes.Count; i++)
        {
            deckInfo[i * 2 + 1] = (int)selectedUnitTypes[i];

            // Units that are neither a human person nor a human item keep -1. A human person
            // without an upgrade record reports 0.
            var level = -1;
            if (UnitsManager.IsHumanPerson(selectedUnitTypes[i]))
            {
                var record = UnitUpgradeManager.Instance.GetRecord(selectedUnitTypes[i]);
                level = record == null ? 0 : record.CurrentRank;

            }
            else if (UnitsManager.IsHumanItem(selectedUnitTypes[i]))
            {
                level = BattleItemUpgradeManager.Instance.GetCurrentLevel(selectedUnitTypes[i]);
            }

            deckInfo[i * 2 + 2] = level;
        }

        return deckInfo;
    }

    /// <summary>
    /// Maps HTTP status codes to localized alerts. Unlisted codes, including non-HTTP values, fall
    /// to the default text with the raw code appended.
    /// </summary>
    private void ShowErrorNativeAlert(long responseCode)
    {
        switch (responseCode)
        {
            case 400:
                NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.badRequest"));
                break;
            case 401:
            case 403:
                NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.accessDenied"));
                break;
            case 404:
                NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.dataNotFound"));
                break;
            case 500:
            case 503:
                NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.serverError"));
                break;
            default:
                NativeAlert.Instance.Show(string.Format("{0} Response code: {1}", LocalizationManager.Instance.Get("weeklyevent.menu.unknownError"), responseCode));
                break;
        }
    }

    /// <summary>
    /// Coroutine that posts one command and routes the reply. Status 200 with a JSON object body
    /// goes to the success callback. Any other status, or a body that is not a JSON object, goes to
    /// the failure callback with the status code. An aborted request calls neither.
    /// </summary>
    private IEnumerator CoExecuteCommand(CommandTemplate cmdTmpl, Action<JObject> successfullyExecutedCallback = null, Action<long> badRequestCallback = null)
    {
        // A duplicate command name ends silently, and neither callback runs, so callers get no
        // signal when their request is dropped.
        if (activeCommands.Contains(cmdTmpl.Cmd))
        {
            yield break;
        }

        // Null properties are omitted, so each command carries only the auth and data fields it
        // sets.
        var jsonString = JsonConvert.SerializeObject(cmdTmpl, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        var bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);

        // The "auth" object is stripped from the logged copy only. The bytes sent still include
        // it.
        var loggedRequest = JObject.Parse(jsonString);
        loggedRequest.Remove("auth");
        Debug.LogFormat("<color=purple>WeeklyEventManager.{0}</color>\n<color=purple>Request text:\n{1}</color>", cmdTmpl.Cmd, loggedRequest.ToString());

        // Only "reward" goes to the reward endpoint. Every other command goes to the main URL.
        using (UnityWebRequest request = new UnityWebRequest(cmdTmpl.Cmd.Equals("reward") ? RewardServerURL : ServerURL, "POST"))
        {
            request.downloadHandler = new DownloadHandlerBuffer();
            request.uploadHandler = new UploadHandlerRaw(bytes) { contentType = "application/json" };

            activeCommands.Add(cmdTmpl.Cmd);

            StartWaitingIndicator();

            activeRequestsStorage.Add(request);
            yield return request.Send();
            // Bookkeeping happens before the abort check, so aborted requests still leave both
            // lists.
            activeCommands.Remove(cmdTmpl.Cmd);
            activeRequestsStorage.Remove(request);

            // The indicator stops only when no other command is still running.
            if (activeCommands.Count == 0)
            {
                StopWaitingIndicator();
            }

            if (request.isError && request.error.Equals("Request aborted"))
            {
                Debug.LogWarningFormat("Request was aborted. Error: {0}. ResponseCode: {1}. ResponseText: {2}", request.error, request.responseCode, request.downloadHandler.text);
                yield break;
            }

            // Parse or log failures other than JsonReaderException are not caught here and end the
            // coroutine without a callback.
            var obj = new JObject();
            try
            {
                obj = JObject.Parse(request.downloadHandler.text);
                var loggedResponse = (JObject)obj.DeepClone();
                loggedResponse.Remove("token");
                Debug.LogFormat("<color=purple>WeeklyEventManager.{0}</color>\n<color=purple>Response text:\n{1}</color>", cmdTmpl.Cmd, loggedResponse.ToString());
            }
            catch (JsonReaderException)
            {
                Debug.LogErrorFormat("Got response is not JObject. Response: {0}", request.downloadHandler.text);

                if (badRequestCallback != null)
                {
                    badRequestCallback(request.responseCode);
                }

                yield break;
            }

            // A JSON body alone is not success: a parsed error body with a non-200 status still
            // goes to the failure callback.
            if (request.responseCode == 200)
            {
                if (successfullyExecutedCallback != null)
                {
                    successfullyExecutedCallback(obj);
                }
            }
            else if (badRequestCallback != null)
            {
                badRequestCallback(request.responseCode);
            }
        }
    }

    /// <summary>
    /// Posts the battle score using the identity and snapshot captured at start.
    /// </summary>
    public void SendEventBattleResults(int zombiesKilled)
    {
        // A reward is owed for this event if one was already pending or if any zombie was killed.
        // For example, zero kills with no pending reward leaves the int.MaxValue sentinel in
        // place.
        if (eventIdForGiveReward < int.MaxValue || zombiesKilled > 0)
        {
            eventIdForGiveReward = EventData.CurrentEventId;
        }

        // Guards against posting without a prior start. Seq is then 0.
        if (startMe == null)
        {
            startMe = new MeTemplate();
        }

        var command = new CommandTemplate
        {
            Cmd = "post",
            Auth = new Auth
            {
                Id = startLocalPlayerId,
                Token = authenticationToken
            },
            Data = new Data
            {
                Nick = startLocalPlayerAlias,
                Seq = startMe.Attempt,
                Score = zombiesKilled,
                Deck = GetBattleDeckInfo()
            }
        };

        // The reply refreshes the cache only while the player is still signed in. The token is
        // cleared either way.
        Action<JObject> onSuccess = delegate (JObject jObj)
        {
            if (gameCenter.IsAuthenticated)
            {
                JToken savedValueConteiner;
                if (jObj.TryGetValue("globalKills", out savedValueConteiner))
                    GlobalKills = savedValueConteiner.ToObject<int>();

                if (jObj.TryGetValue("top", out savedValueConteiner))
                    Top = savedValueConteiner.ToObject<TopListPlayer[]>();

                if (jObj.TryGetValue("position", out savedValueConteiner))
                    CurrentPlayerTopPosition = savedValueConteiner.ToObject<int>();

                if (jObj.TryGetValue("me", out savedValueConteiner))
                    Me = savedValueConteiner.ToObject<MeTemplate>();

                if (jObj.TryGetValue("users", out savedValueConteiner))
                    TotalUsers = savedValueConteiner.ToObject<int>();
            }

            authenticationToken = string.Empty;
            ResultsSuccessfullySended();
        };
        Action<long> onFail = delegate (long responseCode)
        {
            ShowErrorNativeAlert(responseCode);
            ResultsSendFail();
        };

        Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onFail));
    }

    /// <summary>
    /// Starting is allowed only while the event is Active and the player is signed in. The result
    /// arrives asynchronously through OnVerificationSignatureGenerated.
    /// </summary>
    public void RequestStartEventBattle()
    {
        if (EventData.EventState != WeeklyEventData.EventStates.Active || !gameCenter.IsAuthenticated)
        {
            Debug.LogWarning("Invalid try start event battle.");
            return;
        }

        gameCenter.IdentityVerificationSignatureGeneratedIos += OnVerificationSignatureGenerated;
        gameCenter.GenerateIdentityVerificationSignature();
    }

    /// <summary>
    /// Unsubscribes first so that each signature request triggers at most one "start" command.
    /// </summary>
    private void OnVerificationSignatureGenerated(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp)
    {
        gameCenter.IdentityVerificationSignatureGeneratedIos -= OnVerificationSignatureGenerated;

        // Me is created even when signing failed, so later reads of Me.Attempt do not hit null.
        Me = Me ?? new MeTemplate();

        if (!success)
        {
            Debug.LogError("IdentityVerificationSignature error");
            return;
        }

        var command = new CommandTemplate
        {
            Cmd = "start",
            Auth = new Auth
            {
                Id = gameCenter.LocalPlayerId,
                Url = publicKeyUrl,
                Sig = signatureBase64,
                Slt = saltBase64,
                Ts = timestamp,
                Bid = Bid
            },
            Data = new Data
            {
                Seq = Me.Attempt
            }
        };

        // The clone is taken before the local increment, so "post" and the free-attempt check use
        // the attempt count as it was at start. The shallow copy is independent because all
        // properties are ints or nullable ints.
        startMe = Me.GetClone();
        startLocalPlayerAlias = gameCenter.LocalPlayerAlias;
        startLocalPlayerId = gameCenter.LocalPlayerId;

        Action<JObject> onSuccess = delegate (JObject jObject)
        {
            JToken savedValueConteiner;
            if (jObject.TryGetValue("token", out savedValueConteiner))
                authenticationToken = savedValueConteiner.ToObject<string>();

            // For example, with FreeAttempts 3, a start at attempt 2 reports true and a start at
            // attempt 3 reports false.
            StartEventBattleAuthorized(startMe.Attempt < EventData.FreeAttempts);

            if (gameCenter.IsAuthenticated)
            {
                //Local increment.
                Me.Attempt++;
                Debug.LogFormat("<color=purple>Attempts incremented after start request. Current value = {0}</color>", Me.Attempt);
            }
        };
        // A 400 refreshes Me from the server instead of alerting. Every failure still raises
        // StartEventBattleAuthorizeFail.
        Action<long> onFail = delegate (long responseCode)
        {
            if (responseCode == 400)
            {
                RequestMe(true);
            }
            else
            {
                ShowErrorNativeAlert(responseCode);
            }

            StartEventBattleAuthorizeFail();
        };

        Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onFail));
    }

    /// <summary>
    /// Uses the same condition as NeedShowRewardMenu. When no reward is owed, nothing happens and
    /// no event fires.
    /// </summary>
    public void RequestReward()
    {
        if ((EventData.EventState != WeeklyEventData.EventStates.Active 
                && EventData.EventState != WeeklyEventData.EventStates.RewardWaiting
                && eventIdForGiveReward == EventData.CurrentEventId)
            || eventIdForGiveReward < EventData.CurrentEventId)
        {
            gameCenter.IdentityVerificationSignatureGeneratedIos += OnRewardVerificationSignatureGenerated;
            gameCenter.GenerateIdentityVerificationSignature();
        }
    }

    /// <summary>
    /// Like the start handler, this is a one-shot subscription. It sends the owed event id, not the
    /// current one.
    /// </summary>
    private void OnRewardVerificationSignatureGenerated(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp)
    {
        gameCenter.IdentityVerificationSignatureGeneratedIos -= OnRewardVerificationSignatureGenerated;

        if (!success)
        {
            Debug.LogError("IdentityVerificationSignature error");
            return;
        }

        var command = new CommandTemplate
        {
            Cmd = "reward",
            Auth = new Auth
            {
                Id = gameCenter.LocalPlayerId,
                Url = publicKeyUrl,
                Sig = signatureBase64,
                Slt = saltBase64,
                Ts = timestamp,
                Bid = Bid
            },
            Data = new Data
            {
                EventId = eventIdForGiveReward
            }
        };

        // A reply without "position" fires nothing. eventIdForGiveReward stays set until
        // WeeklyEventRewardClaimed.
        Action<JObject> onSuccess = delegate (JObject jObject)
        {
            JToken savedValueConteiner;
            if (jObject.TryGetValue("position", out savedValueConteiner))
                GiveRewardForParticipationInEvent(savedValueConteiner.ToObject<int>());
        };
        Action<long> onFail = delegate (long responseCode)
        {
            ShowErrorNativeAlert(responseCode);
            CloseWeeklyEventMenu();
        };

        Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onFail));
    }

    /// <summary>
    /// Skipped during preparation or while signed out. Otherwise, without force, it is skipped
    /// while the cooldown since the last success has not elapsed. With a 5-minute cooldown, a call
    /// 3 minutes after the last success does nothing.
    /// </summary>
    private void RequestTop(bool force)
    {
        if (EventData.EventState == WeeklyEventData.EventStates.Preparation
                || !gameCenter.IsAuthenticated
                || ConfigAndDateLoader.Instance.NTPBasedDate - lastTopRequestDateTime < WebConfigParams.Instance.WeeklyEventsTopRequestCooldown && !force)
        {
            return;
        }

        var command = new CommandTemplate
        {
            Cmd = "top",
            Data = new Data
            {
                Id = gameCenter.LocalPlayerId
            }
        };

        Action<JObject> onSuccess = delegate (JObject jObject)
        {
            if (gameCenter.IsAuthenticated)
            {
                JToken savedValueConteiner;
                if (jObject.TryGetValue("top", out savedValueConteiner))
                    Top = savedValueConteiner.ToObject<TopListPlayer[]>();

                if (jObject.TryGetValue("position", out savedValueConteiner))
                    CurrentPlayerTopPosition = savedValueConteiner.ToObject<int>();

                if (jObject.TryGetValue("globalKills", out savedValueConteiner))
                    GlobalKills = savedValueConteiner.ToObject<int>();

                if (jObject.TryGetValue("users", out savedValueConteiner))
                    TotalUsers = savedValueConteiner.ToObject<int>();

                TopUpdated();

                // The cooldown timer advances only on a successful, signed-in reply, so failures
                // can be retried at once.
                lastTopRequestDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;
            }
        };
        Action<long> onFail = delegate (long responseCode)
        {
            ShowErrorNativeAlert(responseCode);
        };

        Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onFail));
    }

    /// <summary>
    /// Without force this never sends, so "me" is fetched only on a first leaderboard request or
    /// after a start 400.
    /// </summary>
    private void RequestMe(bool force)
    {
        if (EventData.EventState == WeeklyEventData.EventStates.Preparation
                || !gameCenter.IsAuthenticated
                || !force)
        {
            return;
        }

        var command = new CommandTemplate
        {
            Cmd = "me", 
            Data = new Data
            {
                Id = gameCenter.LocalPlayerId
            }
        };

        Action<JObject> onSuccess = delegate (JObject jObject)
        {
            if (gameCenter.IsAuthenticated)
            {
                JToken savedValueConteiner;
                if (jObject.TryGetValue("me", out savedValueConteiner))
                {
                    Me = savedValueConteiner.ToObject<MeTemplate>();
                }

                MeUpdated();
            }
        };
        // A 404 resets Me to a blank record instead of alerting.
        Action<long> onFail = delegate (long responseCode)
        {
            if (responseCode == 404)
            {
                //No participant found with given ID.
                Me = new MeTemplate();
            }
            else
            {
                ShowErrorNativeAlert(responseCode);
            }
        };

        Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onFail));
    }

    /// <summary>
    /// Leaderboard row. Required.Always makes deserialisation throw if any of the four keys is
    /// absent.
    /// </summary>
    public class TopListPlayer
    {
        public TopListPlayer() { }

        [JsonProperty("score", Required = Required.Always)]
        public int Score { get; set; }

        [JsonProperty("nick", Required = Required.Always)]
        public string Nick { get; set; }

        [JsonProperty("best", Required = Required.Always)]
        public int Best { get; set; }

        [JsonProperty("deck", Required = Required.Always)]
        public int[] Deck { get; set; }
    }

    /// <summary>
    /// The player's own record. Only "attempt" is required, and best and total may be missing or
    /// null.
    /// </summary>
    public class MeTemplate
    {
        public MeTemplate() { }

        [JsonProperty("attempt", Required = Required.Always)]
        public int Attempt { get; set; }

        [JsonProperty("best")]
        public int? Best { get; set; }

        [JsonProperty("total")]
        public int? Total { get; set; }

        public MeTemplate GetClone()
        {
            return (MeTemplate)MemberwiseClone();
        }
    }

    /// <summary>
    /// Request envelope for every command. Non-production builds attach a fixed array chosen by the
    /// current event state, and states not listed leave it null.
    /// </summary>
    public class CommandTemplate
    {
        public CommandTemplate()
        {
            if (!Game.IsProduction)
            {
                switch (WeeklyEventManager.Instance.EventData.EventState)
                {
                    case WeeklyEventData.EventStates.Inactive:
                        OverrideEventDuration = new[] { 7, 23, 59, 1, 0, 0, 7, 23, 59 };
                        break;
                    case WeeklyEventData.EventStates.Preparation:
                        OverrideEventDuration = new[] { 7, 23, 59, 7, 23, 59, 1, 0, 0 };
                        break;
                    case WeeklyEventData.EventStates.Active:
                    case WeeklyEventData.EventStates.RewardWaiting:
                        OverrideEventDuration = new[] { 1, 0, 0, 7, 23, 59, 7, 23, 59 };
                        break;
                }
            }

            // Version is set on every command, whatever the build.
            Version = WeeklyEventVersion;
        }

        [JsonProperty("cmd")]
        public string Cmd { get; set; }

        [JsonProperty("auth")]
        public Auth Auth { get; set; }

        [JsonProperty("data")]
        public Data Data { get; set; }

        [JsonProperty("ver")]
        public int Version { get; set; }

        [JsonProperty("overrideEventDuration")]
        public int[] OverrideEventDuration { get; private set; }

        [JsonProperty("fakeError")]
        public int? FakeError { get; private set; }
    }

    /// <summary>
    /// Identity block. The start and reward commands fill the signature fields. The post command
    /// sends only the id and token.
    /// </summary>
    public class Auth
    {
        public Auth() { }

        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        [JsonProperty("bid")]
        public string Bid { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("sig")]
        public string Sig { get; set; }

        [JsonProperty("slt")]
        public string Slt { get; set; }

        /// <summary>
        /// Nullable, so the timestamp is omitted when unset.
        /// </summary>
        [JsonProperty("ts")]
        public ulong? Ts { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>
    /// Payload fields are all nullable or reference types, so each command serialises only what it
    /// sets.
    /// </summary>
    public class Data
    {
        public Data() { }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("seq")]
        public int? Seq { get; set; }

        [JsonProperty("nick")]
        public string Nick { get; set; }

        [JsonProperty("score")]
        public int? Score { get; set; }

        [JsonProperty("deck")]
        public int[] Deck { get; set; }

        [JsonProperty("eventId")]
        public int? EventId { get; set; }
    }

    /// <summary>
    /// The position passed is the one returned by the reward command.
    /// </summary>
    public delegate void EventReward(int position);
}
