/*
 * Shows one row of units that are locked until a required player rank. The row has a caption
 * naming that rank and a grid of locked-by-rank buttons whose clicks are re-raised through
 * UnitButtonClicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamMenuPanelNeedRank : MonoBehaviour
{
    [SerializeField] private TextV2 smallCaption;
    [SerializeField] private UnitButton prefabUnitButton;
    [SerializeField] private GridLayoutGroup gridButtons;

    private readonly List<UnitButton> buttons = new List<UnitButton>();

    public event Action<UnitButton> UnitButtonClicked = (a) => { };

    /// <summary>
    /// Meant to run once per instance: a second call throws InvalidOperationException once buttons
    /// exist. If the first call had an empty unit list, it does not throw.
    /// </summary>
    public void Init(int requiredPlayerRank, List<CreatureTemplate.CreatureType> units)
    {
        if (buttons.Count != 0)
        {
            throw new InvalidOperationException();
        }

        // The rank is inserted into the localized format string.
        smallCaption.text = string.Format(LocalizationManager.Instance.Get("gui.menu.team.notfound.needRank"), requiredPlayerRank);

        for (int i = 0; i < gridButtons.transform.childCount; i++)
        {
            Destroy(gridButtons.transform.GetChild(i).gameObject);
        }

        foreach (CreatureTemplate.CreatureType unit in units)
        {
            AddButton(unit);
        }
    }

    private void AddButton(CreatureTemplate.CreatureType unit)
    {
        // Uses the LockedByRank type, a dark background, and null as the last argument.
        AddButton().Init(unit,
            UnitButton.ButtonType.LockedByRank,
            UnitButton.BackgroundType.Dark,
                null);
    }

    /// <summary>
    /// Only creates the button, parents it to the grid, wires its click and records it. The caller
    /// configures it afterwards.
    /// </summary>
    private UnitButton AddButton()
    {
        UnitButton button = Instantiate(prefabUnitButton);
        button.transform.SetParent(gridButtons.transform, false);
        button.Clicked += OnUnitButtonClicked;

        buttons.Add(button);
        return button;
    }

    public void RefreshButtons()
    {
        foreach (UnitButton button in buttons)
        {
            button.Refresh();
        }
    }

    private void OnUnitButtonClicked(UnitButton button)
    {
        UnitButtonClicked(button);
    }
}
