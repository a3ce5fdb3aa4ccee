/*
 * Drives the team menu and related UI through the shared "Game" fixture. Panels and menus are
 * built or presented, their private wiring is read through Wired, and clicks, drags and frames are
 * simulated through Host. The tests cover the deck and rank-locked unit panels, dragging a unit
 * icon, the rank-gained, rate-game, tile-reward and ad-break menus, saving collected tile
 * coordinates, and an UpgradeableMenu subclass stepping through a list. Tests that change progress
 * run inside SceneWiring.KeepingTheSave, and the rate test restores the answer it changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SaveGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class TeamMenuTests
{
    static int Coins => MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins);
    static int Count(CreatureTemplate.CreatureType unit) => UnitsManager.Instance.GetUnitCount(unit);
    /// <summary>
    /// Lists a component's direct children in order, which is how layout groups are compared with
    /// the expected units.
    /// </summary>
    static IEnumerable<Transform> Children(Component c) => Enumerable.Range(0, c.transform.childCount).Select(c.transform.GetChild);

    public TeamMenuTests(GameFixture fixture) { }

    [Fact]
    public void TeamPanelsShowTheDeckAndTheUnitsLockedByRank()
    {
        var deck = UnitsManager.Instance.UnitsSelectedForBattle;
        var defenders = new GameObject("Defenders").AddComponent<TeamMenuPanelDefenders>();
        defenders.RecreateButtons();
        var slots = Children(defenders.Wired<HorizontalLayoutGroup>("groupButtons")).ToList();
        // The defenders row always shows at least 6 slots; a deck with more units gets one slot
        // per unit.
        Assert.Equal(Math.Max(6, deck.Count), slots.Count);
        // Slots without a UnitButton are skipped, and the buttons that remain must list the deck
        // in order.
        Assert.Equal(deck, slots.Select(s => s.GetComponent<UnitButton>()).Where(b => b != null).Select(b => b.UnitId));

        // The first enum value is skipped. Units whose required rank is above the player's level
        // are grouped by that rank in ascending order, which is the order the panel's rows must
        // follow.
        var locked = Enum.GetValues<CreatureTemplate.CreatureType>().Skip(1).Select(UnitsManager.Instance.GetCreature)
            .Where(u => u.RequiredRank > RankStorage.Instance.PlayerLevel).GroupBy(u => u.RequiredRank).OrderBy(g => g.Key).ToList();
        Assert.NotEmpty(locked);
        var notFound = new GameObject("NotFound").AddComponent<TeamMenuPanelNotFound>();
        notFound.RecreateButtons();
        var rows = Children(notFound.Wired<VerticalLayoutGroup>("groupRowsNeedRank")).Select(r => r.GetComponent<TeamMenuPanelNeedRank>()).ToList();
        Assert.Equal(locked.Select(g => "Rank " + g.Key + " needed"), rows.Select(r => r.Wired<TextV2>("smallCaption").text));
        Assert.Equal(locked.Select(g => g.Select(u => u.UnitId)),
            rows.Select(r => Children(r.Wired<GridLayoutGroup>("gridButtons")).Select(b => b.GetComponent<UnitButton>().UnitId)));
        Assert.True(notFound.gameObject.activeSelf);
        // Initializing a row with an empty unit list throws.
        Assert.Throws<InvalidOperationException>(() => rows[0].Init(2, new List<CreatureTemplate.CreatureType>()));

        notFound.IsHidden = true;
        Assert.False(notFound.gameObject.activeSelf);

        var newUnit = new GameObject("NewUnit").AddComponent<NewUnitPanel>();
        newUnit.Init(CreatureTemplate.CreatureType.Sniper);
        Assert.Equal("Sniper", newUnit.Wired<Image>("imageUnit").sprite.name);
        UnityEngine.Object.Destroy(defenders.gameObject);
        UnityEngine.Object.Destroy(notFound.gameObject);
    }

    [Fact]
    public void DraggedUnitIconReportsTheDropAndAnimatesBackOrToATarget()
    {
        var panel = new GameObject("UnitToUse").AddComponent<TeamMenuPanelUnitToUse>();
        var icon = panel.Wired<DragEvents>("dragEvents");
        // A TextV2 on the icon lets the test watch its raycastTarget flag during the drag.
        var iconText = icon.gameObject.AddComponent<TextV2>();
        icon.transform.localPosition = new Vector3(5, 5, 0);
        panel.Init(CreatureTemplate.CreatureType.Medkit);
        // A Medkit costs 5, and the cost is tinted with the Fuel colour.
        Assert.Equal("5", panel.Wired<TextV2>("cost").text);
        Assert.Equal(Colors.ActiveBattleButtonColors[CreatureTemplate.ResourceType.Fuel], panel.Wired<TextV2>("cost").color);
        Host.RunFrame();

        var target = new GameObject("Deck slot");
        RaycastResult dropped = default;
        panel.UnitIconDropped += r => dropped = r;
        icon.BeginDrag.Invoke(new PointerEventData());
        // Raycasts on the icon are off while it is dragged, so the drop raycast can reach what
        // lies underneath; they are back on after the drop.
        Assert.False(iconText.raycastTarget);
        icon.Drag.Invoke(new PointerEventData { position = new Vector2(40, 30) });
        // A drag moves the icon straight to the pointer position, with z set to 0.
        Assert.Equal(new Vector3(40, 30, 0), icon.transform.localPosition);
        icon.EndDrag.Invoke(new PointerEventData { pointerCurrentRaycast = new RaycastResult { gameObject = target } });
        // The drop event passes on the raycast result from the end of the drag unchanged.
        Assert.Same(target, dropped.gameObject);
        Assert.True(iconText.raycastTarget);

        // The return animation starts the moment the coroutine starts and finishes within half a
        // second, back at the starting point (5, 5).
        panel.StartCoroutine(panel.CoAnimateIconToInitialPosition());
        Assert.True(panel.IsAnimating);
        Host.RunFor(0.5f);
        Assert.Equal(new Vector3(5, 5, 0), icon.transform.localPosition);
        Assert.False(panel.IsAnimating);

        panel.StartCoroutine(panel.CoAnimateIconToPosition(new Vector3(-20, 10, 0)));
        Host.RunFor(0.5f);
        Assert.Equal(new Vector3(-20, 10, 0), icon.transform.localPosition);
        UnityEngine.Object.Destroy(panel.gameObject);
    }

    [Fact]
    public void RankGainedMenuShowsTheRankAndGivesItsReward() => SceneWiring.KeepingTheSave(() =>
    {
        // Makes sure a rank reward is pending so the menu has something to show and give.
        if (!RankStorage.Instance.NeedTakeReward)
            RankStorage.Instance.AddLevel();
        int rank = RankStorage.Instance.LevelToTakeReward;
        // The expected balance is computed before the menu opens, from the reward of the pending
        // rank.
        int coins = Coins + RankStorage.Instance.Reward.Currencies[InGameCurrencies.Coins];
        MenuManager.Instance.Present<RankGainedMenu>();
        var menu = SceneWiring.Menu<RankGainedMenu>();
        // Two seconds of frames let the menu's intro run, after which the OK button sits at
        // position index 0.
        Host.RunFor(2f);
        Assert.Equal(0, menu.Wired<Button>("buttonOk").GetComponent<PositionChanger>().PositionIndex);
        Assert.Equal(rank.ToString(), menu.Wired<TextV2>("rankNumber").text);
        Assert.Contains("Coins: ", menu.Wired<RewardPanel>("rewardPanel").Wired<TextV2>("text").text);
        // Each new-unit panel shows a sprite named after one of the units unlocked at that rank,
        // in the same order.
        Assert.Equal(UnitsManager.Instance.GetUnitsUnlockedAtPlayerRank(rank).Select(u => u.ToString()),
            Children(menu.Wired<HorizontalLayoutGroup>("scrollContentNewUnits")).Select(p => p.GetComponent<NewUnitPanel>().Wired<Image>("imageUnit").sprite.name));
        Assert.True(menu.Wired<Button>("buttonOk").gameObject.activeSelf);

        // OK gives the reward, moves the pending rank on by one and closes the menu.
        menu.Click("buttonOk");
        Assert.Equal(coins, Coins);
        Assert.Equal(rank + 1, RankStorage.Instance.LevelToTakeReward);
        Assert.False(menu.IsShowing);
    });

    [Fact]
    public void RateGameMenuReportsEachAnswerAndCloses()
    {
        var before = Settings.Instance.LocalSave.RateGameAnswer;
        // Each button maps to the answer it records: rate is "yes", feedback is "no" and close is
        // "later".
        foreach (var (button, answer) in new[] { ("buttonRate", "yes"), ("buttonSendFeedback", "no"), ("buttonClose", "later") })
        {
            MenuManager.Instance.Present<RateGameMenu>();
            var menu = SceneWiring.Menu<RateGameMenu>();
            var lines = LogLines.During(() => menu.Click(button));
            Assert.Equal(answer, Settings.Instance.LocalSave.RateGameAnswer);
            // The answer must reach settings.json at once, not only the in-memory settings.
            Assert.Contains("\"" + answer + "\"", File.ReadAllText(Path.Combine(Application.persistentDataPath, "settings.json")));
            // Only the "yes" answer opens the store URL, which shows up as a log line.
            Assert.Equal(answer == "yes", lines.Contains("Application.OpenURL: " + RateGame.StoreUrl));
            Assert.False(menu.IsShowing);
        }
        // Puts the earlier answer back and saves it, so the settings file is as it was.
        Settings.Instance.LocalSave.RateGameAnswer = before;
        Settings.Instance.Save();
    }

    [Fact]
    public void TileRewardMenuClaimMarksTheCellStoresItAndGivesTheReward() => SceneWiring.KeepingTheSave(() =>
    {
        // A pending rank reward blocks the tile claim (see the next test), so all of them are
        // taken first.
        while (RankStorage.Instance.NeedTakeReward)
            RankStorage.Instance.TakeReward();
        var cell = new Cell(new CellCoord(3, 4), 7, QuestReward.Parse("Coins:150,Medkit:2"));
        int coins = Coins, medkits = Count(CreatureTemplate.CreatureType.Medkit);
        MenuManager.Instance.Present<TileRewardMenu>(m => m.Init(cell));
        var menu = SceneWiring.Menu<TileRewardMenu>();
        Assert.Equal("tile7", menu.Wired<Image>("tileImage").sprite.name);
        // For this cell only the middle star is shown.
        Assert.Equal(new[] { false, true, false }, new[] { "starLeft", "starMiddle", "starRight" }.Select(s => menu.Wired<GameObject>(s).activeSelf));
        Assert.Equal("Coins: 150\nMedkit: 2", menu.Wired<RewardPanel>("rewardPanel").Wired<TextV2>("text").text);
        Assert.Equal("Resources found", menu.Wired<TextV2>("textCaption").text);

        menu.Click("buttonOk");
        // The claim marks the cell, records its coordinate in the tiles storage and gives both the
        // coins and the medkits.
        Assert.True(cell.IsRewardCollected);
        Assert.Contains(cell.Coord, TilesStorage.Instance.CellCollection.CollectedRewardTileCoords);
        Assert.Equal(coins + 150, Coins);
        Assert.Equal(medkits + 2, Count(CreatureTemplate.CreatureType.Medkit));
        Assert.False(menu.IsShowing);
    });

    [Fact]
    public void TileRewardMenuWaitsWhileARankRewardIsPending() => SceneWiring.KeepingTheSave(() =>
    {
        // Forces a pending rank reward. While one is pending, OK on the tile menu does nothing and
        // the menu stays open.
        if (!RankStorage.Instance.NeedTakeReward)
            RankStorage.Instance.AddLevel();
        var cell = new Cell(new CellCoord(5, 6), 1, QuestReward.Parse("Coins:150"));
        int coins = Coins;
        MenuManager.Instance.Present<TileRewardMenu>(m => m.Init(cell));
        var menu = SceneWiring.Menu<TileRewardMenu>();
        menu.Click("buttonOk");
        Assert.False(cell.IsRewardCollected);
        Assert.DoesNotContain(cell.Coord, TilesStorage.Instance.CellCollection.CollectedRewardTileCoords);
        Assert.Equal(coins, Coins);
        Assert.True(menu.IsShowing);
        // The menu is hidden by hand because OK did not close it.
        menu.Hide();
    });

    [Fact]
    public void CollectedTileCoordinatesSurviveSaveAndLoad()
    {
        // A negative coordinate checks that the sign survives the save.
        var coord = new CellCoord(-2, 9);
        TilesStorage.Instance.CellCollection.AddCollectedRewardTileCoord(coord);
        SaveGameService.Instance.Save();
        // The in-memory set is cleared, so only Load can bring the coordinate back.
        TilesStorage.Instance.CellCollection.CollectedRewardTileCoords.Clear();
        SaveGameService.Instance.Load();
        Assert.Contains(coord, TilesStorage.Instance.CellCollection.CollectedRewardTileCoords);
    }

    [Fact]
    public void AdBreakMenuFadesInShowsTheAdAndClosesWhenItEnds()
    {
        var menu = new GameObject("AdBreak").AddComponent<AdBreakMenu>();
        var text = menu.Wired<TextV2>("text");
        bool closed = false;
        menu.MenuClosed += () => closed = true;
        // Log lines are captured for the whole show, so the ad network's finish line can be
        // checked afterwards.
        var lines = LogLines.During(() =>
        {
            menu.ShowMenu();
            // The text starts fully transparent and is opaque within 0.55 seconds. The menu closes
            // by itself once the ad ends, within 2 seconds.
            Assert.Equal(0f, text.color.a);
            Host.RunFor(0.55f);
            Assert.Equal(1f, text.color.a);
            Assert.False(closed);
            Assert.True(Host.RunUntil(() => closed, timeoutSeconds: 2));
        });
        Assert.Contains("AdNetwork: ad finished in zone " + AdBreakManager.Zone, lines);
        UnityEngine.Object.Destroy(menu.gameObject);
    }

    /// <summary>
    /// The test subclass makes the protected current, left and right contents public so the test
    /// can read which item each shows.
    /// </summary>
    class ItemMenu : UpgradeableMenu<int>
    {
        public UpgradeableContent<int> Current => CurrentUpgradeableContent;
        public UpgradeableContent<int> Left => LeftUpgradeableContent;
        public UpgradeableContent<int> Right => RightUpgradeableContent;

        /// <summary>
        /// The item list and the three content objects must exist before EssenceId is set.
        /// RefreshContent and InitContent then fill the contents around that item.
        /// </summary>
        public void Open(List<int> ids, int id)
        {
            Essences = ids;
            CurrentContent = new GameObject("Current").AddComponent<UpgradeableContent<int>>();
            LeftContent = new GameObject("Left").AddComponent<UpgradeableContent<int>>();
            RightContent = new GameObject("Right").AddComponent<UpgradeableContent<int>>();
            EssenceId = id;
            RefreshContent();
            InitContent();
        }
    }

    [Fact]
    public void UpgradeMenuMovesBetweenItemsAndStopsAtTheEnds()
    {
        var menu = new GameObject("Items").AddComponent<ItemMenu>();
        int[] Shown() => new[] { menu.Left.EssenceId, menu.Current.EssenceId, menu.Right.EssenceId };
        menu.Open(new List<int> { 10, 20, 30 }, 20);
        Assert.Equal(new[] { 10, 20, 30 }, Shown());

        // At an end the missing neighbour is not inited and keeps the item it had.
        menu.Click("buttonMoveRight");
        // Moving right from 20 puts 30 in the centre. The right content has no next item and keeps
        // 10, so a second move right changes nothing.
        Assert.Equal(new[] { 20, 30, 10 }, Shown());
        menu.Click("buttonMoveRight");
        Assert.Equal(new[] { 20, 30, 10 }, Shown());
        menu.Click("buttonMoveLeft");
        Assert.Equal(new[] { 10, 20, 30 }, Shown());
        // The first move left returns to 20 and the next reaches 10; at the first item a further
        // move left does nothing, and the left content keeps 30.
        menu.Click("buttonMoveLeft");
        menu.Click("buttonMoveLeft");
        Assert.Equal(new[] { 30, 10, 20 }, Shown());

        var error = Assert.Throws<Exception>(() => menu.Open(new List<int> { 10, 20, 30 }, 99));
        // The error names the menu type and the method, then the missing item and the list it was
        // looked up in.
        Assert.Equal("ItemMenu.InitContent, item '99' not found in the list [10 20 30]", error.Message);
        UnityEngine.Object.Destroy(menu.gameObject);
    }
}
