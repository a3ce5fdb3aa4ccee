using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu a map tile opens: the tile's image, its stars, its reward and an OK button. Show fills
/// them through the Set* steps, which subclasses extend; subclasses say what OK does.
/// </summary>
public abstract class EnterTheTileMenu : CommonMenu
{
    [SerializeField] private RewardPanel rewardPanel;
    [SerializeField] private GameObject starLeft;
    [SerializeField] private GameObject starMiddle;
    [SerializeField] private GameObject starRight;
    [SerializeField] private Image buttonOkResourceImage;
    [SerializeField] private TextV2 textCaption;
    [SerializeField] private TextV2 textName;
    [SerializeField] private TextV2 textButtonOk;
    [SerializeField] private Button buttonOk;
    [SerializeField] private Image tileImage;
    [SerializeField] private SpriteHolder tilesHolder;

    protected RewardPanel RewardPanel { get { return rewardPanel; } }
    protected GameObject[] Stars { get { return new[] { starLeft, starMiddle, starRight }; } }
    protected Image ButtonOkResourceImage { get { return buttonOkResourceImage; } }
    protected TextV2 TextCaption { get { return textCaption; } }
    protected TextV2 TextName { get { return textName; } }
    protected TextV2 TextButtonOk { get { return textButtonOk; } }

    protected override void Awake()
    {
        base.Awake();
        buttonOk.onClick.AddListener(OnButtonOKClicked);
        rewardPanel.ToggleInfoClicked += OnToggleInfoClicked;
    }

    public override void Show()
    {
        base.Show();
        SetTileImage(0, tilesHolder);
        SetStars();
        SetReward();
    }

    protected virtual void SetReward()
    {
        rewardPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// All stars start hidden; subclasses light the ones they need.
    /// </summary>
    protected virtual void SetStars()
    {
        foreach (GameObject star in Stars)
        {
            star.SetActive(false);
        }
    }

    protected virtual void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
    {
        tileImage.sprite = tilesHolder.GetSprite("tile" + tileIndex);
    }

    protected abstract void OnButtonOKClicked();

    protected abstract void OnToggleInfoClicked(Toggle toggle);

    protected void OnItemListMenuClosed(CommonMenu menu, CloseOptions options)
    {
        menu.MenuClosed -= OnItemListMenuClosed;
        rewardPanel.ToggleInfo.isOn = false;
    }
}
