/*
 * Latches a flag that shows the badge bar once the badge currency changes or a unit becomes
 * buyable with badges. Init hooks both managers' badge callbacks, and both funnel into SetShowBar,
 * which sets NeedShowBadgeBar and raises NeedShowBadgeBarEvent only on the step from false to
 * true. The flag round-trips through the server saver.
 */
using System;

internal class BadgeBarShowingController : SaveGame.ISaveable
{
    public event Action NeedShowBadgeBarEvent = () => { };
    public static BadgeBarShowingController Instance { get { return instance; } }
    public bool NeedShowBadgeBar { get; private set; }

    public void Init()
    {
        MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Badges]
            += SetShowBarFromMoneyManager;

        UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[InGameCurrencies.Badges]
            += SetShowBarFromUnitsManager;
    }

    private static BadgeBarShowingController instance = new BadgeBarShowingController();

    private void SetShowBarFromMoneyManager(int current, int delta)
    {
        SetShowBar();
    }

    private void SetShowBarFromUnitsManager()
    {
        SetShowBar();
    }

    private void SetShowBar()
    {
        if (!NeedShowBadgeBar)
        {
            NeedShowBadgeBar = true;
            NeedShowBadgeBarEvent();
        }
    }

    #region ISaveable

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // A missing key loads as false, and loading sets the flag without raising
        // NeedShowBadgeBarEvent.
        NeedShowBadgeBar = loaderServer.LoadItem("BadgeBar.NeedShowBar", false);
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("BadgeBar.NeedShowBar", NeedShowBadgeBar);
    }

    #endregion ISaveable
}
