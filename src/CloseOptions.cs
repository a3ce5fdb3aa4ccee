/// <summary>
/// How a menu was closed, passed with CommonMenu.MenuClosed.
/// </summary>
public enum CloseOptions
{
    None
}

// Named by `using Tools;` in the menus; its types are global.
namespace Tools
{
}
