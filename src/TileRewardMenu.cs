/*
 * Adapts the enter-the-tile menu to show and hand out a map cell's reward. The overridden hooks
 * and handlers all read the cell, so Init must run before any of them. Claiming marks the cell
 * collected, records its coordinate in TilesStorage, gives the reward, animates it and closes the
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileRewardMenu : EnterTheTileMenu
{
    [SerializeField] private Image centralStar;

    private Cell cell;

    public void Init(Cell cell)
    {
        this.cell = cell;
    }

    protected override void SetReward()
    {
        base.SetReward();
        // A cell without a reward keeps whatever the base class set.
        if (this.cell.CellReward != null)
        {
            this.RewardPanel.Set(this.cell.CellReward, true, false);
        }
    }

    protected override void SetStars()
    {
        base.SetStars();
        // Of the Stars entries, only the one at index 1 is explicitly turned on, and the central
        // star gets the box icon.
        this.Stars[1].SetActive(true);
        this.centralStar.sprite = MapController.Instance.SpriteHolderMissionIcons.GetSprite("boxMenu");
        this.centralStar.SetNativeSize();
    }

    protected override void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
    {
        // The passed tile index is ignored; the cell's own tile id is always used.
        base.SetTileImage(this.cell.TileId, tilesHolder);
    }

    public override void Show()
    {
        base.Show();
        this.ButtonOkResourceImage.gameObject.SetActive(false);
        this.TextCaption.text = LocalizationManager.Instance.Get("gui.menu.tileReward.resourcesFound");
        this.TextName.text = LocalizationManager.Instance.Get("gui.menu.tileReward.fuelTrack");
        this.TextButtonOk.text = LocalizationManager.Instance.Get("quest.claim");
    }

    protected override void OnButtonOKClicked()
    {
        // While a rank reward is still pending, the click is ignored and the menu stays open.
        if (RankStorage.Instance.NeedTakeReward)
        {
            return;
        }

        // The cell is marked collected and its coordinate stored before the reward is given.
        this.cell.MarkAsRewardCollected();
        TilesStorage.Instance.CellCollection.AddCollectedRewardTileCoord(this.cell.Coord);

        QuestReward reward = cell.CellReward;

        reward.Give(true);
        this.RewardPanel.AnimateFlyingReward(reward);

        this.RaiseMenuClosed();
    }

    protected override void OnToggleInfoClicked(Toggle toggle)
    {
        // Unity fills the world corners in the order bottom-left, top-left, top-right,
        // bottom-right, so corners 1 and 2 average to the toggle's top-edge midpoint. The popup is
        // placed there, shifted 4 units down in its own local space.
        Vector3[] corners = new Vector3[4];
        ((RectTransform)toggle.transform).GetWorldCorners(corners);
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            m.MenuClosed += this.OnItemListMenuClosed;
            Vector3 position = m.transform.InverseTransformPoint((corners[1] + corners[2]) / 2)
                + new Vector3(0, -4, 0);
            string caption = LocalizationManager.Instance.Get("gui.menu.putitem.caption.possibleRewards");
            m.Init(this.cell.CellReward.Items, null, position, Corners.CornerType.bottom, caption);
        });
    }
}
