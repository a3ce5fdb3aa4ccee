using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A full-screen menu with a close button covering the screen behind its window.
/// </summary>
public class WindowMenu : CommonMenu
{
    [SerializeField] private Button fullscreenCloseButton;

    protected UnityEvent FullscreenCloseButtonClicked
    {
        get { return fullscreenCloseButton.onClick; }
    }
}

// Named by `using` in the weekly event menus; their types are global.
namespace EF.UI
{
}

namespace EhQuests.Quests.Rewards
{
}
