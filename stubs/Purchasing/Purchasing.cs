// Stand-in for Unity IAP before v4 (UnityEngine.Purchasing): a store that answers unpaid.
// Initialisation fails unless a test has opened the stand-in store (StandInStore.Open); then the
// builder's products are for sale and a purchase hands the listener the product with a receipt.
// Nothing reaches a store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>Not part of Unity IAP: the test hook of this stand-in. Closed unless a test's own call opens it.</summary>
    public static class StandInStore
    {
        internal static bool IsOpen { get; private set; }
        static int transactions;

        /// <summary>The store initialises and sells.</summary>
        public static void Open() => IsOpen = true;

        /// <summary>Closed again, as in a new process (Loop.Init).</summary>
        internal static void Reset() { IsOpen = false; transactions = 0; }

        internal static string NextTransaction() => "standin." + ++transactions;
    }

    public enum ProductType { Consumable }
    public enum InitializationFailureReason { PurchasingUnavailable }
    public enum PurchaseFailureReason { ProductUnavailable }
    public enum PurchaseProcessingResult { Complete }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (products.All(p => p.id != id)) products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id) { this.id = id; }
        public string id { get; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string price) { localizedPriceString = price; }
        public string localizedPriceString { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            // Every product reports the fixed price "$0.99", whereas Unity IAP fills the localized
            // price from the store's product data.
            metadata = new ProductMetadata("$0.99");
        }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here; in Unity IAP it depends on whether the store offers the product.
        /// </summary>
        public bool availableToPurchase => true;
        /// <summary>Null until bought.</summary>
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> all;
        internal ProductCollection(IEnumerable<Product> products) { all = products.ToList(); }
        /// <summary>Null for an id the builder did not add.</summary>
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (!StandInStore.IsOpen)
            {
                Debug.Log("UnityPurchasing.Initialize: purchasing unavailable");
                listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
                return;
            }
            var store = new Store(listener, builder.products.Select(d => new Product(d)));
            // The listener is answered inside Initialize itself, while Unity IAP answers
            // asynchronously, once the store has replied.
            listener.OnInitialized(store, store);
        }

        sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;

            internal Store(IStoreListener listener, IEnumerable<Product> products)
            {
                this.listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                if (product == null || !StandInStore.IsOpen || products.WithID(product.definition.id) != product)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + StandInStore.NextTransaction()
                    + "\",\"Payload\":\"\"}";
                Debug.Log("UnityPurchasing: bought " + product.definition.id);
                // The purchase completes inside InitiatePurchase with no payment dialog, whereas
                // in Unity IAP the store runs the payment and ProcessPurchase is called later.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default;

            /// <summary>Nothing to restore.</summary>
            public void RestoreTransactions(Action<bool> callback) => callback?.Invoke(false);
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt { }

    public class IAPSecurityException : Exception
    {
        internal IAPSecurityException(string message) : base(message) { }
    }

    /// <summary>Holds no key: validation refuses every receipt.</summary>
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt) =>
            throw new IAPSecurityException("No key to validate the receipt with: refused");
    }

    /// <summary>The generated Google Play key class: holds no key.</summary>
    public static class GooglePlayTangle
    {
        public static byte[] Data() => new byte[0];
    }

    /// <summary>The generated Apple root certificate class: holds no key.</summary>
    public static class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }
}
