// Stand-in for the engine's in-app purchasing (UnityEngine.Purchasing, .Extension): a local store that knows the catalogue's products and prices and never takes money unless a test says so.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing.Extension;
using StandIns;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        UserCancelled,
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId ?? id;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }

        public override bool Equals(object obj) => obj is ProductDefinition other && other.id == id;

        public override int GetHashCode() => id.GetHashCode();
    }

    public class ProductMetadata
    {
        public ProductMetadata(string currencyCode, decimal localizedPrice)
        {
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here; in Unity IAP it is false for a product the store could not fetch or
        /// does not offer.
        /// </summary>
        public bool availableToPurchase => true;
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        private readonly Product[] _products;

        internal ProductCollection(IEnumerable<Product> products)
        {
            _products = products.ToArray();
        }

        public Product WithID(string id) => _products.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    /// <summary>
    /// Unity IAP's IExtensionProvider offers GetExtension for store-specific extensions. This
    /// stub's interface has no members, and the listener gets the store controller itself as its
    /// provider.
    /// </summary>
    public interface IExtensionProvider
    {
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule _instance;

        public static StandardPurchasingModule Instance() => _instance ??= new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        private ConfigurationBuilder()
        {
        }

        public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();

        /// <summary>
        /// The modules are ignored here, whereas Unity IAP uses them to choose the store. Every
        /// call gives a new, empty builder.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        public decimal price;
        public string currency = "USD";
    }

    public class ProductCatalog
    {
        public const string ResourcePath = "IAPProductCatalog";

        public List<ProductCatalogItem> allProducts { get; } = new List<ProductCatalogItem>();

        // Reads the Resources text asset "IAPProductCatalog" (this stand-in's own format:
        // {"products":[{"id":"...","type":"Consumable","price":"4.99","currency":"USD","title":"...","description":"..."}]})
        // and adds the products registered through StandInStore.AddProduct.
        public static ProductCatalog LoadDefaultCatalog()
        {
            var catalog = new ProductCatalog();
            var asset = Resources.Load<TextAsset>(ResourcePath);
            if (asset != null && !string.IsNullOrWhiteSpace(asset.text))
            {
                foreach (var item in JObject.Parse(asset.text)["products"] ?? new JArray())
                {
                    catalog.allProducts.Add(new ProductCatalogItem
                    {
                        id = (string) item["id"],
                        type = Enum.TryParse((string) item["type"], true, out ProductType type) ? type : ProductType.Consumable,
                        price = decimal.Parse((string) item["price"] ?? "0", CultureInfo.InvariantCulture),
                        currency = (string) item["currency"] ?? "USD"
                    });
                }
            }
            return catalog;
        }
    }

    public static class IAPConfigurationHelper
    {
        public static void PopulateConfigurationBuilder(ref ConfigurationBuilder builder, ProductCatalog catalog)
        {
            foreach (var item in catalog.allProducts)
            {
                builder.AddProduct(item.id, item.type);
                StandInStore.SetPrice(item);
            }
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.products.ToList();
            SdkLoop.Post(() =>
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var store = new StandInStore.Controller(listener, definitions.Select(StandInStore.CreateProduct));
                listener.OnInitialized(store, store);
            });
        }
    }

    // The local store behind UnityPurchasing: products with a price each; purchases fail as unpaid
    // unless a test has set NextPurchasePays, which pays for exactly one purchase.
    public static class StandInStore
    {
        private static readonly Dictionary<string, ProductCatalogItem> _prices = new Dictionary<string, ProductCatalogItem>();
        private static readonly HashSet<string> _paidReceipts = new HashSet<string>();

        // Test hook: the next purchase is paid (reset after that purchase). Never set by default.
        public static bool NextPurchasePays { get; set; }

        // Whether the receipt was issued by this store for a paid purchase (for the server stand-in's verification).
        public static bool IsPaidReceipt(string receipt) => receipt != null && _paidReceipts.Contains(receipt);

        internal static void SetPrice(ProductCatalogItem item) => _prices[item.id] = item;

        internal static Product CreateProduct(ProductDefinition definition)
        {
            _prices.TryGetValue(definition.id, out var item);
            // A product that the catalogue did not price gets 0.99 USD here, a fixed value, where
            // Unity IAP would take the price the store reports.
            return new Product(definition, new ProductMetadata(item?.currency ?? "USD", item?.price ?? 0.99m));
        }

        internal class Controller : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener _listener;
            private bool _purchasing;

            public Controller(IStoreListener listener, IEnumerable<Product> products)
            {
                _listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                if (_purchasing)
                {
                    SdkLoop.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                    return;
                }
                _purchasing = true;
                var pays = NextPurchasePays;
                NextPurchasePays = false;
                SdkLoop.Post(() =>
                {
                    _purchasing = false;
                    if (!pays)
                    {
                        Debug.Log($"[Store stand-in] {product.definition.id}: not paid");
                        _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    product.transactionID = "STANDIN." + Guid.NewGuid().ToString("N");
                    product.receipt = new JObject
                    {
                        ["Store"] = "StandInStore",
                        ["TransactionID"] = product.transactionID,
                        ["ProductId"] = product.definition.id,
                        ["Payload"] = Guid.NewGuid().ToString("N")
                    }.ToString(Newtonsoft.Json.Formatting.None);
                    _paidReceipts.Add(product.receipt);
                    Debug.Log($"[Store stand-in] {product.definition.id}: paid, transaction {product.transactionID}");
                    // The returned result is ignored. Unity IAP keeps a purchase answered with
                    // Pending open and delivers it to ProcessPurchase again after the next
                    // initialization; here it is never delivered again.
                    _listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                // Only logged, whereas Unity IAP finishes the pending transaction with the store.
                Debug.Log($"[Store stand-in] confirmed {product?.transactionID}");
            }
        }
    }
}
