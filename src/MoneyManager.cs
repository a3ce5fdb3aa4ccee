/*
 * Tracks a balance per in-game currency. Part of a balance can be held in a stash that counts in
 * the total but stays hidden from the visible amount until released. Changes to the visible amount
 * are reported through per-currency delegates that Init registers, so Init must run before any
 * add, remove or release. Totals go to and come from the server saver; the stash is not saved and
 * is cleared on load. The class also owns timed RestoreCurrency entries and saves and loads them
 * along with the totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class MoneyManager : SaveGame.ISaveable
{
    private static MoneyManager instance = new MoneyManager();
    private InGameCurrenciesList currencies = new InGameCurrenciesList();
    private InGameCurrenciesList currenciesStash = new InGameCurrenciesList(); //coins in stash are also counted in currencies


	private SortedList<InGameCurrencies, ChangedDelegate> currencyChangedEvents = new SortedList<InGameCurrencies, ChangedDelegate>(); //current, delta


    private MoneyManager()
    {
        // Only spins get a restore timer; other currencies have none.
        restoreCurrencies = new List<RestoreCurrency>();

        RestoreCurrency restoreSpins = new RestoreCurrency();
        restoreSpins.Init(InGameCurrencies.Spins);
        restoreCurrencies.Add(restoreSpins);
    }

    public static MoneyManager Instance
    {
        get { return instance; }
    }

    public static IEnumerable<InGameCurrencies> AllCurrencies
	{
		get
        {
            // Relies on the enum values from Coins up to COUNT being consecutive. COUNT itself is
            // excluded.
            for (InGameCurrencies i = InGameCurrencies.Coins; i < InGameCurrencies.COUNT; ++i)
                yield return i;
        }
	}

    public delegate void ChangedDelegate(int current, int delta);

    /// <summary>
    /// Exposes the live list, so callers attach their handlers with += on an entry after Init has
    /// created it.
    /// </summary>
    public SortedList<InGameCurrencies, ChangedDelegate> CurrencyChanged
    {
        get { return currencyChangedEvents; }
    }

    /********************************************************************/
    public int CurrencyAmount(InGameCurrencies currency)
    {
        // Example: a total of 150 with 50 stashed shows 100.
        return currencies[currency] - currenciesStash[currency];
    }

    /********************************************************************/
    public void Init()
    {
        Game.Instance.SceneControllerChanged += delegate(SceneController c)
        {
            // On each scene controller change, every stashed amount is released into the visible
            // balance.
            foreach (var currStash in currenciesStash)
                AddCurrencyFromStash(currStash.Key, currStash.Value);
        };

        foreach (var currency in AllCurrencies)
        {
            // A no-op handler per currency lets the events be invoked without a null check.
            // SortedList.Add throws if Init runs twice.
            currencyChangedEvents.Add(currency, (a, b)=>{});
        }
    }

    /********************************************************************/
    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Example key for coins: "MoneyManager.coins_acc". The stored value is the total,
        // including any stash.
        foreach (InGameCurrencies currency in AllCurrencies)
            saverServer.SaveItem(string.Format("MoneyManager.{0}_acc", currency.ToString().ToLower()), currencies[currency]);

        foreach (var c in restoreCurrencies)
            c.Save(saverLocal, saverServer);
    }

    /********************************************************************/
    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        currencies.Clear();
        currenciesStash.Clear();
    }

    /********************************************************************/
    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // A currency missing from the server save loads as 0.
        foreach (InGameCurrencies currency in AllCurrencies)
            currencies[currency] = loaderServer.LoadItem(string.Format("MoneyManager.{0}_acc", currency.ToString().ToLower()), 0);

        foreach (var c in restoreCurrencies)
            c.Load(loaderLocal, loaderServer);
    }

    /********************************************************************/
    public void AddCurrency(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;
        if (amount < 0)
            throw new InvalidOperationException();

        // Clamps so the total cannot exceed Int32.MaxValue: with 2,147,483,640 held, adding 100
        // adds 7, and the event reports 7.
        if (amount > Int32.MaxValue - currencies[currency])
            amount = Int32.MaxValue - currencies[currency];

        currencies[currency] += amount;
        currencyChangedEvents[currency](CurrencyAmount(currency), amount);
    }

    /********************************************************************/
    public void RemoveCurrency(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;
        // Checks against the visible balance, so a removal never dips into stashed coins.
        if (amount < 0 || amount > CurrencyAmount(currency))
            throw new InvalidOperationException();
        currencies[currency] -= amount;
        currencyChangedEvents[currency](CurrencyAmount(currency), -amount);
    }

    /********************************************************************/
    public void AddCurrencyToStash(InGameCurrencies currency, int amount)
    {
        // Uses the same clamp as AddCurrency. No change event fires, because the visible amount
        // does not move.
        if (amount > Int32.MaxValue - currencies[currency])
            amount = Int32.MaxValue - currencies[currency];

        currencies[currency] += amount;
        currenciesStash[currency] += amount;
    }

    /********************************************************************/
    public void AddCurrencyFromStash(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;

        // Example: a stash of 30 and a request of 50 release 30 with a warning. The total is
        // unchanged, and only the hidden part shrinks.
        int amountFromStash = Mathf.Min(currenciesStash[currency], amount);
        if (amount > currenciesStash[currency])
            Debug.LogWarning(string.Format("MoneyManager.AddCurrencyFromStash: not enough {0} in stash, requested {1}, in stash {2}", currency, amount, currenciesStash[currency]));
        currenciesStash[currency] -= amountFromStash;
        // The event reports the amount actually released.
        currencyChangedEvents[currency](CurrencyAmount(currency), amountFromStash);
    }

	private List<RestoreCurrency> restoreCurrencies;

    public RestoreCurrency GetRestoreCurrency(InGameCurrencies currency)
    {
		// Returns null for a currency without a restore timer.
		return restoreCurrencies.FirstOrDefault(c => c.Currency == currency);
    }

}
