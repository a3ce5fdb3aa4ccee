/*
 * Defines the contract for a store the game buys from. Callers request prices, payments and
 * restores through the abstract methods. A subclass reports results by calling the protected
 * Raise* helpers, which fire the matching public events.
 */
using System;

namespace Billing
{
    /// <summary>
    /// A store the game buys from. Subclasses report back through the Raise* methods.
    /// </summary>
    public abstract class IStore : IDisposable
    {
        /// <summary>
        /// Each event starts with an empty handler, so the Raise* helpers can invoke it with no
        /// null check even when nobody has subscribed.
        /// </summary>
        public event Action<string, string> ProductInfoReceived = (shopProductId, price) => { };
        public event Action<string, string> ItemPurchased = (shopProductId, transactionId) => { };
        public event Action RestorePurchasesFinished = () => { };

        public abstract void Dispose();
        public abstract void RequestPrices(string[] ids, bool[] consumableTypes);
        public abstract void CancelRequestPrices();
        public abstract bool CanMakePayments();
        public abstract void RequestPayment(string productId);
        public abstract void FinalizeSuccessfulPayment(string productId, string transactionId);
        public abstract bool CanRestorePurchases();
        public abstract void RestorePurchases();

        protected void RaiseProductInfoReceived(string shopProductId, string priceString)
        {
            ProductInfoReceived(shopProductId, priceString);
        }

        protected void RaiseItemPurchased(string shopProductId, string transactionId)
        {
            ItemPurchased(shopProductId, transactionId);
        }

        protected void RaiseRestorePurchasesFinished()
        {
            RestorePurchasesFinished();
        }
    }
}
