using System.Collections;
using System.Collections.Generic;

/// <summary>
/// In-game currencies; Coins first and COUNT last, with no gaps (MoneyManager loops over them).
/// </summary>
public enum InGameCurrencies
{
    Coins,
    Badges,
    Spins,
    COUNT
}

/// <summary>
/// An amount per currency, 0 when unset. Backed by a Dictionary, so writing an existing key while
/// enumerating is allowed (MoneyManager releases its stash that way).
/// </summary>
public class InGameCurrenciesList : IEnumerable<KeyValuePair<InGameCurrencies, int>>
{
    private readonly Dictionary<InGameCurrencies, int> amounts = new Dictionary<InGameCurrencies, int>();

    public int this[InGameCurrencies currency]
    {
        get
        {
            int amount;
            amounts.TryGetValue(currency, out amount);
            return amount;
        }
        set { amounts[currency] = value; }
    }

    public void Clear()
    {
        amounts.Clear();
    }

    public IEnumerator<KeyValuePair<InGameCurrencies, int>> GetEnumerator()
    {
        return amounts.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
