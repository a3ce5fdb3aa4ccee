using System;
using UnityEngine;

/// <summary>
/// Base of every menu that MenuManager presents: Show activates the object, Hide deactivates it,
/// and RaiseMenuClosed tells the manager to hide it.
/// </summary>
public class CommonMenu : MonoBehaviour
{
    public event Action<CommonMenu, CloseOptions> MenuClosed = delegate { };

    public event Action<CommonMenu> HideFinished = delegate { };

    public bool IsShowing { get; private set; }

    /// <summary>
    /// Duration of the menus' own show and hide fades.
    /// </summary>
    protected float ShowTime
    {
        get { return 0.2f; }
    }

    protected virtual void Awake()
    {
    }

    public virtual void Show()
    {
        IsShowing = true;
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        IsShowing = false;
        gameObject.SetActive(false);
    }

    public virtual void ShowFade()
    {
    }

    public virtual void HideFade()
    {
    }

    /// <summary>
    /// By default a menu is restored as it is, with no initializer.
    /// </summary>
    public virtual void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        initializer = null;
        actionAfterPresent = null;
        stopSavingState = false;
    }

    protected void RaiseMenuClosed()
    {
        MenuClosed(this, CloseOptions.None);
    }

    protected void RaiseHideFinished()
    {
        HideFinished(this);
    }
}
