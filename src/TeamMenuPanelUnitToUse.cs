/*
 * Shows the unit chosen for use, with its icon, caption and cost, and lets the player drag the
 * icon. On drop it raises UnitIconDropped with the raycast result under the pointer. The icon
 * stays where it was dropped until a caller runs one of the coroutines that tween it back to its
 * start position or to a world position. Pointer-down, drag start and each move tween push a high
 * FPS request to FpsManager under this type's name, and the matching release, drag end or tween
 * kill pops it. IsAnimating marks a running move tween and stops pointer-up from popping while
 * that tween still needs the high rate.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeamMenuPanelUnitToUse : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of the move tween used by both coroutines.
    /// </summary>
    public const float IconMoveTweenDuration = 0.35f;

    [SerializeField] private TextV2 caption;
    [SerializeField] private Image imageUnit;
    [SerializeField] private TextV2 cost;
    [SerializeField] private SpriteHolder spriteHolderUnits;
    [SerializeField] private SpriteHolder spriteHolderBattleItems;
    [SerializeField] private DragEvents dragEvents;

    /// <summary>
    /// The icon's local position, captured once in Start. Both the return animation and OnDisable
    /// use it as the home position.
    /// </summary>
    private Vector3 dragStartPos;

    private Tween tweenScale;
    private Tween tweenMoveIcon;

    private PointerEvents pointerEvents;

    public event Action<RaycastResult> UnitIconDropped = (a) => { };

    public CreatureTemplate.CreatureType UnitId { get; private set; }

    public bool IsAnimating { get; private set; }

    private void Awake()
    {
        this.caption.text = LocalizationManager.Instance.Get("gui.menu.team.unittouse.caption");
        this.dragEvents.BeginDrag.AddListener(this.OnBeginDrag);
        this.dragEvents.Drag.AddListener(this.OnDrag);
        this.dragEvents.EndDrag.AddListener(this.OnEndDrag);
        // PointerEvents is added at runtime to the dragged object, alongside its drag events.
        this.pointerEvents = this.dragEvents.gameObject.AddComponent<PointerEvents>();
        this.pointerEvents.PointerDown.AddListener(this.OnPointerDown);
        this.pointerEvents.PointerUp.AddListener(this.OnPointerUp);
    }

    private void Start()
    {
        this.dragStartPos = dragEvents.transform.localPosition;
    }

    public void OnDisable()
    {
        // A zero start position is treated as not captured, so no reset happens in that case.
        if (this.dragStartPos != Vector3.zero && this.dragEvents != null)
        {
            this.dragEvents.transform.localPosition = this.dragStartPos;
        }

        TweenUtils.KillAndNull(ref this.tweenScale, true);
        TweenUtils.KillAndNull(ref this.tweenMoveIcon, false);

        // Pops whatever this panel pushed, because the gesture or animation that would have popped
        // it has been cut off.
        FpsManager.Instance.PopFps(this.GetType().Name);

        this.IsAnimating = false;
    }

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        this.UnitId = unitId;
        this.imageUnit.sprite = this.GetSprite(unitId);

        CreatureTemplate.CostInfo costInfo = UnitsManager.Instance.GetUnitCost(unitId);
        this.cost.text = costInfo.Amount.ToString();
        // The text colour is looked up by the resource the cost is paid in.
        this.cost.color = Colors.ActiveBattleButtonColors[costInfo.Resource];
    }

    private Sprite GetSprite(CreatureTemplate.CreatureType unitId)
    {
        // Human-person ids take their sprite from the units holder; any other id comes from the
        // battle-items holder. Both are keyed by the enum name.
        if (UnitsManager.IsHumanPerson(unitId))
        {
            return this.spriteHolderUnits.GetSprite(unitId.ToString());
        }
        else
        {
            return this.spriteHolderBattleItems.GetSprite(unitId.ToString());
        }
    }

    private void OnPointerDown(PointerEventData data)
    {
        FpsManager.Instance.PushHighFps(this.GetType().Name);
    }

    private void OnPointerUp(PointerEventData data)
    {
        // While a move tween runs, its OnKill callback does the pop, so pointer-up leaves the FPS
        // request in place.
        if (!this.IsAnimating)
        {
            FpsManager.Instance.PopFps(this.GetType().Name);
        }
    }

    private void OnBeginDrag(PointerEventData eventData)
    {
        // Starting a drag cancels any running move tween so the icon follows the pointer at once.
        TweenUtils.KillAndNull(ref this.tweenMoveIcon, false);

        FpsManager.Instance.PushHighFps(this.GetType().Name);

        // The dragged icon stops being a raycast target so the drop raycast hits what lies beneath
        // it. OnEndDrag restores this.
        this.dragEvents.GetComponent<TextV2>().raycastTarget = false;

        RectTransform icon = (RectTransform)this.dragEvents.transform;
        // The icon drops to 85% scale and springs back to full size over 0.5 s with an elastic
        // ease. OnKill clears the field when the tween ends.
        icon.transform.localScale = Vector3.one * 0.85f;
        this.tweenScale = icon.DOScale(1f, 0.5f)
            .SetEase(Ease.OutElastic)
            .OnKill(() => this.tweenScale = null);
    }

    private void OnDrag(PointerEventData eventData)
    {
        RectTransform icon = (RectTransform)this.dragEvents.transform;
        Vector2 localPoint;
        // The pointer's screen position is converted into the icon parent's local space, so the
        // icon's pivot tracks the pointer.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            (RectTransform)icon.transform.parent, eventData.position, eventData.pressEventCamera, out localPoint);
        icon.localPosition = localPoint;
    }

    private void OnEndDrag(PointerEventData eventData)
    {
        FpsManager.Instance.PopFps(this.GetType().Name);

        // Raised before the raycast flag is restored. Handlers may start one of the move
        // coroutines.
        this.UnitIconDropped(eventData.pointerCurrentRaycast);

        this.dragEvents.GetComponent<TextV2>().raycastTarget = true;

        TweenUtils.KillAndNull(ref this.tweenScale, true);
    }

    /// <summary>
    /// Throws if a move is already running. The coroutine ends only when the tween's OnKill fires,
    /// which DOTween does on completion under its default auto-kill.
    /// </summary>
    public IEnumerator CoAnimateIconToInitialPosition()
    {
        this.ThrowIfAnimating();
        this.IsAnimating = true;

        FpsManager.Instance.PushHighFps(this.GetType().Name);

        // Captured by the OnKill closure; the loop below polls it once per frame.
        bool killed = false;
        this.tweenMoveIcon = this.dragEvents.transform.DOLocalMove(this.dragStartPos, IconMoveTweenDuration, false)
            .OnKill(() =>
            {
                this.tweenMoveIcon = null;

                FpsManager.Instance.PopFps(this.GetType().Name);
                this.IsAnimating = false;
                killed = true;
            });

        while (!killed)
        {
            yield return null;
        }
    }

    public IEnumerator CoAnimateIconToPosition(Vector3 worldPos)
    {
        // Unlike the return animation, this one cancels a running move first. It relies on the
        // killed tween's OnKill callback clearing IsAnimating before the check below.
        if (this.IsAnimating)
        {
            TweenUtils.KillAndNull(ref this.tweenMoveIcon, false);
        }

        this.ThrowIfAnimating();
        this.IsAnimating = true;

        FpsManager.Instance.PushHighFps(this.GetType().Name);

        // The world target is converted into the parent's local space because DOLocalMove works in
        // local coordinates.
        Vector3 localPos = this.dragEvents.transform.parent.InverseTransformPoint(worldPos);

        bool killed = false;
        this.tweenMoveIcon = this.dragEvents.transform.DOLocalMove(localPos, IconMoveTweenDuration, false)
            .SetEase(Ease.OutBack)
            .OnKill(() =>
            {
                this.tweenMoveIcon = null;

                FpsManager.Instance.PopFps(this.GetType().Name);
                this.IsAnimating = false;
                killed = true;
            });

        while (!killed)
        {
            yield return null;
        }
    }

    private void ThrowIfAnimating()
    {
        if (this.IsAnimating)
        {
            throw new InvalidOperationException(
                "TeamMenuPanelUnitToUse.IsAnimating is true");
        }
    }
}
