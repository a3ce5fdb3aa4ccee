/// <summary>
/// Money text for prices and effects: "100 500", or short "100K".
/// </summary>
public static class FxMoneyFormatter
{
    public static string FormatMoney(int amount, bool isShort)
    {
        if (isShort && amount >= 1000)
        {
            return NumberUtils.GetGroupSeparatedNumber(amount / 1000) + "K";
        }
        return NumberUtils.GetGroupSeparatedNumber(amount);
    }
}
