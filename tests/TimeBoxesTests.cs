/*
 * Exercises the time-boxes feature and its Mr Buff reward on the shared "Game" fixture. Time moves
 * only through NtpClock.Advance, followed by ProcessTimeBoxes or a frame. The tests cover
 * unlocking boxes by mission stars, claiming and opening the next day, restarting day one after
 * the claim window expires, wrapping from the last day, the Mr Buff cooldown, save and restore,
 * and the panel showing either a claim button or progress. ResetLocked brings the boxes back to a
 * fresh locked state through a cleanup, save and load.
 */
using System;
using System.Linq;
using SaveGame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class TimeBoxesTests
{
    const int MissionId = 1;
    static TimeBoxes Boxes => TimeBoxes.Instance;
    static int Coins => MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins);

    public TimeBoxesTests(GameFixture fixture) { }

    // Fresh boxes and buff, locked: the total stars are under the unlock again.
    static void ResetLocked()
    {
        MissionsStorage.Instance.GetMissionData(MissionId, true).Stars = 0;
        // The availability flag is set through reflection, so the feature counts as locked again.
        typeof(TimeBoxes).GetProperty(nameof(TimeBoxes.IsFeatureAvailable)).SetValue(Boxes, false);
        ((ISaveable)Boxes).CleanupBeforeOnLoad();
        SaveGameService.Instance.Save();
        SaveGameService.Instance.Load();
    }

    [Fact]
    public void UnlockClaimAndOpenNextDay()
    {
        ResetLocked();
        // While the feature is locked, processing opens no day.
        Boxes.ProcessTimeBoxes(true, false);
        Assert.Null(Boxes.ActiveDayID);

        // Reaching the unlock star count makes day 1 ready to claim straight away.
        MissionsStorage.Instance.SetMissionStars(MissionId, WebConfigParams.Instance.TimeBoxesUnlockStars);
        Assert.Equal(TimeBoxes.BoxState.ReadyToClaim, Boxes.GetBoxInfo(1).State);
        Assert.True(Boxes.CanClaim);

        int coins = Coins;
        int rank = Boxes.GetBoxInfo(1).RewardRank.Value;
        QuestReward reward = Boxes.Claim();
        // The coins claimed must equal day 1's reward parsed at the rank assigned to the box.
        Assert.Equal(Boxes.GetReward(1).ParseReward(rank).Currencies[InGameCurrencies.Coins], reward.Currencies[InGameCurrencies.Coins]);
        Assert.Equal(coins + reward.Currencies[InGameCurrencies.Coins], Coins);
        // Claiming day 1 starts day 2 opening, and day 3 stays locked.
        Assert.Equal(new[] { TimeBoxes.BoxState.Claimed, TimeBoxes.BoxState.Opening, TimeBoxes.BoxState.Locked },
            new[] { 1, 2, 3 }.Select(d => Boxes.GetBoxInfo(d).State));

        Ntp.NtpClock.Advance(Boxes.DurationOpen);
        Host.RunFrame();
        Assert.Equal(TimeBoxes.BoxState.ReadyToClaim, Boxes.GetBoxInfo(2).State);
        // Resets the mission stars so later tests start with the feature locked again.
        MissionsStorage.Instance.GetMissionData(MissionId, true).Stars = 0;
    }

    [Fact]
    public void ExpiredClaimWindowRestartsDayOneFromItsEnd()
    {
        Boxes.DebugOpenDay(3);
        Ntp.NtpClock.Advance(Boxes.DurationClaim + TimeSpan.FromHours(1));
        // With false as the first argument, processing leaves the expired day 3 active.
        Boxes.ProcessTimeBoxes(false, false);
        Assert.Equal(3, Boxes.ActiveDayID);

        Boxes.ProcessTimeBoxes(true, false);
        // Passing true restarts day 1, counted from the end of the claim window. Because the
        // window ended an hour ago, that hour of opening has already passed; with a 24-hour open
        // time, 23 hours would be left.
        Assert.Equal(1, Boxes.ActiveDayID);
        Assert.Equal(TimeBoxes.BoxState.Opening, Boxes.ActiveDayState);
        Assert.Equal(Boxes.DurationOpen - TimeSpan.FromHours(1), Boxes.TimeUntilClaim);
        Assert.Equal(TimeBoxes.BoxState.Locked, Boxes.GetBoxInfo(3).State);
    }

    [Fact]
    public void ClaimingLastDayWrapsToDayOne()
    {
        Boxes.DebugOpenDay(5);
        // Claiming the last day wraps back to day 1, which gets a reward rank while day 5 loses
        // its own.
        Boxes.Claim();
        Assert.Equal(1, Boxes.ActiveDayID);
        Assert.Equal(TimeBoxes.BoxState.Opening, Boxes.ActiveDayState);
        Assert.NotNull(Boxes.GetBoxInfo(1).RewardRank);
        Assert.Null(Boxes.GetBoxInfo(5).RewardRank);
    }

    [Fact]
    public void MrBuffIsReadyAfterItsCooldownFromTheFirstView()
    {
        ResetLocked();
        Boxes.TimeBoxesMenuShowed();
        // Opening the menu starts the cooldown, and claiming before it ends throws.
        Assert.Throws<Exception>(() => Boxes.GiveMrBuffReward(Vector3.zero));

        // Once the full cooldown has passed, the reward is ready, pays its parsed coins and is not
        // ready again right after.
        Ntp.NtpClock.Advance(Boxes.MrBuffCooldown);
        Host.RunFrame();
        Assert.True(Boxes.MrBuffReadyToClaim);
        int coins = Coins;
        Boxes.GiveMrBuffReward(Vector3.zero);
        Assert.Equal(coins + QuestReward.Parse(Boxes.MrBuffReward).Currencies[InGameCurrencies.Coins], Coins);
        Assert.False(Boxes.MrBuffReadyToClaim);
    }

    [Fact]
    public void StateSurvivesSaveAndRestart()
    {
        Boxes.DebugOpenDay(2);
        Boxes.Claim();
        Boxes.TimeBoxesMenuShowed();
        // The string packs the active day, its state, the open and Mr Buff timestamps in ticks,
        // and every box's state and rank, so one comparison covers the whole save.
        Func<string> state = () => string.Join(",", Boxes.ActiveDayID, Boxes.ActiveDayState, Boxes.StartOpenDate.Value.Ticks,
            Boxes.MrBuffLastClaim.Value.Ticks, string.Join(" ", Boxes.BoxInfos.Select(b => b.State + ":" + b.RewardRank)));
        string saved = state();
        SaveGameService.Instance.Save();
        SaveGameService.Instance.Load();
        Assert.Equal(saved, state());
    }

    [Fact]
    public void PanelShowsClaimButtonOrProgressByState()
    {
        // After day 1 is claimed, panel 0 shows the claimed box, panel 1 the opening day 2 and
        // panel 2 a locked box.
        Boxes.DebugOpenDay(1);
        Boxes.Claim();
        var panels = Boxes.DaysIds.Select(d =>
        {
            var panel = new GameObject("Box" + d).AddComponent<BaseTimeBoxesMenuPanel>();
            panel.Init(Boxes.GetBoxInfo(d));
            panel.Refresh();
            return panel;
        }).ToArray();
        Func<int, bool> claimShown = i => panels[i].Wired<Button>("buttonClaim").gameObject.activeSelf;
        Func<int, ProgressBar> bar = i => panels[i].Wired<ProgressBar>("BoxProgressBar");

        // A quarter of the open time fills the bar to 0.25, and the text shows the time remaining.
        Ntp.NtpClock.Advance(TimeSpan.FromTicks(Boxes.DurationOpen.Ticks / 4));
        panels[1].UpdateTimer();
        Assert.False(claimShown(1));
        Assert.Equal(0.25f, bar(1).Wired<Image>("filler").fillAmount, 3);
        Assert.Equal(TimeUtils.GetDurationText(Boxes.TimeUntilClaim, 2), bar(1).Wired<TextV2>("text").text);
        // The claimed and locked panels show neither a claim button nor a progress bar.
        Assert.True(!claimShown(0) && bar(0) == null && !claimShown(2) && bar(2) == null);

        // Once the open time is over, day 2's panel shows the claim button and hides its bar.
        Ntp.NtpClock.Advance(Boxes.DurationOpen);
        Host.RunFrame();
        panels[1].Refresh();
        Assert.True(claimShown(1));
        Assert.False(bar(1).gameObject.activeSelf);
        foreach (var panel in panels)
            UnityEngine.Object.Destroy(panel.gameObject);
    }

    [Fact]
    public void BuffOpeningAnimStopsAndPlaysItsAnimator()
    {
        var anim = new GameObject("Buff").AddComponent<BuffOpeningAnim>();
        var animator = anim.Wired<Animator>("guyAnimator");
        // Stopping disables the animator and leaves it on the "Main" state; playing turns the
        // animator back on.
        anim.IsPlaying = false;
        Assert.False(animator.enabled);
        Assert.Equal(Animator.StringToHash("Main"), animator.CurrentStateHash);
        anim.IsPlaying = true;
        Assert.True(animator.enabled);
        UnityEngine.Object.Destroy(anim.gameObject);
    }
}
