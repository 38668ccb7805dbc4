// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in that answers unpaid. Initialisation
// works and lists the products with prices; a purchase fails and nothing is owned; a restore finds nothing.
// Owned products come back as the stores do it: on Google Play at initialisation, on Apple by a restore.
// Only a test's own call (StandInStore.Pays = true) makes the store take payment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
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
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public interface IStoreExtension
    {
    }

    public interface IPurchasingModule
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    /// <summary>
    /// Store-specific ids of one product, by store name.
    /// </summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                _byStore[store] = id;
            }
        }

        public string ForStore(string store)
        {
            string id;
            return _byStore.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _byStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }

        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        private readonly Product[] _products;

        internal ProductCollection(Product[] products)
        {
            _products = products;
        }

        public Product[] all
        {
            get { return _products; }
        }

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<KeyValuePair<ProductDefinition, IDs>> Products = new List<KeyValuePair<ProductDefinition, IDs>>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // Both module arguments are ignored. In Unity IAP the modules choose and configure the
            // store behind the builder.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = storeIDs != null ? storeIDs.ForStore(StandInStore.StoreName) : null;
            Products.Add(new KeyValuePair<ProductDefinition, IDs>(new ProductDefinition(id, storeId ?? id, type), storeIDs));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore.Initialize(listener, builder);
        }
    }

    /// <summary>
    /// The store's side of the stand-in. It answers unpaid: a purchase fails and nothing is owned,
    /// unless a test sets Pays. Every product costs 0.99 USD.
    /// </summary>
    public static class StandInStore
    {
        /// <summary>Whether the store takes payment. Only a test's own call sets it.</summary>
        public static bool Pays = false;

        /// <summary>Every purchase asked for, by product id, in order.</summary>
        public static readonly List<string> PurchaseRequests = new List<string>();

        /// <summary>How often a restore was asked for.</summary>
        public static int RestoreRequests = 0;

        private static readonly HashSet<string> _owned = new HashSet<string>();

        internal static string StoreName
        {
            // Every platform but Android counts as the Apple store here, the Editor included. In
            // the Editor, Unity IAP uses its own fake store instead.
            get { return Application.platform == RuntimePlatform.Android ? GooglePlay.Name : AppleAppStore.Name; }
        }

        /// <summary>Back to the unpaid store with nothing owned and nothing recorded.</summary>
        public static void Reset()
        {
            Pays = false;
            PurchaseRequests.Clear();
            RestoreRequests = 0;
            _owned.Clear();
        }

        internal static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Each answer to the listener runs inside this call, before Initialize returns. In
            // Unity IAP, initialisation and purchases are answered later, once the store replies.
            if (builder.Products.Count == 0)
            {
                Answer(() => listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable));
                return;
            }
            Product[] products = builder.Products.Select(p => new Product(p.Key, MetadataFor(p.Key.id))).ToArray();
            StoreController controller = new StoreController(listener, new ProductCollection(products));
            Answer(() => listener.OnInitialized(controller, new ExtensionProvider(controller)));
            // Google Play hands owned products back by itself once initialised; Apple waits for a restore.
            if (StoreName == GooglePlay.Name)
            {
                controller.HandBackOwned();
            }
        }

        /// <summary>
        /// The store answers from its own callbacks: a failing listener is logged and does not
        /// reach the game code that asked.
        /// </summary>
        private static void Answer(Action answer)
        {
            try
            {
                answer();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static ProductMetadata MetadataFor(string id)
        {
            decimal price = 0.99m;
            string priceString = "$" + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            return new ProductMetadata(priceString, id, id, "USD", price);
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener _listener;

            public ProductCollection products { get; private set; }

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(Product product)
            {
                PurchaseRequests.Add(product.definition.id);
                if (!Pays)
                {
                    Answer(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }
                if (product.definition.type != ProductType.Consumable && _owned.Contains(product.definition.id))
                {
                    Answer(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction));
                    return;
                }
                if (product.definition.type != ProductType.Consumable)
                {
                    _owned.Add(product.definition.id);
                }
                // The result of ProcessPurchase is dropped, so Pending changes nothing here. Unity
                // IAP keeps a pending transaction and hands it back to ProcessPurchase at later
                // initialisations until it is confirmed.
                Answer(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }

            internal void HandBackOwned()
            {
                foreach (Product product in products.all)
                {
                    if (product.definition.type != ProductType.Consumable && _owned.Contains(product.definition.id))
                    {
                        Answer(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
                    }
                }
            }

            /// <summary>Hands every owned non-consumable back to the game, as a store restore does.</summary>
            public void Restore(Action<bool> callback)
            {
                RestoreRequests++;
                HandBackOwned();
                if (callback != null)
                {
                    callback(true);
                }
            }
        }

        private class ExtensionProvider : IExtensionProvider, IAppleExtensions
        {
            private readonly StoreController _controller;

            public ExtensionProvider(StoreController controller)
            {
                _controller = controller;
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                _controller.Restore(callback);
            }
        }
    }
}
