/*
 * Builds the fixed list of purchasable products, pairing each ProductId with its store product id
 * string and choosing the InApp subclass that decides how a purchase is delivered. Each call to
 * InApps builds a new list of new product objects, so callers never share instances.
 */
using System.Collections.Generic;
using Billing;

static class InAppFactory
{
    public static List<InApp> InApps()
    {
        var inApps = _InApps();
        return inApps;
    }

    private static List<InApp> _InApps()
    {
        var allInApps = new List<InApp>();

        // Four supply products and four coin products, matching the IAPCount of 4 for each family
        // in InAppUtils.
        allInApps.Add(new InAppSupplyPacks(ProductId.SupplyPack1, "com.torralio.dazw.smallmilitarypack"));
        allInApps.Add(new InAppSupplyPacks(ProductId.SupplyPack2, "com.torralio.dazw.mediummilitarypack"));
        allInApps.Add(new InAppSupplyPacks(ProductId.SupplyPack3, "com.torralio.dazw.largemilitarypack"));
        allInApps.Add(new InAppSupplyPacks(ProductId.SupplyPack4, "com.torralio.dazw.epicmilitarypack"));

        allInApps.Add(new InAppCoinPacks(ProductId.CoinPack1, "com.torralio.dazw.coinpack1"));
        allInApps.Add(new InAppCoinPacks(ProductId.CoinPack2, "com.torralio.dazw.coinpack2"));
        allInApps.Add(new InAppCoinPacks(ProductId.CoinPack3, "com.torralio.dazw.coinpack3"));
        allInApps.Add(new InAppCoinPacks(ProductId.CoinPack4, "com.torralio.dazw.coinpack4"));

        // Every bundle id here has an entry in InAppShopBundle.BundlesProductIds, which the
        // InAppShopBundle constructor requires.
        allInApps.Add(new InAppShopBundle(ProductId.StarterPack, "com.torralio.dazw.starterpack"));
        allInApps.Add(new InAppShopBundle(ProductId.SwatShopBundle, "com.torralio.dazw.swatpack"));
        allInApps.Add(new InAppShopBundle(ProductId.CircusShopBundle, "com.torralio.dazw.circusbundl"));
        allInApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle1, "com.torralio.dazw.coinpack4sale50"));
        allInApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle2, "com.torralio.dazw.coinpack3sale90"));
        allInApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle3, "com.torralio.dazw.coinpack3sale50"));
        allInApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle4, "com.torralio.dazw.coinpack3sale75"));
        allInApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle5, "com.torralio.dazw.coinpack2sale70"));

        return allInApps;
    }
}
