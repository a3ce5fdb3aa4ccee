/*
 * Battle-side checks run against the shared game. Each fact builds GameObjects on the host and
 * drives them through trigger calls or Host frames. It reads the outcome from component state or
 * from the log lines that LogLines.During captures. Several facts change global state (mission,
 * platform, screen dpi, clock, save data) and set it back or to fixed values at the end, so later
 * facts in the collection start from a known state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Being in the Game collection gives these facts the one GameFixture, and xunit does not run them
/// in parallel with the other classes in the collection, so the global state they touch is not
/// raced.
/// </summary>
[Collection("Game")]
public class BattleTests
{
    /// <summary>
    /// Taking the fixture makes xunit start the game before the first fact; the instance itself is
    /// not needed.
    /// </summary>
    public BattleTests(GameFixture fixture) { }

    /// <summary>
    /// Builds a unit of the given type and hit points with its collider on a child Hitbox object;
    /// the fact triggers on that child collider and reads the damage from the unit.
    /// </summary>
    static (CommonUnitBehaviour unit, Collider hitbox) Unit(UnitType type, float hitPoints, bool disintegrated = false)
    {
        var unit = new GameObject("Unit").AddComponent<CommonUnitBehaviour>();
        unit.Type = type;
        unit.HitPoints = hitPoints;
        unit.Disintegrated = disintegrated;
        var hitbox = new GameObject("Hitbox");
        hitbox.transform.SetParent(unit.transform);
        return (unit, hitbox.AddComponent<Collider>());
    }

    [Fact]
    public void BumperDamagesAUnitItTouchesButNotBasesDeadOrDisintegratedOnes()
    {
        var truck = new GameObject("Truck");
        truck.AddComponent<BanditTruckBumper>();
        var bumper = truck.AddComponent<Collider>();

        // A living ordinary unit loses exactly CarBumper.GetDamageForTarget(unit) from its 300
        // points, and the attack is logged as a critical melee hit that goes past shields.
        var (unit, hitbox) = Unit(UnitType.Unit, 300f);
        var lines = LogLines.During(() => Host.TriggerEnter(bumper, hitbox));
        Assert.Equal(300f - CarBumper.GetDamageForTarget(unit), unit.HitPoints);
        Assert.Contains(lines, l => l.StartsWith("AttackManager.DoAttack Unit") && l.Contains("Melee [Critical, DamagePastShield]"));

        // A base, a unit already at 0 hit points and a disintegrated unit are each touched in
        // turn; none may log an attack or lose hit points.
        foreach (var (spared, sparedHitbox) in new[] { Unit(UnitType.Base, 300f), Unit(UnitType.Unit, 0f), Unit(UnitType.Unit, 300f, true) })
        {
            float hitPoints = spared.HitPoints;
            Assert.DoesNotContain(LogLines.During(() => Host.TriggerEnter(bumper, sparedHitbox)), l => l.StartsWith("AttackManager"));
            Assert.Equal(hitPoints, spared.HitPoints);
        }
    }

    [Fact]
    public void ExtraCarIsPlacedFromItsPrefabWithItsVanOpenedWhenTheMissionListsIt()
    {
        var missions = MissionsStorage.Instance.Missions;
        var before = GameController.Settings.Mission;
        var prefab = new GameObject("Van");
        prefab.AddComponent<Van>();
        // Place sets the mission and builds a fresh ExtraCarsManager whose prefab list gets the
        // test Van. It runs one frame so the manager places its cars, then destroys it. Keeping
        // only the "Van " lines means each call reports just that mission's placements.
        List<string> Place(MissionInfo mission) => LogLines.During(() =>
        {
            GameController.Settings.Mission = mission;
            var manager = new GameObject("ExtraCars").AddComponent<ExtraCarsManager>();
            manager.Wired<PrefabsHolder>("extraCarsPrefab").Wired<List<GameObject>>("prefabs").Add(prefab);
            Host.RunFrame();
            UnityEngine.Object.Destroy(manager.gameObject);
        }).Where(l => l.StartsWith("Van ")).ToList();

        // Mission 2 lists Van1 at (12, 0, 4), not yet opened. Mission 3 lists Van2, which shows as
        // opened once its name is in mission 3's OpenedCars. Mission 1 lists no car.
        Assert.Equal(new[] { "Van Van1 at (12.0, 0.0, 4.0) of mission 2, opened: False" }, Place(missions[2]));
        var opened = MissionsStorage.Instance.GetMissionData(3, true).OpenedCars;
        opened.Add("Van2");
        Assert.Equal(new[] { "Van Van2 at (20.0, 0.0, -3.0) of mission 3, opened: True" }, Place(missions[3]));
        // Removing Van2 and restoring the mission afterwards leaves the shared save and settings
        // as the other facts expect.
        opened.Remove("Van2");
        Assert.Empty(Place(missions[1]));
        GameController.Settings.Mission = before;
    }

    [Fact]
    public void EventsHubRaisesEachEventToItsSubscribers()
    {
        // Each handler appends a tagged string, so the final list checks both that every Raise
        // call reaches its own event and the order of the calls. EnteredInClickableZone is
        // expected to raise AppearedOnBattlefield.
        var hub = Events.Instance;
        var unit = new GameObject("Unit").AddComponent<CommonUnitBehaviour>();
        var got = new List<string>();
        Action<CommonUnitBehaviour> killed = u => got.Add("killed " + u.name);
        Action barrel = () => got.Add("barrel");
        Action<int> water = n => got.Add("water " + n), start = n => got.Add("start " + n), noise = n => got.Add("noise " + n);
        Action<CreatureTemplate.CreatureType> hired = t => got.Add("hired " + t), action = t => got.Add("action " + t), registered = t => got.Add("registered " + t);
        Action changing = () => got.Add("changing"), changed = () => got.Add("changed"), finalWave = () => got.Add("final");
        Action<CommonBehaviour> appeared = b => got.Add("appeared " + b.name);
        hub.UnitKilled += killed; hub.UnitKilledByBarrel += barrel; hub.GeneratedWater += water; hub.UnitHired += hired;
        hub.ActionHired += action; hub.BattleStart += start; hub.BattleNoise += noise; hub.TutorialUIActiveChanging += changing;
        hub.TutorialUIActiveChanged += changed; hub.UnitRegisted += registered; hub.AppearedOnBattlefield += appeared; hub.FinalWaveBegin += finalWave;

        hub.RaiseUnitKilled(unit); hub.RaiseUnitKilledByBarrel(); hub.RaiseGeneratedWater(3);
        hub.RaiseUnitHired(CreatureTemplate.CreatureType.Medic); hub.RaiseActionHired(CreatureTemplate.CreatureType.Molotov);
        hub.RaiseBattleStart(2); hub.RaiseBattleNoise(7); hub.RaiseTutorialUIActiveChanging(); hub.RaiseTutorialUIActiveChanged();
        hub.RaiseUnitRegisted(CreatureTemplate.CreatureType.Sniper); hub.EnteredInClickableZone(unit); hub.RaiseFinalWaveBegin();

        Assert.Equal(new[] { "killed Unit", "barrel", "water 3", "hired Medic", "action Molotov", "start 2", "noise 7",
            "changing", "changed", "registered Sniper", "appeared Unit", "final" }, got);
        // Events.Instance is shared, so handlers left on it would keep writing into this fact's
        // list during later facts.
        hub.UnitKilled -= killed; hub.UnitKilledByBarrel -= barrel; hub.GeneratedWater -= water; hub.UnitHired -= hired;
        hub.ActionHired -= action; hub.BattleStart -= start; hub.BattleNoise -= noise; hub.TutorialUIActiveChanging -= changing;
        hub.TutorialUIActiveChanged -= changed; hub.UnitRegisted -= registered; hub.AppearedOnBattlefield -= appeared; hub.FinalWaveBegin -= finalWave;
    }

    [Fact]
    public void TargetingInfoIsPerTypeWithEmptyForOthers()
    {
        // A type registered with AddUnitTargetingInfo gives back that same object; an unregistered
        // type (None) gives the shared UnitTargetingInfo.Empty rather than null.
        var info = new UnitTargetingInfo();
        DataReader.GetInstance().AddUnitTargetingInfo(CreatureTemplate.CreatureType.Mechanic, info);
        Assert.Same(info, DataReader.GetInstance().GetUnitTargetingInfo(CreatureTemplate.CreatureType.Mechanic));
        Assert.Same(UnitTargetingInfo.Empty, DataReader.GetInstance().GetUnitTargetingInfo(CreatureTemplate.CreatureType.None));
    }

    [Fact]
    public void LootPackAnimationEventsRaiseTheirEvents()
    {
        var loot = new GameObject("LootPack").AddComponent<LootPackEvents>();
        var got = new List<string>();
        loot.FadeBegan += () => got.Add("fade");
        loot.ItemEffectAppearance += () => got.Add("effect");
        loot.ItemAppearance += () => got.Add("item");
        // OnFadeIcon is not public, so reflection calls it.
        typeof(LootPackEvents).GetMethod("OnFadeIcon", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loot, null);
        loot.OnItemEffectAppearance();
        loot.OnItemAppearance();
        Assert.Equal(new[] { "fade", "effect", "item" }, got);
        UnityEngine.Object.Destroy(loot.gameObject);
    }

    [Fact]
    public void DpiFollowsTheEditorOverrideThenTheScreenThenThePlatform()
    {
        // DpiManager.DPI takes the editor override only while isEditor is true, then a nonzero
        // Screen.dpi. With dpi 0 it takes a platform default: 163 on Android, 96 on the Linux
        // player.
        var manager = new GameObject("Dpi").AddComponent<DpiManager>();
        manager.EditorDPIOverride = 200;
        Application.isEditor = true;
        Assert.Equal(200f, DpiManager.DPI);
        Application.isEditor = false;
        Screen.dpi = 300;
        Assert.Equal(300f, DpiManager.DPI);
        Screen.dpi = 0;
        Application.platform = RuntimePlatform.Android;
        Assert.Equal(163f, DpiManager.DPI);
        Application.platform = RuntimePlatform.LinuxPlayer;
        Assert.Equal(96f, DpiManager.DPI);
        // Screen.dpi goes back to 96 and the manager is destroyed, and a frame is run so the
        // destruction takes effect before later facts.
        Screen.dpi = 96;
        UnityEngine.Object.Destroy(manager.gameObject);
        Host.RunFrame();
    }

    [Fact]
    public void DeeplinkOpensOnlyOnIos()
    {
        // The host runs as LinuxPlayer, so the deep link is refused with an exception naming the
        // platform.
        var deeplinks = DeeplinksManager.Instance;
        Assert.False(deeplinks.CanOpenDeadahead);
        var error = Assert.Throws<Exception>(deeplinks.OpenDeadahead);
        Assert.Equal("DeeplinksManager.OpenDeadahead() unavailable on: LinuxPlayer", error.Message);

        // On iPhone the link opens: analytics logs open_da first, then the URL goes to
        // Application.OpenURL. The finally puts the platform back even if an assertion fails.
        Application.platform = RuntimePlatform.IPhonePlayer;
        try
        {
            Assert.True(deeplinks.CanOpenDeadahead);
            Assert.Equal(new[] { "Analytics: open_da", "Application.OpenURL: " + PlatformConstants.DeeplinkDA },
                LogLines.During(deeplinks.OpenDeadahead));
        }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
    }

    [Fact]
    public void LocalDateNeverGoesBack()
    {
        // Turning the NTP clock back two hours must not move LocalDate below its earlier value,
        // and the time remaining until before + 1 h stays exactly one hour.
        var before = TimeManager.Instance.LocalDate;
        Ntp.NtpClock.Advance(TimeSpan.FromHours(-2));
        try
        {
            Assert.Equal(before, TimeManager.Instance.LocalDate);
            Assert.Equal(TimeSpan.FromHours(1), TimeManager.Instance.GetTimeRemainingUntil(before.AddHours(1)));
        }
        finally { Ntp.NtpClock.Advance(TimeSpan.FromHours(2)); }
        // With the clock restored, one more minute must carry LocalDate past the held value again.
        Ntp.NtpClock.Advance(TimeSpan.FromMinutes(1));
        Assert.True(TimeManager.Instance.LocalDate > before);
    }

    [Fact]
    public void DropManagerPicksByWeight()
    {
        // Weights 1 and 3 should give index 0 about a quarter of 8000 draws (about 2000), accepted
        // between 0.22 and 0.28. With count 0 the result is the default 0 rather than an item,
        // which would be at least 5. With all weights 0 the last index, 2, is picked.
        var weights = new[] { 1, 3 };
        var picks = Enumerable.Range(0, 8000).Select(i => DropManager.GenerateDrop(2, n => n, n => weights[n])).ToList();
        Assert.InRange(picks.Count(p => p == 0) / 8000.0, 0.22, 0.28);
        Assert.Equal(0, DropManager.GenerateDrop<int>(0, n => n + 5, n => 1));
        Assert.Equal(2, DropManager.GenerateDrop(3, n => n, n => 0));
    }
}
