/// <summary>
/// Screen helpers for the HUD.
/// </summary>
public static class ScreenUtils
{
    /// <summary>
    /// Screen pixels per HUD unit: the HUD is laid out at DpiManager.BaseDPI.
    /// </summary>
    public static float GetZoomForHUD()
    {
        return DpiManager.DPI / DpiManager.BaseDPI;
    }
}
