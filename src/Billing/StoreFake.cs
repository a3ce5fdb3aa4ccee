/*
 * Stands in for a real store by answering each IStore request after a one-second coroutine delay
 * on Game.Instance. Price requests give every product without a price a random one and report it.
 * Payments and restores report purchases through the base Raise methods, and
 * BeforeFakeItemPurchased fires just before each simulated purchase. A failed purchase id left in
 * the local save is replayed one frame after construction and cleared from the save at once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Billing
{
    class StoreFake : IStore
    {
        private List<InApp> products;

        public StoreFake(List<InApp> inApps)
        {
            products = new List<InApp>();
            products = inApps;

            var failedIAPID = Settings.Instance.LocalSave.FailedIAPID;
            if (!string.IsNullOrEmpty(failedIAPID))
            {
                Game.Instance.StartCoroutine(CoRetryFailedPurchase(failedIAPID));
                // Cleared right away, before the coroutine runs, so the saved id is not picked up
                // a second time.
                Settings.Instance.LocalSave.FailedIAPID = null;
            }
        }

        /// <summary>
        /// Initialized with an empty delegate, so it can be invoked without a null check.
        /// </summary>
        public event Action BeforeFakeItemPurchased = () => { };

        public override void Dispose()
        {
        }

        public override void RequestPrices(string[] ids, bool[] consumableTypes)
        {
            Game.Instance.StartCoroutine(CoRequestPrices());
        }

        private IEnumerator CoRequestPrices()
        {
            yield return new WaitForSeconds((float)WaitingTimePrices.TotalSeconds);
            PricesReceived();
        }

        public override void CancelRequestPrices()
        {
        }

        public override bool CanMakePayments()
        {
            return true;
        }

        public override void RequestPayment(string productId)
        {
            Game.Instance.StartCoroutine(CoRequestPayment(productId));
        }

        public override void FinalizeSuccessfulPayment(string productId, string transactionId)
        {
        }

        private IEnumerator CoRequestPayment(string productId)
        {
            yield return new WaitForSeconds((float)WaitingTimePurchase.TotalSeconds);
            BeforeFakeItemPurchased();
            OnItemPurchased(productId);
        }

        public override bool CanRestorePurchases()
        {
            return true;
        }

        public override void RestorePurchases()
        {
            Game.Instance.StartCoroutine(CoRestorePurchases());
        }

        private IEnumerator CoRestorePurchases()
        {
            yield return new WaitForSeconds((float)WaitingTimePurchase.TotalSeconds);
            _PurchasesRestored();
        }

        private void PricesReceived()
        {
            foreach (var inApp in products)
            {
                if (inApp.Price == 0.0f)
                {
                    // Next(10) returns 0 to 9, so prices run from 0.99 to 9.99; a draw of 4 gives
                    // 4.99. Products with a non-zero Price keep both their price and their
                    // existing label.
                    inApp.Price = (float)(staticRandom.Next(10) + 0.99);
                    inApp.PriceString = inApp.Price.ToString() + "\u00A0₽";
                }
                RaiseProductInfoReceived(inApp.ShopProductId, inApp.PriceString);
            }
        }

        private void _PurchasesRestored()
        {
            // Next(1, Count) gives between 1 and Count - 1 draws. Indexes are drawn with repeats
            // allowed, and only non-consumable picks are reported, so a run may report none before
            // RestorePurchasesFinished is raised.
            int restoredPurchaseNumber = staticRandom.Next(1, products.Count);
            for (int i = 0; i < restoredPurchaseNumber; i++)
            {
                int productIndex = staticRandom.Next(products.Count);
                if (!products[productIndex].IsConsumable)
                {
                    string shopProductId = products[productIndex].ShopProductId;
                    RaiseItemPurchased(shopProductId, string.Empty);
                }
            }
            RaiseRestorePurchasesFinished();
        }

        private void OnItemPurchased(string shopProductId)
        {
            RaiseItemPurchased(shopProductId, string.Empty);
        }

        private IEnumerator CoRetryFailedPurchase(string productId)
        {
            Debug.Log("StoreFake.CoRetryFailedPurchase, productId:" + productId);
            // Waits one frame before raising the events.
            yield return null;
            Debug.Log("StoreFake.CoRetryFailedPurchase, raising events");
            BeforeFakeItemPurchased();
            OnItemPurchased(productId);
        }

        static readonly TimeSpan WaitingTimePrices = TimeSpan.FromSeconds(1.0);
        static readonly TimeSpan WaitingTimePurchase = TimeSpan.FromSeconds(1.0);
        static System.Random staticRandom = new System.Random();
    }
}
