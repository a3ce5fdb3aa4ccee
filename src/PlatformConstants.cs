public static class PlatformConstants
{
    /// <summary>
    /// The deep link that opens the sister game.
    /// </summary>
    public const string DeeplinkDA = "da://";
}
