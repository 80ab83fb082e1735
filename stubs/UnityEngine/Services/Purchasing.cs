// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service, as far as the game names it. No
// store is here: nothing initializes it, so nothing ever reports a purchase, and a subscription is
// never reported as paid.
using System;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductCollection
    {
        readonly Product[] all;
        public ProductCollection(Product[] products) { all = products; }
        public Product WithID(string id) { return Array.Find(all, p => p.definition.id == id); }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public ProductMetadata(string localizedPriceString) { this.localizedPriceString = localizedPriceString; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>The store's receipt; null until the product is bought, which never happens here.</summary>
        public string receipt { get { return null; } }
        public Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason { PurchasingUnavailable, UserCancelledPayment, Unknown }

    public enum Result { True, False, Unsupported }

    public class SubscriptionInfo
    {
        /// <summary>Nothing is paid here: the subscription is not active.</summary>
        public Result isSubscribed() { return Result.False; }
    }

    public class SubscriptionManager
    {
        public SubscriptionManager(Product product, string introPriceJson) { }
        public SubscriptionInfo getSubscriptionInfo() { return new SubscriptionInfo(); }
    }
}
