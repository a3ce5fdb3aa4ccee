using UnityEngine;

/// <summary>
/// The map scene's controller. A battle hides the map until GameController.ExitFromBattle shows
/// it again; coming back from the weekly event's battle reopens its leaderboard. The map shows the
/// weekly event's waiting indicator.
/// </summary>
public class MapController : SceneController
{
    [SerializeField] private SpriteHolder spriteHolderMissionIcons;
    [SerializeField] private WeeklyEventWaitingIndicatorController weeklyEventWaitingIndicator;

    private readonly UnitUpgradeBalloonController unitUpgradeBalloonController = new UnitUpgradeBalloonController();

    public static MapController Instance { get; private set; }

    public UnitUpgradeBalloonController UnitUpgradeBalloonController
    {
        get { return unitUpgradeBalloonController; }
    }

    public SpriteHolder SpriteHolderMissionIcons
    {
        get { return spriteHolderMissionIcons; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        if (WeeklyEventManager.Instance.NeedShowLeaderboardMenu)
        {
            MenuManager.Instance.Present<WeeklyEventMenu>();
        }
    }

    public void LoadBattle(MissionInfo missionInfo)
    {
        Debug.Log("MapController.LoadBattle: mission " + missionInfo.Id);
        GameController.Settings.Mission = missionInfo;
        gameObject.SetActive(false);
        Game.Instance.SceneController = new GameObject("GameController").AddComponent<GameController>();
    }
}

/// <summary>
/// Tutorial hint on the team menu: a balloon on each human person not yet upgraded.
/// </summary>
public class UnitUpgradeBalloonController
{
    public bool NeedUpgradeBalloonForHumanPerson(CreatureTemplate.CreatureType unitId)
    {
        if (!UnitsManager.IsHumanPerson(unitId))
        {
            return false;
        }
        var record = UnitUpgradeManager.Instance.GetRecord(unitId);
        return record == null || record.CurrentRank == 0;
    }
}
