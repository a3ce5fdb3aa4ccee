/*
 * Builds the battle-deck row with one UnitButton per unit selected for battle, pads it with empty
 * placeholders up to six slots, and re-raises each button click through UnitButtonClicked.
 * RecreateButtons rebuilds everything from UnitsManager, while RefreshButtons only refreshes the
 * existing buttons. Both end by asking the map's upgrade-balloon controller whether each unit
 * needs a balloon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamMenuPanelDefenders : MonoBehaviour
{
    private const int BalloonsHideOffset = 114;

    [SerializeField] private TextV2 textBattleDeck;
    [SerializeField] private UnitButton prefabUnitButton;
    [SerializeField] private HorizontalLayoutGroup groupButtons;
    [SerializeField] private Image prefabEmptyUnitPlace;

    private readonly List<UnitButton> buttons = new List<UnitButton>();

    public event Action<UnitButton> UnitButtonClicked = (a) => { };

    private void Awake()
    {
        textBattleDeck.text = LocalizationManager.Instance.Get("gui.menu.team.defenders.battleDeck");
    }

    public void RecreateButtons()
    {
        // Destroy in Unity is deferred to the end of the frame, so childCount and the indexes stay
        // stable during the loop below, and the old children are gone by the next frame.
        buttons.Clear();

        for (int i = 0; i < groupButtons.transform.childCount; i++)
        {
            Destroy(groupButtons.transform.GetChild(i).gameObject);
        }

        LayoutElement firstButtonLayoutElement = null;
        foreach (CreatureTemplate.CreatureType unit in UnitsManager.Instance.UnitsSelectedForBattle)
        {
            UnitButton button = Instantiate(prefabUnitButton);
            button.transform.SetParent(groupButtons.transform, false);

            if (firstButtonLayoutElement == null)
            {
                firstButtonLayoutElement = button.GetComponent<LayoutElement>();
            }

            // The button's own transform is passed as the last argument, while the need-rank rows
            // pass null.
            button.Init(unit,
                UnitButton.ButtonType.Cost,
                UnitButton.BackgroundType.Light,
                button.transform);
            button.Clicked += OnUnitButtonClicked;
            buttons.Add(button);
        }

        // Pads to six slots. For example, four selected units add two fillers, and six or more add
        // none. Fillers are not stored in buttons, so refresh, glow and balloon checks skip them.
        for (int i = buttons.Count; i < 6; i++)
        {
            Image filler = Instantiate(prefabEmptyUnitPlace);
            filler.transform.SetParent(groupButtons.transform, false);
        }

        CheckUpgradeBalloons();
    }

    public void RefreshButtons()
    {
        foreach (UnitButton button in buttons)
        {
            button.Refresh();
        }

        CheckUpgradeBalloons();
    }

    private void OnUnitButtonClicked(UnitButton button)
    {
        UnitButtonClicked(button);
    }

    public void SetUnitButtonsGlowEnabled(bool isEnabled)
    {
        foreach (UnitButton button in buttons)
        {
            button.SetGlowEnabled(isEnabled);
        }
    }

    private void CheckUpgradeBalloons()
    {
        foreach (UnitButton button in buttons)
        {
            // Balloon need is decided per unit id by the map controller, not by the button itself.
            bool needBalloon = MapController.Instance.UnitUpgradeBalloonController.NeedUpgradeBalloonForHumanPerson(button.UnitId);
            button.CheckTutorialUpgradeBalloon(needBalloon);
        }
    }
}
