// Stand-in for Unity IAP (UnityEngine.Purchasing): a local store that initialises on the next frame and answers every purchase unpaid unless a test approves.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined, DuplicateTransaction }
    public enum InitializationFailureReason { }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        /// <summary>
        /// The modules passed in are ignored.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.RemoveAll(d => d.id == id);
            // storeSpecificId is always the same as id, because AddProduct takes no per-store ids
            // here.
            definitions.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> list;
        internal ProductCollection(List<Product> products) { list = products; }
        public Product WithID(string id) => list.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    // Receipt envelope as Unity IAP writes it (read with JsonUtility).
    [Serializable]
    public class UnifiedReceipt
    {
        public string Payload;
        public string Store;
        public string TransactionID;
    }

    public static class UnityPurchasing
    {
        static bool approve;
        static int nextTransaction;

        public static readonly List<string> PurchaseRequests = new List<string>(); // product id of each InitiatePurchase

        // Test hook only (nothing in the game or the player calls it): true makes later purchases succeed.
        public static void TestApprovePurchases(bool approvePurchases) => approve = approvePurchases;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            // Every product is offered as available at a fixed 0.99 USD, with its id as title and
            // description; Unity IAP reads these from the store, and OnInitializeFailed is never
            // called here.
            foreach (var d in builder.definitions)
                products.Add(new Product
                {
                    definition = d, availableToPurchase = true,
                    metadata = new ProductMetadata { localizedPriceString = "$0.99", localizedPrice = 0.99m, isoCurrencyCode = "USD", localizedTitle = d.id, localizedDescription = d.id },
                });
            Debug.Log("UnityPurchasing: Initialize " + products.Count + " products");
            var store = new Store(listener, new ProductCollection(products));
            SdkRunner.Later(() => listener.OnInitialized(store, store));
        }

        sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; }

            public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

            public void InitiatePurchase(Product product)
            {
                string id = product?.definition.id ?? "";
                PurchaseRequests.Add(id);
                // No store dialog opens: the outcome depends only on TestApprovePurchases and
                // availability, and any refusal comes back as PaymentDeclined, or as
                // ProductUnavailable for a null product.
                bool paid = approve && product != null && product.availableToPurchase;
                Debug.Log("UnityPurchasing: InitiatePurchase " + id + (paid ? " (approved)" : " (unpaid)"));
                SdkRunner.Later(() =>
                {
                    if (!paid)
                    {
                        listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    product.transactionID = "standin-" + (++nextTransaction);
                    var data = JsonConvert.SerializeObject(new { orderId = product.transactionID, productId = product.definition.storeSpecificId, purchaseToken = product.transactionID });
                    var payload = JsonConvert.SerializeObject(new { json = data, signature = "standin-signature" });
                    // Store is always GooglePlay, whatever the platform.
                    product.receipt = JsonConvert.SerializeObject(new UnifiedReceipt { Payload = payload, Store = "GooglePlay", TransactionID = product.transactionID });
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }

            public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default;

            public void RestoreTransactions(Action<bool> callback)
            {
                Debug.Log("UnityPurchasing: RestoreTransactions (nothing to restore)");
                // The callback always gets false; in Unity IAP true reports a restore that
                // finished.
                SdkRunner.Later(() => callback?.Invoke(false));
            }
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    // Placeholder so the namespace exists; receipts are not validated by the stand-in.
    public class IAPSecurityException : Exception { }
}
