/*
 * Lists units that stay unavailable until the player reaches a given rank, with one
 * TeamMenuPanelNeedRank row per rank. RecreateButtons asks UnitsManager to fill a rank-keyed
 * SortedList, rebuilds the rows from it and forwards their clicks. Visibility combines the
 * IsHidden flag with whether any rank entry exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamMenuPanelNotFound : MonoBehaviour
{
    [SerializeField] private UnitButton prefabUnitButton;
    [SerializeField] private TeamMenuPanelNeedRank prefabTeamMenuPanelNeedRank;
    [SerializeField] private VerticalLayoutGroup groupRowsNeedRank;

    private bool isHidden;
    /// <summary>
    /// The key is the required rank. SortedList enumerates keys in ascending order, so rows appear
    /// lowest rank first.
    /// </summary>
    private readonly SortedList<int, List<CreatureTemplate.CreatureType>> unitsNotFoundNeedRank =
        new SortedList<int, List<CreatureTemplate.CreatureType>>();
    private readonly List<TeamMenuPanelNeedRank> unitsNotFoundRankRows = new List<TeamMenuPanelNeedRank>();

    public event Action<UnitButton> UnitButtonClicked = (a) => { };

    public bool IsHidden
    {
        get
        {
            return this.isHidden;
        }
        set
        {
            // Assigning the flag applies the visibility change immediately.
            this.isHidden = value;
            this.UpdateVisibility();
        }
    }

    public void RecreateButtons()
    {
        // Old rows are destroyed by index. Because Destroy is deferred, childCount stays valid
        // throughout the loop.
        for (int i = 0; i < groupRowsNeedRank.transform.childCount; i++)
        {
            Destroy(groupRowsNeedRank.transform.GetChild(i).gameObject);
        }

        this.RecreateUnitLists();
        unitsNotFoundRankRows.Clear();
        foreach (var row in unitsNotFoundNeedRank)
        {
            int rank = row.Key;
            List<CreatureTemplate.CreatureType> units = row.Value;
            TeamMenuPanelNeedRank unitsNotFoundNeedRankRow = Instantiate(prefabTeamMenuPanelNeedRank);
            unitsNotFoundNeedRankRow.transform.SetParent(groupRowsNeedRank.transform, false);
            unitsNotFoundNeedRankRow.Init(rank, units);
            unitsNotFoundNeedRankRow.UnitButtonClicked += OnUnitButtonClicked;
            unitsNotFoundRankRows.Add(unitsNotFoundNeedRankRow);
        }

        // The row container is hidden when no rank has locked units.
        groupRowsNeedRank.gameObject.SetActive(unitsNotFoundNeedRank.Count != 0);

        this.UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        // IsHidden overrides the content: the panel stays inactive even when locked units exist.
        // Otherwise it is active only if at least one rank entry exists.
        if (this.IsHidden)
        {
            this.gameObject.SetActive(false);
            return;
        }

        this.gameObject.SetActive(unitsNotFoundNeedRank.Count != 0);
    }

    public void RefreshButtons()
    {
        // Only rows built by the last RecreateButtons are refreshed; before the first call the
        // list is empty.
        foreach (TeamMenuPanelNeedRank unitsNotFoundNeedRankRow in unitsNotFoundRankRows)
        {
            unitsNotFoundNeedRankRow.RefreshButtons();
        }
    }

    private void OnUnitButtonClicked(UnitButton button)
    {
        UnitButtonClicked(button);
    }

    private void RecreateUnitLists()
    {
        UnitsManager.Instance.GetUnavailableUnits_NeedPlayerRank(unitsNotFoundNeedRank);
    }
}
