/*
 * Formats whole numbers for display, with a space between each group of three digits, whatever the
 * current culture.
 */
using System.Globalization;

public static class NumberUtils
{
    private static readonly NumberFormatInfo GroupFormat = new NumberFormatInfo { NumberGroupSeparator = " " };

    /// <summary>
    /// 1234567 gives "1 234 567".
    /// </summary>
    public static string GetGroupSeparatedNumber(int number)
    {
        return number.ToString("#,0", GroupFormat);
    }
}
