namespace Billing
{
    /// <summary>
    /// The store's products. Each pack family is consecutive (InAppUtils counts from its first id).
    /// </summary>
    public enum ProductId
    {
        SupplyPack1,
        SupplyPack2,
        SupplyPack3,
        SupplyPack4,
        CoinPack1,
        CoinPack2,
        CoinPack3,
        CoinPack4,
        StarterPack,
        SwatShopBundle,
        CircusShopBundle,
        CoinsShopBundle1,
        CoinsShopBundle2,
        CoinsShopBundle3,
        CoinsShopBundle4,
        CoinsShopBundle5
    }
}
