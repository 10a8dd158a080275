// Stand-in for Unity IAP: the store lists the game's products and declines every payment, unless a test approves one.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum InitializationFailureReason { PurchasingUnavailable }

    public enum PurchaseFailureReason { PaymentDeclined }

    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        internal static bool approveNext;

        public static StandardPurchasingModule Instance() => instance;

        /// <summary>Test hook: the next InitiatePurchase is paid, so it reaches ProcessPurchase instead of failing.</summary>
        public static void ApproveNextPurchaseForTest() => approveNext = true;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule first) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new Product(new ProductDefinition(id, type)));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }

        internal ProductDefinition(string id, ProductType type)
        {
            this.id = storeSpecificId = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Every product is always on sale in this stub, while in Unity IAP this flag comes from
        /// the store's catalogue.
        /// </summary>
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }

        // There is no store catalogue here; the prices are placeholders, as in Unity's editor store.
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata { localizedPriceString = "$0.01", localizedTitle = definition.id, isoCurrencyCode = "USD", localizedPrice = 0.01m };
        }
    }

    public class ProductCollection
    {
        readonly List<Product> all;

        internal ProductCollection(List<Product> all) => this.all = all;

        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product purchasedProduct) => this.purchasedProduct = purchasedProduct;
    }

    public static class UnityPurchasing
    {
        /// <summary>Calls listener.OnInitialized with the builder's products on the next frame.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, new ProductCollection(builder.products));
            // Initialization never fails here, whereas Unity IAP calls OnInitializeFailed when the
            // store can't be reached.
            EngineHost.Post(() => listener.OnInitialized(store, store));
        }

        sealed class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;

            public ProductCollection products { get; }

            public Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            /// <summary>On the next frame: OnPurchaseFailed(PaymentDeclined), or ProcessPurchase when a test approved it.</summary>
            public void InitiatePurchase(Product product)
            {
                bool paid = StandardPurchasingModule.approveNext;
                StandardPurchasingModule.approveNext = false;
                EngineHost.Post(() =>
                {
                    if (!paid)
                    {
                        Debug.Log("IAP: " + product.definition.id + " not paid (no store here)");
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    string transaction = Guid.NewGuid().ToString("N");
                    var payload = new JObject { ["json"] = new JObject { ["productId"] = product.definition.id, ["orderId"] = transaction }.ToString(Formatting.None), ["signature"] = "" };
                    product.receipt = new JObject { ["Store"] = "TestStore", ["TransactionID"] = transaction, ["Payload"] = payload.ToString(Formatting.None) }.ToString(Formatting.None);
                    Debug.Log("IAP: " + product.definition.id + " paid (approved by a test)");
                    // Whatever ProcessPurchase returns is only logged here; Unity IAP keeps a
                    // purchase answered Pending and hands it back on the next initialization until
                    // ConfirmPendingPurchase is called.
                    Debug.Log("IAP: ProcessPurchase answered " + listener.ProcessPurchase(new PurchaseEventArgs(product)));
                });
            }

            /// <summary>
            /// Only logs, where Unity IAP finishes the pending transaction with the store.
            /// </summary>
            public void ConfirmPendingPurchase(Product product) => Debug.Log("IAP: " + product.definition.id + " confirmed");
        }
    }
}
