// Stand-in for the billing store client (Kanga.Market). It reaches no store and answers unpaid:
// nothing is owned and a restore finds nothing to restore. Only a test's own call to
// MarkNoAdsOwned marks the no-ads product as owned.
using System;
using Core.Debugging;
using Core.Utils;

namespace Kanga.Market
{
    public class Product
    {
        public string id;
    }

    public static class MarketEvents
    {
        public static event Action ProductsFetched;

        internal static void SendProductsFetched() => ProductsFetched?.Invoke();
    }

    public class ProductManager : MonoSingleton<ProductManager>
    {
        public enum PurchaseResult { SUCCESS, FAILED, ALREADY_OWN }

        private bool m_noAdsOwned;

        protected override void Start()
        {
            base.Start();
            Debugger.Log("Store: products fetched");
            MarketEvents.SendProductsFetched();
        }

        public bool HasPurchasedNoAds() => m_noAdsOwned;

        public void RestorePurchases(Action<Product, PurchaseResult> onRestored)
        {
            Debugger.Log("Store: restore purchases, no-ads owned: " + m_noAdsOwned);
            onRestored(m_noAdsOwned ? new Product { id = "no_ads" } : null, m_noAdsOwned ? PurchaseResult.ALREADY_OWN : PurchaseResult.FAILED);
        }

        /// <summary>For tests only: the player owns the no-ads product.</summary>
        internal void MarkNoAdsOwned() => m_noAdsOwned = true;
    }
}
