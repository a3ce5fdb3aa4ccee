/// <summary>
/// Holds global debug switches that are all off by default; the readonly fields are fixed once the
/// class initializes.
/// </summary>
public static class DebugDefines
{
    public static readonly bool IsSavingPlainJson = false;
    public static readonly bool IsLoadingPlainJson = false;
    public static readonly bool DisableSound = false;
    public static readonly bool DisableMusic = false;
    public static readonly bool DebugMenuEnabled = false;
    public static readonly bool NoStorePrices = false;
    public static readonly bool SkipWebConfigDownload = false;
    public static readonly bool IsSyncDebug = false;
    public static readonly bool IsSavegameCheckKeys = false;
    public static readonly bool EnableAWSSDKLogging = false;
    /// <summary>
    /// Unlike the fields above, this has a public setter, so any code can turn free purchases on or
    /// off at runtime.
    /// </summary>
    public static bool IsFreePurchases { get; set; } = false;
}
