/*
 * Models each purchasable store product and what happens when its purchase succeeds. InApp carries
 * the game's ProductId, the store's product id string, a price and a price label, and defaults to
 * consumable. Each subclass's PurchaseSuccessful hands the purchase to Shop as a coin pack, bundle
 * or supply pack, while the local item does nothing.
 */
using System;

namespace Billing
{
    public abstract class InApp : IDisposable
    {
        public InApp(ProductId id, string shopProductId)
        {
            ProductId = id;
            ShopProductId = shopProductId;
            // Every subclass shown keeps this default; only a subclass can change it through the
            // protected setter.
            IsConsumable = true;
        }

        public ProductId ProductId { get; set; }
        public string ShopProductId { get; set; }

        private string priceStringOverride;
        /// <summary>
        /// Localized
        /// </summary>
        public string PriceString
        {
            get {
                // An unset or empty override falls back to the localized text for key iap.buy, so
                // assigning null or an empty string restores that fallback.
                return string.IsNullOrEmpty(priceStringOverride)
                        ? LocalizationManager.Instance.Get("iap.buy")
                        : priceStringOverride;
            }
            set { priceStringOverride = value; }
        }
        public virtual float Price { get; set; }

        public bool IsConsumable { get; protected set; }

        public abstract void PurchaseSuccessful();

        public virtual void Dispose()
        { }

        public override string ToString()
        {
            return "InApp " + ProductId + " " + ShopProductId;
        }
    }

    public class InAppCoinPacks : InApp
    {
        public InAppCoinPacks(ProductId id, string shopProductId) : base(id, shopProductId)
        { }

        public override void PurchaseSuccessful()
        {
            Shop.Instance.BuyCoinPack(ProductId);
        }
    }

    public class InAppShopBundle : InApp
    {
        static InAppShopBundle()
        {
            // Maps each bundle product to its Shop bundle type. It is built once in the static
            // constructor, before any instance exists.
            BundlesProductIds = new System.Collections.Generic.Dictionary<ProductId, Shop.ShopBundleType>();
            {
                BundlesProductIds.Add(ProductId.StarterPack, Shop.ShopBundleType.Starter);
                BundlesProductIds.Add(ProductId.SwatShopBundle, Shop.ShopBundleType.Swat);
                BundlesProductIds.Add(ProductId.CircusShopBundle, Shop.ShopBundleType.Circus);
                BundlesProductIds.Add(ProductId.CoinsShopBundle1, Shop.ShopBundleType.CoinsBundle1);
                BundlesProductIds.Add(ProductId.CoinsShopBundle2, Shop.ShopBundleType.CoinsBundle2);
                BundlesProductIds.Add(ProductId.CoinsShopBundle3, Shop.ShopBundleType.CoinsBundle3);
                BundlesProductIds.Add(ProductId.CoinsShopBundle4, Shop.ShopBundleType.CoinsBundle4);
                BundlesProductIds.Add(ProductId.CoinsShopBundle5, Shop.ShopBundleType.CoinsBundle5);
            }
        }

        public InAppShopBundle(ProductId id, string shopProductId)
            : base(id, shopProductId)
        {
            // A ProductId missing from BundlesProductIds throws KeyNotFoundException here, at
            // construction rather than at purchase.
            bundleType = BundlesProductIds[id];
        }

        private Shop.ShopBundleType bundleType;
        public static readonly System.Collections.Generic.Dictionary<ProductId, Shop.ShopBundleType> BundlesProductIds;

        public override void PurchaseSuccessful()
        {
            Shop.Instance.BuyShopBundle(bundleType);
        }
    }

    public class InAppSupplyPacks : InApp
    {
        public InAppSupplyPacks(ProductId id, string shopProductId)
            : base(id, shopProductId)
        { }

        public override void PurchaseSuccessful()
        {
            // Supply packs go through the assistant-pack purchase with the fixed argument
            // "shop_box1".
            Shop.Instance.BuyAssistantPack(ProductId, "shop_box1");
        }
    }

    public class InAppMyLocalInApp : InApp
    {
        public InAppMyLocalInApp(ProductId id, string shopProductId)
            : base(id, shopProductId)
        {
            // A non-zero Price stops StoreFake from replacing it with a random price, and
            // PriceString is formatted from this same value.
            Price = 100500;
            PriceString = FxMoneyFormatter.FormatMoney((int)Price, false);
        }

        public override void PurchaseSuccessful()
        {
        }
    }
}
