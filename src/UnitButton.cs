using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A unit's icon button: with its cost, locked by rank, or simple; light or dark background.
/// Callers reach it as a Button through GetComponent, so it is one.
/// </summary>
public class UnitButton : Button
{
    public enum ButtonType
    {
        Simple,
        Cost,
        LockedByRank
    }

    public enum BackgroundType
    {
        Light,
        Dark
    }

    private static readonly Color DarkBackground = new Color(0.4f, 0.4f, 0.4f, 1f);

    [SerializeField] private Image icon;
    [SerializeField] private Image background;
    [SerializeField] private Image glow;
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private TextV2 costText;
    [SerializeField] private GameObject upgradeBalloon;
    [SerializeField] private SpriteHolder spriteHolderUnits;

    private ButtonType buttonType;

    public event Action<UnitButton> Clicked = delegate { };

    public CreatureTemplate.CreatureType UnitId { get; private set; }

    private void Awake()
    {
        onClick.AddListener(() => Clicked(this));
    }

    /// <summary>
    /// The button itself does not drag: the team menu drags its own icon, so dragTransform and the
    /// flag are not used here.
    /// </summary>
    public void Init(CreatureTemplate.CreatureType unitId, ButtonType buttonType, BackgroundType backgroundType, Transform dragTransform, bool isDragged = false)
    {
        UnitId = unitId;
        this.buttonType = buttonType;
        background.color = backgroundType == BackgroundType.Light ? Color.white : DarkBackground;
        Refresh();
    }

    public void Refresh()
    {
        icon.sprite = spriteHolderUnits.GetSprite(UnitId.ToString());
        lockIcon.SetActive(buttonType == ButtonType.LockedByRank);
        costText.gameObject.SetActive(buttonType == ButtonType.Cost);
        if (buttonType == ButtonType.Cost)
        {
            costText.text = UnitsManager.Instance.GetUnitCost(UnitId).Amount.ToString();
        }
    }

    public void SetGlowEnabled(bool isEnabled)
    {
        glow.gameObject.SetActive(isEnabled);
    }

    public void CheckTutorialUpgradeBalloon(bool needBalloon)
    {
        upgradeBalloon.SetActive(needBalloon);
    }
}
