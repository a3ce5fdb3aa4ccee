/*
 * Exercises the roulette feature through the shared "Game" fixture. The tests cover reward draws
 * and their config weights, the mapping from wheel rotation to the segment under the pointer,
 * ad-spin attempts restored on the NTP clock, save and restore, the lighting modes of the lamps,
 * and the drag-driven lever. Wheels and levers are built as bare GameObjects, and private wiring
 * is reached through Wired. Time passes only through NtpClock.Advance and the Host frame helpers,
 * and each test destroys what it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("Game")]
public class RouletteTests
{
    /// <summary>
    /// These shortcuts read live singletons, so tests in the collection share and change the same
    /// manager, config and wallet.
    /// </summary>
    static RouletteManager Manager => RouletteManager.Instance;
    static string ConfigText => Resources.Load<TextAsset>("config").text;
    static int Coins => MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins);

    public RouletteTests(GameFixture fixture) { }

    /// <summary>
    /// Without rewards the wheel only has rotation, which is all the segment tests need; reward and
    /// lighting tests also need the rewards and lamps created here.
    /// </summary>
    static RouletteController NewWheel(bool withRewards = true)
    {
        var wheel = new GameObject("Roulette").AddComponent<RouletteController>();
        if (withRewards)
        {
            wheel.CreateRewards(Manager.GetRewards());
            wheel.CreateLamps();
        }
        return wheel;
    }

    [Fact]
    public void DrawnRewardStopsUnderThePointer()
    {
        var wheel = NewWheel(false);
        var drawn = new HashSet<int>();
        // Draws repeat until all 12 reward IDs have been seen, with a cap of 2000 draws so an
        // unlucky sequence still ends.
        for (int i = 0; i < 2000 && drawn.Count < 12; i++)
        {
            Manager.SelectNextReward();
            // The argument cycles through 0 to 4 so each reward is checked at several destination
            // angles.
            wheel.SetRotation(Manager.GetDestinationAngleForNextReward(i % 5));
            // Reward IDs run from 1 to 12 while segments run from 0 to 11, so reward N must stop
            // in segment N-1.
            Assert.Equal(Manager.NextWinRewardID - 1, wheel.GetCurrentSegment());
            drawn.Add(Manager.NextWinRewardID);
        }
        Assert.Equal(12, drawn.Count);
        UnityEngine.Object.Destroy(wheel.gameObject);
    }

    [Fact]
    public void SelectNextRewardDrawsByWeight()
    {
        var config = JObject.Parse(ConfigText);
        var weights = Enumerable.Range(1, 12).Select(id => (double)config["rouletteReward_" + id]["Weight"]).ToArray();
        // The array has 13 slots so it can be indexed directly by reward IDs 1 to 12; slot 0 stays
        // unused.
        var counts = new int[13];
        const int draws = 20000;
        for (int i = 0; i < draws; i++)
        {
            Manager.SelectNextReward();
            counts[Manager.NextWinRewardID]++;
        }
        for (int id = 1; id <= 12; id++)
            Assert.InRange(counts[id] / (double)draws, weights[id - 1] / weights.Sum() - 0.012, weights[id - 1] / weights.Sum() + 0.012);
    }

    [Fact]
    public void SegmentFollowsTheRotation()
    {
        var wheel = NewWheel(false);
        wheel.ResetRotation();
        // The asserted values fit counting 30-degree segments back from 360: at 100 degrees,
        // (360-100)/30 = 8.67 gives segment 8, and 719 normalizes to 359, giving 1/30, which is
        // segment 0.
        Assert.Equal(11, wheel.GetCurrentSegment());
        wheel.SetRotation(100f);
        Assert.Equal(8, wheel.GetCurrentSegment());
        wheel.SetRotation(360f + 359f);
        Assert.Equal(0, wheel.GetCurrentSegment());
        // A stop at a whole turn is in segment 0; a clockwise (negative) turn counts from 360.
        wheel.SetRotation(720f);
        Assert.Equal(0, wheel.GetCurrentSegment());
        wheel.SetRotation(-30f);
        // Rotation is normalized into 0 to 360, so -30 becomes 330, and (360-330)/30 = 1 gives
        // segment 1.
        Assert.Equal(330f, wheel.SegmentsRotation);
        Assert.Equal(1, wheel.GetCurrentSegment());
        UnityEngine.Object.Destroy(wheel.gameObject);
    }

    [Fact]
    public void AdSpinsComeBackAllAtOnceAfterTheCooldownFromTheFirst()
    {
        var config = JObject.Parse(ConfigText);
        int max = (int)config["Roulette_Video_Attempts"];
        var cooldown = TimeUtils.ParseInvariant((string)config["Roulette_Video_RestoreCooldown"]);
        // Two attempts are used one hour apart. One minute before the cooldown measured from the
        // first use, neither has returned.
        Manager.IncrementVideoAttempts();
        Ntp.NtpClock.Advance(TimeSpan.FromHours(1));
        Manager.IncrementVideoAttempts();
        Ntp.NtpClock.Advance(cooldown - TimeSpan.FromHours(1) - TimeSpan.FromMinutes(1));
        Host.RunFrame();
        Assert.Equal(max - 2, Manager.AvailableAttempts);

        // The final minute completes the cooldown from the first use, and both attempts return
        // together even though the second was used an hour later.
        Ntp.NtpClock.Advance(TimeSpan.FromMinutes(1));
        Host.RunFrame();
        Assert.Equal(max, Manager.AvailableAttempts);
    }

    [Fact]
    public void RewardCountOtherThanTwelveThrows()
    {
        var config = JObject.Parse(ConfigText);
        // Dropping one reward leaves 11, which the loader must reject.
        config.Remove("rouletteReward_12");
        var readers = new CommonReader[] { Manager };
        Assert.Throws<Exception>(() => ConfigAndDateLoader.Instance.Load(config.ToString(), readers));
        // The original config is reloaded so later tests in the collection see all 12 rewards
        // again.
        ConfigAndDateLoader.Instance.Load(ConfigText, readers);
    }

    [Fact]
    public void RouletteStateSurvivesSaveAndRestart()
    {
        Manager.SelectNextReward();
        Manager.IncrementVideoAttempts();
        // The drawn reward, its destination angle and the attempt count are captured together so a
        // single tuple comparison checks all three after the reload.
        var saved = (Manager.NextWinRewardID, Manager.GetDestinationAngleForNextReward(0), Manager.AvailableAttempts);
        SaveGameService.Instance.Save();
        SaveGameService.Instance.Load();
        Assert.Equal(saved, (Manager.NextWinRewardID, Manager.GetDestinationAngleForNextReward(0), Manager.AvailableAttempts));
        // Moves the shared clock 30 days ahead and runs a frame, so the video attempt used above
        // can be restored by the manager's frame update.
        Ntp.NtpClock.Advance(TimeSpan.FromDays(30));
        Host.RunFrame();
    }

    [Fact]
    public void WheelPlacesAndGivesTheCentralReward()
    {
        var wheel = NewWheel();
        Assert.Equal(24, wheel.Wired<RectTransform>("holderSegments").childCount); // a light and a panel per reward
        // Each of the 12 segments has one segment lamp, and the wheel holds 24 lamps in all.
        Assert.Equal(12, wheel.SegmentsLamps.Count);
        Assert.Equal(24, wheel.Lamps.Count);

        int segment = wheel.Rewards.FindIndex(r => r.Currencies[InGameCurrencies.Coins] > 0);
        // The rotation places the pointer 15 degrees, half a segment, inside the chosen segment,
        // so rounding cannot move it to a neighbour.
        wheel.SetRotation(360f - segment * 30f - 15f);
        wheel.PlaceCentralReward(true);
        Assert.Same(wheel.Rewards[segment], wheel.CenterReward);
        Assert.True(wheel.ReadyToClaim);

        int coins = Coins;
        bool flown = false;
        Action onFlown = () => flown = true;
        Manager.CentralRewardFlyingComplete += onFlown;
        wheel.GiveCentralReward();
        Assert.Equal(coins + wheel.Rewards[segment].Currencies[InGameCurrencies.Coins], Coins);
        // Coins arrive at once, but the fly-complete event does not; it fires on a later frame,
        // which RunUntil waits for.
        Assert.False(wheel.ReadyToClaim || flown);
        Assert.True(Host.RunUntil(() => flown));
        Manager.CentralRewardFlyingComplete -= onFlown;
        UnityEngine.Object.Destroy(wheel.gameObject);
    }

    [Fact]
    public void LightingModesDriveTheLamps()
    {
        var wheel = NewWheel();
        // In Initial mode the lamps animate on their own. Over 300 frames each lamp must stay
        // within 0 to 1, and more than 30 distinct lamp patterns must appear.
        wheel.Lighting.SwitchMode(Roulette.Lighting.Initial);
        var looks = new HashSet<string>();
        for (int i = 0; i < 300; i++)
        {
            Host.RunFrame();
            Assert.All(wheel.Lamps, l => Assert.InRange(l.Lighting, 0f, 1f));
            looks.Add(string.Join(",", wheel.Lamps.Select(l => l.Lighting)));
        }
        Assert.True(looks.Count > 30);

        wheel.Lighting.SwitchMode(Roulette.Lighting.Reward);
        // Reward mode lights every lamp fully on the next frame, and they are all dark again 0.8
        // seconds later.
        Host.RunFrame();
        Assert.All(wheel.Lamps, l => Assert.Equal(1f, l.Lighting));
        Host.RunFor(0.8f);
        Assert.All(wheel.Lamps, l => Assert.Equal(0f, l.Lighting));

        wheel.SetRotation(100f);
        wheel.Lighting.SwitchMode(Roulette.Lighting.RewardInitial);
        // RewardInitial lights only the lamp of the segment under the pointer; at 100 degrees that
        // is segment 8.
        Assert.Equal(new[] { 8 }, Enumerable.Range(0, 12).Where(i => wheel.SegmentsLamps[i].Lighting > 0));
        Assert.Equal(1f, wheel.SegmentsLamps[8].Lighting);
        UnityEngine.Object.Destroy(wheel.gameObject);
    }

    [Fact]
    public void RotateDimsTheSlowWheelAndEndsWithTheWinnerLit()
    {
        var wheel = NewWheel();
        wheel.SetRotation(359.8f);
        wheel.Lighting.SwitchMode(Roulette.Lighting.Rotate);
        wheel.SetRotation(360.3f); // 0.5 degrees upwards across 0, as a spin turns
        // While the wheel spins in Rotate mode the lamps are dimmed to at most half, with 1e-4
        // allowed for float error.
        Assert.All(wheel.Lamps, l => Assert.True(l.Lighting <= 0.5f + 1e-4f));

        var easing = wheel.AssetScriptable.RouletteEasing;
        // Runs past the easing's stop and back times with half a second to spare. At the end only
        // segment 11's lamp is lit, at full, which is where the 360.3-degree rotation left the
        // wheel.
        Host.RunFor(easing.TimeStop + easing.TimeBack + 0.5f);
        Assert.Equal(new[] { 11 }, Enumerable.Range(0, 12).Where(i => wheel.SegmentsLamps[i].Lighting > 0));
        Assert.Equal(1f, wheel.SegmentsLamps[11].Lighting);
        UnityEngine.Object.Destroy(wheel.gameObject);
    }

    static RouletteLever NewLever(Func<bool> control, out PointerEvents pointer)
    {
        var lever = new GameObject("Lever").AddComponent<RouletteLever>();
        lever.Init(control);
        pointer = lever.Wired<PointerEvents>("leverPointerEvents");
        // The pointer starts high on screen, and one frame lets the lever see this position before
        // any drag moves it.
        Input.mousePosition = new Vector3(0f, 1000f, 0f);
        Host.RunFrame();
        return lever;
    }

    static float Position(RouletteLever lever) => lever.Wired<float>("leverRelativePosition");

    // One frame with the pointer moved by dy screen pixels.
    static void Drag(float dy)
    {
        Input.mousePosition += new Vector3(0f, dy, 0f);
        Host.RunFrame();
    }

    [Fact]
    public void LeverDraggedDownSnapsAndRisesOnceUnsnapped()
    {
        var lever = NewLever(() => true, out var pointer);
        int snaps = 0, changes = 0;
        lever.LeverSnappedManual += () => snaps++;
        lever.LeverStateChanged += () => changes++;
        pointer.PointerDown.Invoke(new PointerEventData());
        float zoom = ScreenUtils.GetZoomForHUD();
        Drag(-10f * zoom); // 10 HUD units at the top, where there is no resistance
        Assert.Equal(1f - 10f / 155f, Position(lever), 4);
        Drag(-10f * zoom);
        Assert.True(Position(lever) > 1f - 20f / 155f); // resistance grows as it goes down

        // The lever is pulled in 20-unit steps until it drops below 0.15; up to that point it must
        // not snap.
        while (Position(lever) > 0.15f)
            Drag(-20f * zoom);
        Assert.False(lever.Snapped);
        Drag(+200f * zoom); // below 0.15 it runs down by itself
        // Although the pointer moved up, the lever ran to 0 and snapped, raising the snap event
        // and the state-change event once each.
        Assert.True(lever.Snapped && snaps == 1 && changes == 1 && Position(lever) == 0f);

        pointer.PointerUp.Invoke(new PointerEventData());
        // After release the lever stays down at 0 until UnSnapLever is called; it then returns to
        // 1 within half a second, which is the second state change.
        Host.RunFor(0.5f);
        Assert.Equal(0f, Position(lever));
        lever.UnSnapLever();
        Host.RunFor(0.5f);
        Assert.Equal(1f, Position(lever));
        Assert.Equal(2, changes);
        UnityEngine.Object.Destroy(lever.gameObject);
    }

    [Fact]
    public void BlockedLeverStopsAtDisabledPositionOncePerPress()
    {
        // When the control callback returns false, the lever cannot be pulled past a stop.
        var lever = NewLever(() => false, out var pointer);
        int reached = 0;
        lever.DisabledPositionReached += () => reached++;
        for (int press = 1; press <= 2; press++)
        {
            pointer.PointerDown.Invoke(new PointerEventData());
            // Ten 20-unit drags would carry an unblocked lever far lower, but it stays at 0.92.
            for (int i = 0; i < 10; i++)
                Drag(-20f * ScreenUtils.GetZoomForHUD());
            Assert.Equal(0.92f, Position(lever));
            // The disabled-position event fires once per press, so two presses give two events,
            // and the lever returns to 1 after each release.
            Assert.Equal(press, reached);
            pointer.PointerUp.Invoke(new PointerEventData());
            Host.RunFor(0.5f);
            Assert.Equal(1f, Position(lever));
        }
        UnityEngine.Object.Destroy(lever.gameObject);
    }
}
