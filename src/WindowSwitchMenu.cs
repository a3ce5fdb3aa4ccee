using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One page of a WindowSwitchMenu.
/// </summary>
public class WindowSwitchContent : MonoBehaviour
{
}

/// <summary>
/// A window that pages between items: the current content with its left and right neighbours.
/// Moving turns a neighbour into the current content and the far one into the new neighbour, then
/// InitContent fills them.
/// </summary>
public abstract class WindowSwitchMenu : WindowMenu
{
    [SerializeField] private Button buttonMoveLeft;
    [SerializeField] private Button buttonMoveRight;

    [field: SerializeField] protected WindowSwitchContent CurrentContent { get; set; }
    [field: SerializeField] protected WindowSwitchContent LeftContent { get; set; }
    [field: SerializeField] protected WindowSwitchContent RightContent { get; set; }

    protected string MenuName
    {
        get { return GetType().Name; }
    }

    protected override void Awake()
    {
        base.Awake();
        buttonMoveLeft.onClick.AddListener(OnButtonMoveLeftClicked);
        buttonMoveRight.onClick.AddListener(OnButtonMoveRightClicked);
    }

    protected abstract void InitContent();
    protected abstract bool CanMoveLeft();
    protected abstract bool CanMoveRight();

    protected void OnButtonMoveLeftClicked()
    {
        if (!CanMoveLeft())
        {
            return;
        }
        WindowSwitchContent right = RightContent;
        RightContent = CurrentContent;
        CurrentContent = LeftContent;
        LeftContent = right;
        InitContent();
    }

    protected void OnButtonMoveRightClicked()
    {
        if (!CanMoveRight())
        {
            return;
        }
        WindowSwitchContent left = LeftContent;
        LeftContent = CurrentContent;
        CurrentContent = RightContent;
        RightContent = left;
        InitContent();
    }
}
