using UnityEngine;
using System;

public class Purchaser : MonoBehaviour
#if !NON_IAP_BUILD
, UnityEngine.Purchasing.IStoreListener
#endif
{
    #if !NON_IAP_BUILD
    private static UnityEngine.Purchasing.IStoreController m_StoreController;
    private static UnityEngine.Purchasing.IExtensionProvider m_StoreExtensionProvider;

    private bool _purchaseInProgress = false;
    private Action<bool> _purchaseCallback;

    private LevelInfo _cameFromPuzzle;
    private HintArrivalType _cameFromVia;
    
    void Start()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    private void SetLocalisedCurrency()
    {
        // Get localised price string from in-app purchase component rather than hardcoded values
        foreach(IAPHintsTier tier in IAPConfig.HINT_TIERS)
        {
            UnityEngine.Purchasing.Product product = m_StoreController.products.WithID(tier.ID);
            IAPConfig.SetLocalisedCurrency(tier, product.metadata.localizedPriceString);
        }

        foreach(IAPPaletteTier tier in IAPConfig.PALETTE_TIERS)
        {
            UnityEngine.Purchasing.Product product = m_StoreController.products.WithID(tier.ID);
            IAPConfig.SetLocalisedCurrency(tier, product.metadata.localizedPriceString);
        }

        UnityEngine.Purchasing.Product product2 = m_StoreController.products.WithID(IAPConfig.UNLOCK_FULL_GAME.ID);
        IAPConfig.SetLocalisedCurrency(IAPConfig.UNLOCK_FULL_GAME, product2.metadata.localizedPriceString);
    }
    
    private void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(UnityEngine.Purchasing.StandardPurchasingModule.Instance());

        foreach(IAPHintsTier tier in IAPConfig.HINT_TIERS)
        {
            builder.AddProduct(
                tier.ID, 
                UnityEngine.Purchasing.ProductType.Consumable, 
                new UnityEngine.Purchasing.IDs() {
                    { tier.ProductNameApple, UnityEngine.Purchasing.AppleAppStore.Name },
                    { tier.ProductNameGoogle, UnityEngine.Purchasing.GooglePlay.Name }
                }
            );
        }

        foreach(IAPPaletteTier tier in IAPConfig.PALETTE_TIERS)
        {
            builder.AddProduct(
                tier.ID, 
                UnityEngine.Purchasing.ProductType.NonConsumable, 
                new UnityEngine.Purchasing.IDs() {
                    { tier.ProductNameApple, UnityEngine.Purchasing.AppleAppStore.Name },
                    { tier.ProductNameGoogle, UnityEngine.Purchasing.GooglePlay.Name }
                }
            );
        }

        builder.AddProduct(
            IAPConfig.UNLOCK_FULL_GAME.ID, 
            UnityEngine.Purchasing.ProductType.NonConsumable, 
            new UnityEngine.Purchasing.IDs() {
                { IAPConfig.UNLOCK_FULL_GAME.ProductNameApple, UnityEngine.Purchasing.AppleAppStore.Name },
                { IAPConfig.UNLOCK_FULL_GAME.ProductNameGoogle, UnityEngine.Purchasing.GooglePlay.Name }
            }
        );

        UnityEngine.Purchasing.UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    private void BuyProductID(string productId)
    {
        InitializePurchasing();

        try
        {
            if (IsInitialized())
            {
                UnityEngine.Purchasing.Product product = m_StoreController.products.WithID(productId);

                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.Log("BuyProductID " + productId + ": FAIL. Not purchasing product, either is not found or is not available for purchase");
                    PurchaseComplete(false);
                }
            }
            else 
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
                PurchaseComplete(false);
            }
        } 
        catch (Exception e) 
        {
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
            PurchaseComplete(false);
        }
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google.
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        InitializePurchasing();

        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            UnityEngine.Purchasing.IAppleExtensions apple = m_StoreExtensionProvider.GetExtension<UnityEngine.Purchasing.IAppleExtensions>();
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void HandleCreditsButtonPressed(IAPItem tier, Action<bool> callback, LevelInfo cameFromPuzzle, HintArrivalType cameFromVia)
    {
        if (_purchaseInProgress) return;

        _cameFromPuzzle = cameFromPuzzle;
        _cameFromVia = cameFromVia;

        _purchaseCallback = callback;
        BuyProductID(tier.ID);
    }

    public void HandlePaletteButtonPressed(IAPItem tier, Action<bool> callback)
    {
        if (_purchaseInProgress) return;

        _purchaseCallback = callback;
        BuyProductID(tier.ID);
    }

    public void HandleDemoUnlockButtonPressed(Action<bool> callback)
    {
        if (_purchaseInProgress) return;

        _purchaseCallback = callback;
        BuyProductID(IAPConfig.UNLOCK_FULL_GAME.ID);
    }

    public void OnInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        foreach(UnityEngine.Purchasing.Product product in controller.products.all)
        {
            if(product.availableToPurchase)
            {
                Debug.Log(string.Join (" - ", new []
                {
                    product.metadata.localizedTitle,
                    product.metadata.localizedDescription,
                    product.metadata.isoCurrencyCode,
                    product.metadata.localizedPrice.ToString(),
                    product.metadata.localizedPriceString
                }));
            }
        }

        SetLocalisedCurrency();
    }


    public void OnInitializeFailed(UnityEngine.Purchasing.InitializationFailureReason error)
    {
        Debug.Log("Billing failed to initialize! Error: " + error);
        switch (error)
        {
        case UnityEngine.Purchasing.InitializationFailureReason.AppNotKnown:
            Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
            break;
        case UnityEngine.Purchasing.InitializationFailureReason.PurchasingUnavailable:
            Debug.Log("Billing disabled!");
            break;
        case UnityEngine.Purchasing.InitializationFailureReason.NoProductsAvailable:
            Debug.Log("No products available for purchase!");
            break;
        }
    }

    public UnityEngine.Purchasing.PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.PurchaseEventArgs args)
    {
        bool purchaseSuccessful = false;
        string purchasedID = args.purchasedProduct.definition.id;
        
        bool validPurchase = true;

        if (!validPurchase) {
            PurchaseComplete(false);
            return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
        }

        foreach(IAPHintsTier tier in IAPConfig.HINT_TIERS)
        {
            if(PurchasedKeyMatches(purchasedID, tier.ID))
            {
                AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
                purchaseSuccessful = true;
                AddHints(tier.Hints);
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", purchasedID));
                return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
            }
        }

        foreach(IAPPaletteTier tier in IAPConfig.PALETTE_TIERS)
        {
            if(PurchasedKeyMatches(purchasedID, tier.ID))
            {
                AbstractSingleton<SaveLoadManager>.Instance.DisableAdsNow();
                purchaseSuccessful = true;
                AddPalette(tier.PaletteID);
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", purchasedID));
                return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
            }
        }

        if(PurchasedKeyMatches(purchasedID, IAPConfig.UNLOCK_FULL_GAME.ID))
        {
            purchaseSuccessful = true;
            UnlockFullGame();
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", purchasedID));
            return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
        }

        if(purchaseSuccessful)
        {
            // Done.
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", purchasedID));
            PurchaseComplete(true);
        }
        else
        {
            // Something unexpected went wrong.
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", purchasedID));
            PurchaseComplete(false);
        }

        return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
    }

    private bool PurchasedKeyMatches(string purchasedID, string productID)
    {
        return String.Equals(purchasedID, productID, StringComparison.Ordinal);
    }

    private void AddHints(int amount)
    {
        AbstractSingleton<SaveLoadManager>.Instance.CreditsPurchased(amount, _cameFromVia, _cameFromPuzzle);
        PurchaseComplete(true);
    }

    private void AddPalette(int palette)
    {
        AbstractSingleton<SaveLoadManager>.Instance.UnlockPaletteTier(palette);
        PurchaseComplete(true);
    }

    private void UnlockFullGame()
    {
        AbstractSingleton<SaveLoadManager>.Instance.UnlockFullGame();
        PurchaseComplete(true);
    }

    public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        PurchaseComplete(false);
    }

    private void PurchaseComplete(bool success)
    {
        if(_purchaseCallback != null)
        {
            _purchaseCallback(success);
        }

        _purchaseCallback = null;
        _purchaseInProgress = false;
    }
    #endif
}
