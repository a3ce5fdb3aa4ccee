/*
 * Starts the game from a single MonoBehaviour, and the order of Awake's steps matters. Singletons
 * are initialized first, then the config is read, then the save is loaded. Discount handlers are
 * attached before Load runs. Each frame, Update ticks the NTP-based date and the spin restore, and
 * quitting saves once more.
 */
using System;
using SaveGame;
using UnityEngine;

/// <summary>
/// The game's start object: creates and inits the singletons, hands the shipped config to the
/// readers, loads the save into the saveables, writes it back and ticks the NTP-based date.
/// </summary>
public class Game : MonoBehaviour
{
    private static string environment;
    private SceneController sceneController;

    public static Game Instance { get; private set; }

    /// <summary>
    /// The build's environment, shipped in Resources/environment.txt.
    /// </summary>
    private static string Environment
    {
        // The value is loaded on first use and cached. Trim removes stray whitespace or newlines,
        // so the exact string comparisons below match.
        get { return environment ?? (environment = Resources.Load<TextAsset>("environment").text.Trim()); }
    }

    public static bool IsProduction
    {
        get { return Environment == "Production"; }
    }

    public static bool IsProductionTesting
    {
        get { return Environment == "ProductionTesting"; }
    }

    public static bool IsDevelopment
    {
        get { return Environment == "Development"; }
    }

    public event Action<SceneController> SceneControllerChanged = (c) => { };

    public SceneController SceneController
    {
        get { return sceneController; }
        // value must not be null, because its name is logged before SceneControllerChanged is
        // raised.
        set
        {
            sceneController = value;
            Debug.Log("Game: scene " + value.name);
            SceneControllerChanged(value);
        }
    }

    public FlyingRewardAnimator FlyingRewardAnimator { get; private set; }

    private void Awake()
    {
        Instance = this;
        Debug.Log("Game: start, environment " + Environment);
        FlyingRewardAnimator = new FlyingRewardAnimator();
        gameObject.AddComponent<MenuManager>();

        MoneyManager.Instance.Init();
        TimeBoxes.Instance.Init();
        RouletteManager.Instance.Init();
        DiscountsManager.Instance.Init();
        WeeklyEventManager.Instance.Init();
        // FbEvents subscribes to FbLogin's init first: the SDK may call back inside FB.Init.
        FbEvents.Instance.Init();
        FbLogin.Instance.Init();
        BadgeBarShowingController.Instance.Init();
        Debug.Log("Game: singletons initialized");

        // The config is read before the save is loaded, so saveables restore their state with
        // config values such as BusManager.MaxLevel already set.
        ConfigAndDateLoader.Instance.Load(Resources.Load<TextAsset>("config").text, new CommonReader[]
        {
            WebConfigParams.Instance, UnitsManager.Instance, BusManager.Instance, Shop.Instance,
            RankStorage.Instance, MissionsStorage.Instance, TimeBoxes.Instance, RouletteManager.Instance,
            DiscountsManager.Instance, WeeklyEventManager.Instance, WeeklyEventManager.EventRewards,
            BattleItemUpgradeManager.Instance, TipsManager.Instance,
        });

        var saveGame = SaveGameService.Instance;
        foreach (var saveable in new ISaveable[]
        {
            TimeManager.Instance, MoneyManager.Instance, Shop.Instance, UnitsManager.Instance,
            UnitUpgradeManager.Instance, BusManager.Instance, RankStorage.Instance, MissionsStorage.Instance,
            TimeBoxes.Instance, RouletteManager.Instance, DiscountsManager.Instance, WeeklyEventManager.Instance,
            BattleItemUpgradeManager.Instance, BadgeBarShowingController.Instance, TilesStorage.Instance,
        })
        {
            saveGame.Register(saveable);
        }
        // Discounts are recomputed after each save load and whenever the date moves a second or
        // more. Both hooks are attached before Load, so the first load already triggers them.
        saveGame.Loaded += DiscountsManager.Instance.ProcessDiscounts;
        ConfigAndDateLoader.Instance.NTPDateChanged += date => DiscountsManager.Instance.ProcessDiscounts();
        saveGame.Load();
        // Saving right after loading writes the loaded or default state back at once, for example
        // bus level 1 on a new game.
        saveGame.Save();

        // The map is created last, once config and save are in place.
        SceneController = new GameObject("Map").AddComponent<MapController>();
    }

    private void Update()
    {
        ConfigAndDateLoader.Instance.UpdateDate();
        MoneyManager.Instance.GetRestoreCurrency(InGameCurrencies.Spins).TryClaim();
    }

    private void OnApplicationQuit()
    {
        SaveGameService.Instance.Save();
    }
}
