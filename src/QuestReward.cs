using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// What a flying reward shows: one of the currencies or items.
/// </summary>
public enum RewardType
{
    Coins,
    Badges,
    Spins,
    Items
}

/// <summary>
/// Currencies, units and battle items a reward gives. Text form: entries "Name:amount" joined by
/// ',', the name a currency or a unit, e.g. "Coins:150,Spins:2,Medkit:1".
/// </summary>
public class QuestReward
{
    public QuestReward()
    {
        Currencies = new InGameCurrenciesList();
        Items = new Dictionary<CreatureTemplate.CreatureType, int>();
    }

    public InGameCurrenciesList Currencies { get; private set; }
    public Dictionary<CreatureTemplate.CreatureType, int> Items { get; private set; }

    /// <summary>
    /// Throws on empty text, an unknown name or an amount that is not a plain number.
    /// </summary>
    public static QuestReward Parse(string value)
    {
        var reward = new QuestReward();
        foreach (string entry in value.Split(','))
        {
            string[] parts = entry.Split(':');
            if (parts.Length != 2)
                throw new FormatException("QuestReward: bad entry '" + entry + "' in '" + value + "'");
            string name = parts[0];
            int amount = int.Parse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture);
            // IsDefined with a string matches names only, so "1:5" is rejected.
            if (name != "COUNT" && Enum.IsDefined(typeof(InGameCurrencies), name))
                reward.Currencies[(InGameCurrencies)Enum.Parse(typeof(InGameCurrencies), name)] += amount;
            else if (name != "None" && Enum.IsDefined(typeof(CreatureTemplate.CreatureType), name))
            {
                var unit = (CreatureTemplate.CreatureType)Enum.Parse(typeof(CreatureTemplate.CreatureType), name);
                reward.Items[unit] = reward.Items.GetValueOrDefault(unit) + amount;
            }
            else
                throw new FormatException("QuestReward: unknown reward '" + name + "' in '" + value + "'");
        }
        return reward;
    }

    /// <param name="immediately">every caller passes true: all is credited at once</param>
    public void Give(bool immediately)
    {
        foreach (var currency in Currencies)
            MoneyManager.Instance.AddCurrency(currency.Key, currency.Value);
        foreach (var item in Items)
            UnitsManager.Instance.AddUnit(item.Key, item.Value);
    }

    public QuestReward Clone()
    {
        var clone = new QuestReward();
        foreach (var currency in Currencies)
            clone.Currencies[currency.Key] = currency.Value;
        clone.Items = new Dictionary<CreatureTemplate.CreatureType, int>(Items);
        return clone;
    }
}
