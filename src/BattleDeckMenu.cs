/*
 * Shows a popup listing up to six battle-deck units at a given point, with a pointer that flips
 * from below to above when the popup would overflow its own rect. Awake builds six unit views once
 * and reuses them. Init places the popup and fills the views from a flat integer array. Show and
 * Hide fade the canvas group. A change in the weekly event's state hides the popup if it is
 * showing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class BattleDeckMenu : CommonMenu
{
    [SerializeField]
    private BattleDeckMenuUnit unitButtonPrefab;

    [SerializeField] 
    private HorizontalLayoutGroup battleDeckGroup;

    [SerializeField]
    private HorizontalLayoutGroup mainContent;

    [SerializeField]
    private Corners corners;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private UnityEngine.UI.Button closeButton;

    private BattleDeckMenuUnit[] units;

    protected override void Awake()
    {
        base.Awake();

        closeButton.onClick.AddListener(RaiseMenuClosed);

        // Six views are made once here, and every Init call only toggles and refills them.
        units = new BattleDeckMenuUnit[6];

        for (int i = 0; i < units.Length; i++)
        {
            units[i] = Object.Instantiate(unitButtonPrefab);
            units[i].transform.SetParent(battleDeckGroup.transform, false);
        }

        // This subscription is removed in OnDestroy so the event manager does not keep calling a
        // destroyed menu.
        WeeklyEventManager.Instance.EventData.EventStateChanged += EventData_EventStateChanged;
    }

    private void EventData_EventStateChanged(WeeklyEventData.EventStates eventState)
    {
        if (IsShowing)
        {
            Hide();
        }
    }

    private void OnDestroy()
    {
        WeeklyEventManager.Instance.EventData.EventStateChanged -= EventData_EventStateChanged;
    }

    public void Init(int[] battleDeckInfo, Vector3 arrowPosition)
    {
        mainContent.transform.localPosition = arrowPosition;
        corners.Init(Corners.CornerType.bottom, mainContent, false, true);

        Vector3[] rectCorners = new Vector3[4];
        ((RectTransform) gameObject.transform).GetWorldCorners(rectCorners);

        Vector3[] arrowCorners = new Vector3[4];
        ((RectTransform)corners.gameObject.transform).GetWorldCorners(arrowCorners);

        // GetWorldCorners puts the top-left corner at index 1. If the pointer's top edge is higher
        // than the menu's top edge, the bottom-pointing layout sticks out, so the layout is
        // rebuilt pointing the other way and shifted down 15 units.
        if (rectCorners[1].y < arrowCorners[1].y)
        {
            corners.Init(Corners.CornerType.top, mainContent, false, false);
            mainContent.transform.localPosition = arrowPosition + new Vector3(0, -15, 0);
        }

        // All views are hidden first so units from an earlier Init do not stay visible.
        foreach (var unit in units)
        {
            unit.gameObject.SetActive(false);
        }

        // The first array element is skipped, and the rest is read as type/level pairs at i*2+1
        // and i*2+2. For example, a length of 7 gives (7-1)/2 = 3 pairs, at indexes 1–2, 3–4 and
        // 5–6.
        for (int i = 0; i < (battleDeckInfo.Length - 1) / 2; i++)
        {
            // A pair whose type is neither a human person nor a human item leaves view i hidden,
            // so the shown views can have gaps between them.
            if (!UnitsManager.IsHumanPerson((CreatureTemplate.CreatureType)battleDeckInfo[i * 2 + 1]) &&
                !UnitsManager.IsHumanItem((CreatureTemplate.CreatureType)battleDeckInfo[i * 2 + 1]))
            {
                continue;
            }

            units[i].gameObject.SetActive(true);
            units[i].Init((CreatureTemplate.CreatureType)battleDeckInfo[i * 2 + 1], battleDeckInfo[i * 2 + 2]);
        }
    }

    public override void Show()
    {
        base.Show();
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, 0.1f);
    }

    public override void Hide()
    {
        base.Hide();
        // Deactivation is hooked to OnKill, so it runs when the fade completes and also if the
        // tween is killed early.
        canvasGroup.DOFade(0, 0.1f).OnKill(() =>
            {
                gameObject.SetActive(false);
            });
    }
}
