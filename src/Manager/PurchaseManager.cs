/*
 * Wraps Unity IAP for a single non-consumable premium product. InitializePurchases registers the
 * product and makes this object the store listener. OnInitialized keeps the controller, the
 * extensions and the product, which PurchasePremium and RestorePurchases need. Each purchase or
 * restore attempt first fires a started event. It then fires a failure at once if the store is not
 * ready, or else waits for the outcome from the store callbacks. A purchase of the premium id sets
 * LocalDataHelper.Premium and flushes before it fires success.
 */
using Galbetro.Components.Managers;
using Galbetro.Helpers;
using Galbetro.Helpers.Enums;
using UnityEngine.Purchasing;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// Talks to the store for the one premium product, and fires the purchase and restore
    /// progress events that PurchaseOverlay shows.
    /// </summary>
    public class PurchaseManager : IStoreListener
    {
        public const string PremiumProductId = "premium";

        protected IStoreController Controller;
        protected IExtensionProvider Extensions;

        /// <summary>
        /// Null until the store has loaded the product.
        /// </summary>
        public Product Premium { get; private set; }

        public string PremiumPrice
        {
            get
            {
                // Premium is null until OnInitialized runs, so reading this earlier throws a
                // NullReferenceException.
                return Premium.metadata.localizedPriceString;
            }
        }

        public void InitializePurchases()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            builder.AddProduct(PremiumProductId, ProductType.NonConsumable);

            UnityPurchasing.Initialize(this, builder);
        }

        public void PurchasePremium()
        {
            EventManager.Global.Fire(EventType.UIEvent.PURCHASE_STARTED);

            // Before the store has initialized, Premium is null and the failure follows the
            // started event at once, so the overlay still gets an outcome.
            if (Premium == null)
            {
                EventManager.Global.Fire(EventType.UIEvent.PURCHASE_FAILED);
            }
            else
            {
                Controller.InitiatePurchase(Premium);
            }
        }

        public void RestorePurchases()
        {
            EventManager.Global.Fire(EventType.UIEvent.RESTORE_PURCHASE_STARTED);

            // Extensions is set only in OnInitialized, so a restore requested before
            // initialization fails straight away.
            if (Extensions == null)
            {
                EventManager.Global.Fire(EventType.UIEvent.RESTORE_PURCHASE_FAILED);
            }
            else
            {
                // OnRestored only reports whether the restore call succeeded; restored purchases
                // come back through ProcessPurchase like new ones.
                Extensions.GetExtension<IAppleExtensions>().RestoreTransactions(OnRestored);
            }
        }

        private void OnRestored(bool success)
        {
            EventManager.Global.Fire(success ? EventType.UIEvent.RESTORE_PURCHASE_COMPLETE : EventType.UIEvent.RESTORE_PURCHASE_FAILED);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Controller = controller;
            Extensions = extensions;

            Premium = controller.products.WithID(PremiumProductId);
        }

        /// <summary>
        /// Nothing is stored on failure, so Premium and Extensions stay null and every later
        /// purchase or restore fails at once.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
        }

        /// <summary>
        /// A paid premium purchase is stored at once.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            if (e.purchasedProduct.definition.id == PremiumProductId)
            {
                LocalDataHelper.Premium = true;
                // The flush runs before the success event, so the flag is already flushed when
                // listeners react to it.
                CachedPlayerPrefs.Flush();

                EventManager.Global.Fire(EventType.UIEvent.PURCHASE_SUCCESS);
            }

            // Any other product id is also returned as Complete, so the store finishes it without
            // anything being granted here.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            EventManager.Global.Fire(EventType.UIEvent.PURCHASE_FAILED);
        }
    }
}
