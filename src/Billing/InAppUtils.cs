/*
 * Describes the two families of packs sold as a run of consecutive ProductId values. CommonPacks
 * turns a product id into a zero-based index by subtracting FirstProductId, then uses that index
 * to read per-pack discounts and amounts. SupplyPacks holds its amounts in a table, while
 * CoinPacks asks Shop. One shared instance of each is exposed.
 */
namespace Billing
{
    public static class InAppUtils
    {
        public static SupplyPacks SupplyPacksInfo { get { return supplyPacks; } }
        public static CoinPacks CoinPacksInfo { get { return coinPacks; } }

        private static SupplyPacks supplyPacks = new SupplyPacks();
        private static CoinPacks coinPacks = new CoinPacks();

        public abstract class CommonPacks
        {
            public abstract int IAPCount { get; }
            public abstract int[] BundleDiscount { get; }
            public abstract ProductId FirstProductId { get; }
            public abstract ChestPlace.ChestType ChestType { get; }
            public abstract int GetAmount(ProductId productId);

            protected CommonPacks()
            {
            }

            public ProductId GetProductId(int index)
            {
                // Treats the IAPCount ids starting at FirstProductId as consecutive enum values;
                // for SupplyPacks, index 2 gives SupplyPack1 + 2.
                return FirstProductId + index;
            }

            public int GetIndex(ProductId productId)
            {
                return productId - FirstProductId;
            }

            public int GetDiscount(ProductId productId)
            {
                // There is no range check here. An id below or past the range gives an index
                // outside the array and throws IndexOutOfRangeException, so IsValidProductId is
                // the guard.
                return BundleDiscount[GetIndex(productId)];
            }

            public bool IsValidProductId(ProductId productId)
            {
                return productId >= FirstProductId && productId < FirstProductId + IAPCount;
            }
        }

        public class SupplyPacks : CommonPacks
        {
            public SupplyPacks() : base()
            {
            }

            public override int IAPCount { get { return 4; } }

            /// <summary>
            /// Both tables line up by index: the third supply pack (index 2) shows a -33 discount
            /// and holds 10 items.
            /// </summary>
            private static readonly int[] BundleDiscountArray = new int[] { 0, -25, -33, -40 };
            private static readonly int[] AmountsInBundleArray = new int[] { 1, 4, 10, 25 };
            public override int[] BundleDiscount { get { return BundleDiscountArray; } }
            public override ProductId FirstProductId { get { return ProductId.SupplyPack1; } }
            public override ChestPlace.ChestType ChestType { get { return ChestPlace.ChestType.Pack; } }

            public override int GetAmount(ProductId productId)
            {
                return AmountsInBundleArray[GetIndex(productId)];
            }
        }

        public class CoinPacks : CommonPacks
        {
            public CoinPacks()
                : base()
            {
            }

            public override int IAPCount { get { return 4; } }

            private static readonly int[] BundleDiscountArray = new int[] { 0, -25, -33, -40 };
            public override int[] BundleDiscount { get { return BundleDiscountArray; } }
            public override ProductId FirstProductId { get { return ProductId.CoinPack1; } }
            public override ChestPlace.ChestType ChestType { get { return ChestPlace.ChestType.Coins; } }

            public override int GetAmount(ProductId productId)
            {
                // Coin amounts come from Shop by the same index rather than from a local table.
                return Shop.Instance.GetCoinPackAmount(GetIndex(productId));
            }
        }
    }
}
