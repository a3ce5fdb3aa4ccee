/*
 * Holds the config-loaded rewards for coin packs, supply packs and bundles, grants them on
 * purchase, and records which bundles were bought or activated. LoadItems must fill the rewards
 * before any Buy call. The two sets are written only to the server saver and are replaced
 * wholesale on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using Newtonsoft.Json.Linq;

/// <summary>
/// Grants what the store sold: coin packs ("shop_coinPacks" amounts), supply packs (the
/// "shop_supplyPack" reward per pack) and bundles ("shop_bundle_&lt;type&gt;" rewards). Bought and
/// activated bundles are kept in the save.
/// </summary>
public class Shop : CommonReader, SaveGame.ISaveable
{
    public enum ShopBundleType
    {
        Starter,
        Swat,
        Circus,
        CoinsBundle1,
        CoinsBundle2,
        CoinsBundle3,
        CoinsBundle4,
        CoinsBundle5
    }

    private static Shop instance = new Shop();
    private readonly Dictionary<ShopBundleType, QuestReward> bundles = new Dictionary<ShopBundleType, QuestReward>();
    private int[] coinPackAmounts;
    private QuestReward supplyPack;
    private HashSet<ShopBundleType> bought = new HashSet<ShopBundleType>();
    private HashSet<ShopBundleType> activated = new HashSet<ShopBundleType>();

    private Shop()
        : base("shop_")
    {
    }

    public static Shop Instance
    {
        get { return instance; }
    }

    public bool IsShopBundleBought(ShopBundleType bundle)
    {
        return bought.Contains(bundle);
    }

    public void ActivateBundle(ShopBundleType bundle)
    {
        activated.Add(bundle);
    }

    /// <summary>
    /// The bundle's reward must have been loaded; buying it again grants the reward again, while
    /// the set keeps a single entry.
    /// </summary>
    public void BuyShopBundle(ShopBundleType bundle)
    {
        bundles[bundle].Give(true);
        bought.Add(bundle);
    }

    public void BuyCoinPack(ProductId productId)
    {
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, InAppUtils.CoinPacksInfo.GetAmount(productId));
    }

    /// <param name="source">where the purchase was made, for analytics</param>
    public void BuyAssistantPack(ProductId productId, string source)
    {
        // Grants the one supply reward once per unit of the product's amount, so an amount of 3
        // gives it three times.
        for (int i = 0; i < InAppUtils.SupplyPacksInfo.GetAmount(productId); i++)
            supplyPack.Give(true);
    }

    /// <summary>
    /// An index past the loaded amounts throws IndexOutOfRangeException.
    /// </summary>
    public int GetCoinPackAmount(int index)
    {
        return coinPackAmounts[index];
    }

    public override void ClearLoadedItems()
    {
        bundles.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // A value such as "100,500,1200" becomes {100, 500, 1200}; any non-integer piece throws
        // FormatException.
        coinPackAmounts = ((string)dict[ItemPrefix + "coinPacks"]).Split(',').Select(int.Parse).ToArray();
        supplyPack = QuestReward.Parse((string)dict[ItemPrefix + "supplyPack"]);
        // Every enum value needs its own bundle key, or the dictionary indexer throws; Add also
        // throws on a repeat, so ClearLoadedItems must run before a reload.
        foreach (ShopBundleType bundle in Enum.GetValues(typeof(ShopBundleType)))
            bundles.Add(bundle, QuestReward.Parse((string)dict[ItemPrefix + "bundle_" + bundle]));
        return true;
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("Shop.bought", JArray.FromObject(bought));
        saverServer.SaveItem("Shop.activated", JArray.FromObject(activated));
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // A missing key yields an empty array and so an empty set.
        bought = loaderServer.LoadItem("Shop.bought", new JArray()).ToObject<HashSet<ShopBundleType>>();
        activated = loaderServer.LoadItem("Shop.activated", new JArray()).ToObject<HashSet<ShopBundleType>>();
    }
}
