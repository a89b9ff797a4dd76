// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in that always answers unpaid. Initialisation
// succeeds, every purchase fails as cancelled by the user, a restore succeeds with nothing restored, no product has a
// receipt - unless a test's own call to BillingStandIn.TestSetPaid marks a product paid. Answers come on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0, NonConsumable = 1, Subscription = 2 }
    public enum PurchaseProcessingResult { Complete = 0, Pending = 1 }
    public enum InitializationFailureReason { PurchasingUnavailable = 0, NoProductsAvailable = 1, AppNotKnown = 2 }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0, ExistingPurchasePending = 1, ProductUnavailable = 2, SignatureInvalid = 3, UserCancelled = 4,
        PaymentDeclined = 5, DuplicateTransaction = 6, Unknown = 7
    }

    public static class BillingStandIn
    {
        private static readonly HashSet<string> paidProducts = new HashSet<string>();
        private static readonly List<Action> pending = new List<Action>();
        private static readonly Action runPendingAction = runPending;

        static BillingStandIn()
        {
            EngineHost.ResetCallbacks.Add(() => { paidProducts.Clear(); pending.Clear(); });
        }

        // Test-only switch: only a test's own call may set a product paid. Nothing else in the program calls it.
        public static void TestSetPaid(string productId, bool paid = true)
        {
            if (paid) paidProducts.Add(productId);
            else paidProducts.Remove(productId);
        }

        internal static bool isPaid(string productId)
        {
            return paidProducts.Contains(productId);
        }

        internal static void later(Action action)
        {
            pending.Add(action);
            if (!EngineHost.FrameCallbacks.Contains(runPendingAction)) EngineHost.FrameCallbacks.Add(runPendingAction);
        }

        private static void runPending()
        {
            Action[] actions = pending.ToArray();
            pending.Clear();
            foreach (Action action in actions) action();
        }
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        /// <summary>
        /// Every product gets this fixed price and currency here. Unity fills these from the store.
        /// </summary>
        public string localizedPriceString = "$0.99";
        public string localizedTitle;
        public string isoCurrencyCode = "USD";
        public decimal localizedPrice = 0.99m;
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata { localizedTitle = definition.id };
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Always true here. In Unity this comes from the store.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public bool hasReceipt { get { return BillingStandIn.isPaid(definition.id); } }
        public string receipt { get { return hasReceipt ? "{\"Store\":\"BillingStandIn\",\"TransactionID\":\"" + transactionID + "\",\"Payload\":\"\"}" : null; } }
        public string transactionID { get { return hasReceipt ? "standin-" + definition.id : null; } }
    }

    public class ProductCollection
    {
        private readonly List<Product> products = new List<Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition definition in definitions) products.Add(new Product(definition));
        }

        public Product[] all { get { return products.ToArray(); } }

        public Product WithID(string id)
        {
            return products.Find(product => product.definition.id == id);
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        /// <summary>
        /// Both module arguments are ignored here. Unity uses them to configure the store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (definitions.Find(definition => definition.id == id) == null) definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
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

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitializeFailed is never called here. Unity calls it when the store cannot start.
            StandInStore store = new StandInStore(listener, builder.definitions);
            Debug.Log("Billing stand-in: initialised with " + builder.definitions.Count + " products");
            BillingStandIn.later(() => listener.OnInitialized(store, store));
        }
    }

    internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;

        public StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection(definitions);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null)
            {
                Debug.Log("Billing stand-in: unknown product " + productId);
                BillingStandIn.later(() => listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            InitiatePurchase(product);
        }

        public void InitiatePurchase(Product product)
        {
            string id = product.definition.id;
            if (BillingStandIn.isPaid(id))
            {
                Debug.Log("Billing stand-in: purchase of " + id + " (paid by a test)");
                BillingStandIn.later(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }
            else
            {
                Debug.Log("Billing stand-in: purchase of " + id + " not paid (UserCancelled)");
                BillingStandIn.later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled));
            }
        }

        /// <summary>
        /// Empty here, so confirming finishes nothing. Unity completes the pending transaction with
        /// the store.
        /// </summary>
        public void ConfirmPendingPurchase(Product product) { }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T extension ? extension : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            Debug.Log("Billing stand-in: restore transactions");
            BillingStandIn.later(() =>
            {
                foreach (Product product in products.all)
                {
                    if (product.hasReceipt) listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                if (callback != null) callback(true);
            });
        }
    }
}
