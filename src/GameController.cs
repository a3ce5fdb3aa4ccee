using System;
using UnityEngine;

/// <summary>
/// The battle scene's controller: created by MapController.LoadBattle for Settings.Mission, it
/// counts the kills and returns to the map on ExitFromBattle.
/// </summary>
public class GameController : SceneController
{
    public class BattleSettings
    {
        public MissionInfo Mission { get; set; }
    }

    private static readonly BattleSettings settings = new BattleSettings();

    [SerializeField] private CameraController cameraController;

    public static GameController Instance { get; private set; }

    public static BattleSettings Settings
    {
        get { return settings; }
    }

    public CameraController CameraController
    {
        get { return cameraController; }
    }

    private void Awake()
    {
        Instance = this;
        MenuManager.Instance.ZombiesCounter.ZombiesKilled = 0;
        Events.Instance.UnitKilled += OnUnitKilled;
    }

    private void OnDestroy()
    {
        Events.Instance.UnitKilled -= OnUnitKilled;
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnUnitKilled(CommonUnitBehaviour unit)
    {
        MenuManager.Instance.ZombiesCounter.ZombiesKilled++;
    }

    /// <summary>
    /// Ends the battle and shows the map again; onExited runs once the map is back.
    /// </summary>
    public void ExitFromBattle(bool isWin, bool toMap, Action onExited)
    {
        Destroy(gameObject);
        Game.Instance.SceneController = MapController.Instance;
        MapController.Instance.gameObject.SetActive(true);
        if (onExited != null)
        {
            onExited();
        }
    }
}
