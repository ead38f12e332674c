using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class Store : MonoBehaviour, IStoreListener
{

    // Product identifiers for all products capable of being purchased.

    private static string kProductIDPack1 = "coloring.pack.1";

    private IStoreController m_StoreController;          // The Unity Purchasing system.

    /// <summary>
    /// False until initialization finds a receipt or a purchase completes, so paid packs read as
    /// locked before then.
    /// </summary>
    private bool purchased;

    void Awake()
    {
        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier.
        builder.AddProduct(kProductIDPack1, ProductType.NonConsumable);


        // Kick off the remainder of the set-up with an asynchronous call, passing the configuration 
        // and this class' instance.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Pack 0 is free. Every other pack number checks the single product, so one purchase unlocks
    /// them all.
    /// </summary>
    public bool IsPackPurchased(int pack)
    {
        if (pack == 0)
            return true;

        return purchased;
    }

    #region IStoreListener

    public void OnInitializeFailed(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
    }


    /// <summary>
    /// The product id isn't checked since only one product is registered. Returning Complete tells
    /// Unity IAP the purchase is handled, so it is not delivered again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        OnPurchased();
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;

        Product product = m_StoreController.products.WithID(kProductIDPack1);

        // Non-consumable receipts persist, so an earlier purchase is restored at every launch.
        purchased = product.hasReceipt;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    #endregion

    public void OnPurchased()
    {
        purchased = true;
    }

    /// <summary>
    /// Only logs when purchasing has not initialized or the product is unavailable.
    /// </summary>
    public void Purchase()
    {
        BuyProductID (kProductIDPack1);
    }

    #region CoreAndEventHandling

    private bool IsInitialized()
    {
        // Only say we are initialized if the Purchasing reference is set.
        return m_StoreController != null;
    }

    // Buy the product using its general identifier. Expect a response either 
    // through ProcessPurchase or OnPurchaseFailed asynchronously.
    private void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet.
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }
    #endregion
}
