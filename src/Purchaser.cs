/*
 * Connects the game to Unity IAP by registering a fixed set of consumable packs, starting
 * purchases and passing validated purchases to the shop popup for granting. The store controller
 * and extension provider are static and are filled in by the OnInitialized callback. They
 * therefore outlive any one instance, and they must be set before BuyProductID, RestorePurchases
 * or GetProductPrice can do anything. ProcessPurchase checks the receipt with the cross-platform
 * validator, matches the product ID to a ShopPopup confirm method and saves PlayerPrefs.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static so that a controller obtained once survives scene changes and duplicate components;
    /// Start skips initialization when it is already set.
    /// </summary>
    private static IStoreController m_StoreController = null;
    private static IExtensionProvider m_StoreExtensionProvider = null;

    public static string kProductIDConsumable = "consumable";
    public static string kProductIDNonConsumable = "nonconsumable";
    public static string kProductIDSubscription = "subscription";
    public static string kProductIDPack1 = "com.weltarel.craftory.pack1";
    public static string kProductIDPack2 = "com.weltarel.craftory.pack2";
    public static string kProductIDPack3 = "com.weltarel.craftory.pack3";
    public static string kProductIDPackMost = "com.weltarel.craftory.packmost";
    public static string kProductIDPackBest = "com.weltarel.craftory.packbest";
    public static string kProductIDPackStarter = "com.weltarel.craftory.packstarter";
    public static string kProductIDPackSpecial = "com.weltarel.craftory.packspecial";

    // Apple App Store-specific product identifier for the subscription product.
    private static string kProductNameAppleSubscription =
        "com.weltarel.subscription.new";

    // Google Play Store-specific product identifier subscription product.
    private static string kProductNameGooglePlaySubscription =
        "com.weltarel.subscription.original";

    public static Purchaser Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Marks a duplicate destroyed in Awake so that its OnDestroy does not clear the static
    /// instance of the surviving component.
    /// </summary>
    private bool bSkipDestroy;
    private static Purchaser _instance;

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            bSkipDestroy = true;
            Destroy(gameObject);
            return;
        }

        _instance = this;
    }

    private void Start()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    private void OnDestroy()
    {
        if (bSkipDestroy)
        {
            return;
        }

        _instance = null;
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        // Each pack is registered as consumable, so it can be bought repeatedly; an ID that is not
        // added here cannot be found later by WithID.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(kProductIDPack1, ProductType.Consumable);
        builder.AddProduct(kProductIDPack2, ProductType.Consumable);
        builder.AddProduct(kProductIDPack3, ProductType.Consumable);
        builder.AddProduct(kProductIDPackMost, ProductType.Consumable);
        builder.AddProduct(kProductIDPackBest, ProductType.Consumable);
        builder.AddProduct(kProductIDPackStarter, ProductType.Consumable);
        builder.AddProduct(kProductIDPackSpecial, ProductType.Consumable);
        // Initialization is asynchronous: the store later calls OnInitialized or
        // OnInitializeFailed on this listener.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Both references come from the same OnInitialized call, so both being set means the store
        // answered successfully.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void purchase(string id)
    {
        BuyProductID(id);
    }

    public void BuyConsumable()
    {
        BuyProductID(kProductIDConsumable);
    }

    public void BuyNonConsumable()
    {
        BuyProductID(kProductIDNonConsumable);
    }

    public void BuySubscription()
    {
        BuyProductID(kProductIDSubscription);
    }

    /// <summary>
    /// Does nothing when the store is not ready or the product is unknown or unavailable; the
    /// result of a started purchase arrives later through ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                m_StoreController.InitiatePurchase(product);
            }
        }
    }

    public void RestorePurchases()
    {
        Debug.Log("RestorePurchases started ...");

        if (!IsInitialized())
        {
            return;
        }

        // Restoring goes through the Apple extension only; on other platforms this method returns
        // without action.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            m_StoreExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions
            (
                (bool result) => { }
            );
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        bool validPurchase = true;

        // Built for each purchase from the stored tangle data and the app's identifier, which the
        // receipt must match.
        var validatorObj = new CrossPlatformValidator(
            GooglePlayTangle.Data(),
            AppleTangle.Data(),
            Application.identifier);

        try
        {
            Debug.Log("Try validate IAP receipt. This is safe work.");
            // if purchase is valid, Validate method will not throw exception.
            validatorObj.Validate(args.purchasedProduct.receipt);
        }

        // If the purchase is deemed invalid, the validator throws an IAPSecurityException.
        catch (IAPSecurityException)
        {
            validPurchase = false;
        }

        // A receipt that fails validation is still reported as Complete, so the store stops
        // redelivering it, but no pack is granted.
        if (!validPurchase)
        {
            return PurchaseProcessingResult.Complete;
        }

        // Ordinal comparison matches IDs exactly, regardless of culture; an ID that matches none
        // of the branches grants nothing but is still completed.
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable,
            StringComparison.Ordinal))
        {
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNonConsumable,
                 StringComparison.Ordinal))
        {
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSubscription,
                 StringComparison.Ordinal))
        {
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPack1,
                 StringComparison.Ordinal))
        {
            ShopPopup.Instance.ConfirmPack1();
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPack2,
                 StringComparison.Ordinal))
        {
            ShopPopup.Instance.ConfirmPack2();
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPack3,
                 StringComparison.Ordinal))
        {
            ShopPopup.Instance.ConfirmPack3();
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPackMost,
                 StringComparison.Ordinal))
        {
            ShopPopup.Instance.ConfirmMost();
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPackBest,
                 StringComparison.Ordinal))
        {
            ShopPopup.Instance.ConfirmBest();
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPackStarter,
                 StringComparison.Ordinal))
        {
            ShopPopup.Instance.ConfirmStarter();
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDPackSpecial,
                 StringComparison.Ordinal))
        {
            ShopPopup.Instance.ConfirmSpecial();
        }

        // Persists whatever the confirm method changed in PlayerPrefs before the purchase is
        // acknowledged.
        PlayerPrefs.Save();

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
    }

    public String GetProductPrice(String productId)
    {
        try
        {
            Debug.Log("Try to get IAP product localized price. This is safe work.");
            // Any failure, such as a call before initialization or an unknown ID whose lookup
            // returns null, is caught below and gives an empty string.
            var localizedPriceString = m_StoreController.products.WithID(productId).metadata.localizedPriceString;
            return localizedPriceString;
        }
        catch
        {
            return "";
        }
    }
}
