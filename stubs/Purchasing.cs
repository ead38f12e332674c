// Stand-in for the app store (namespace UnityEngine.Purchasing), a billing service this machine lacks.
// It answers every purchase unpaid; only a test's own call of UnityPurchasing.GrantNextPurchase makes
// it grant one.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PaymentDeclined }

    public enum InitializationFailureReason { PurchasingUnavailable }

    public interface IExtensionProvider { }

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

    public class ProductDefinition
    {
        public string id;
    }

    public class Product
    {
        public ProductDefinition definition;
        public bool hasReceipt;
        public bool availableToPurchase = true;
    }

    public class ProductCollection
    {
        internal List<Product> all = new List<Product>();

        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal ProductCollection products = new ProductCollection();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public void AddProduct(string id, ProductType type) => products.all.Add(new Product { definition = new ProductDefinition { id = id } });
    }

    public static class UnityPurchasing
    {
        static StoreController controller;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized is called at once, inside Initialize, with null extensions. Unity IAP
            // reports initialization asynchronously.
            controller = new StoreController { listener = listener, products = builder.products };
            listener.OnInitialized(controller, null);
        }

        // For tests only: the next purchase is granted.
        public static void GrantNextPurchase() => controller.grant = true;

        class StoreController : IStoreController
        {
            internal IStoreListener listener;
            internal bool grant;
            public ProductCollection products { get; internal set; }

            public void InitiatePurchase(Product product)
            {
                if (!grant)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                grant = false;
                product.hasReceipt = true;
                // The returned PurchaseProcessingResult is ignored, so a Pending answer never
                // leads to a later redelivery as it would in Unity IAP.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
        }
    }
}
