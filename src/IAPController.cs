/*
 * Sells and restores non-consumable in-app products through Unity Purchasing and grants them as
 * inventory items. One instance persists across scenes, and the store controller is held in static
 * fields, so initialization runs once per process. BuyProduct and RestorePurchases store the
 * caller's callbacks. The store later answers through ProcessPurchase or OnPurchaseFailed, which
 * grant items, track revenue and call those callbacks. Bundles map to component items: buying a
 * bundle grants each component, and a bundle counts as owned only when all its components are
 * owned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Analytics;

using static Tether.Inventory; // InventoryItem
using System.Linq;

using Tether;

public class IAPController : MonoBehaviour, IStoreListener {
    /// <summary>
    /// Created in Start; CheckOwned, CollectItem and ProcessPurchase rely on it, so they must not
    /// run before Start.
    /// </summary>
    Dictionary<IAPItem, IAPItem[]> bundleDefinitions;
    /// <summary>
    /// Filled in OnInitialized; an entry is null when the store reports the product as unavailable.
    /// </summary>
    Dictionary<IAPItem, ProductMetadata> productMetadata;

    public static IAPController instance;

    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    /// <summary>
    /// Only these products are registered with the store and given metadata.
    /// </summary>
    private IAPItem[] itemCatalog = {
        IAPItem.SuperPackBundle,
        IAPItem.NoAds,
        IAPItem.UnlockLevels,
        IAPItem.DoubledStars,
    };

    /// <summary>
    /// Each BuyProduct or RestorePurchases call replaces these, so only the most recent caller is
    /// notified.
    /// </summary>
    private System.Action onCompleteCallback;
    private System.Action onFailureCallback;

    private System.Action onDuplicateCallback;

    string failureInfo;
    /// <summary>
    /// Product id of the purchase started in this session. It lets ProcessPurchase tell a
    /// user-initiated purchase from a restored or pending one.
    /// </summary>
    string initiatedPurchaseId;

    void Awake() {
        failureInfo = string.Empty;

        // handle persistence
        if(instance == null) {
            DontDestroyOnLoad(gameObject);
            instance = this;

        } else if(instance != this) {
            // A second copy, for example one created when its scene loads again, removes itself so
            // the first instance keeps handling store callbacks.
            Destroy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start() {
        bundleDefinitions = new Dictionary<IAPItem, IAPItem[]>();
        productMetadata = new Dictionary<IAPItem, ProductMetadata>();

        bundleDefinitions[IAPItem.SuperPackBundle] = new IAPItem[] {
            IAPItem.NoAds,
            IAPItem.UnlockLevels,
            IAPItem.DoubledStars,
        };

        if(m_StoreController == null) {
            InitializePurchasing();
        }
    }

    private bool checkBundleOwned(IAPItem bundle) {
        var components = bundleDefinitions[bundle];

        // The bundle's own id is never checked. If NoAds and UnlockLevels are owned but
        // DoubledStars is not, the result is false.
        return components.All((item) => {
            return Inventory.Instance.checkItemOwned(item.ToString());
        });
    }

    public bool CheckOwned(IAPItem item) {
        if(bundleDefinitions.ContainsKey(item)) {
            return checkBundleOwned(item);
        }

        return Inventory.Instance.checkItemOwned(item.ToString());
    }

    private string ProductId(string itemId) {
        if(Application.platform == RuntimePlatform.tvOS) {
            // On tvOS the item name is lower-cased, so NoAds appends "noads" there and "NoAds" on
            // other platforms.
            return "com.colorswitch.switch2." + itemId.ToLower();
        } else {
            return "com.colorswitch.switch2." + itemId;
        }
    }

    private string ProductId(IAPItem item) {
        return ProductId(item.ToString());
    }

    public void InitializePurchasing() {
        if(IsInitialized()) {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach(var item in itemCatalog) {
            builder.AddProduct(ProductId(item), ProductType.NonConsumable);
        }

        // Initialization is asynchronous; the result arrives in OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized() {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyProduct(IAPItem item, System.Action onComplete, System.Action onFailure, System.Action onDuplicate) {
        string productId = ProductId(item);

        onCompleteCallback = onComplete;
        onFailureCallback = onFailure;

        onDuplicateCallback = onDuplicate;

        if(IsInitialized()) {
            Product product = m_StoreController.products.WithID(productId);

            // Products the store reports as unavailable fail at once instead of starting a
            // purchase.
            if(product != null && product.availableToPurchase) {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                initiatedPurchaseId = productId;
                m_StoreController.InitiatePurchase(product);
            } else {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");

                failureInfo = string.Format("Product not found: '{0}'", productId);
                if(onFailureCallback != null) {
                    onFailureCallback();
                }
            }
        } else {
            Debug.Log("BuyProductID FAIL. Not initialized.");

            if(onFailureCallback != null) {
                onFailureCallback();
            }
        }
    }

    public void RestorePurchases(System.Action onComplete, System.Action onFailure) {
        onCompleteCallback = onComplete;
        onFailureCallback = onFailure;
        onDuplicateCallback = null;

        if(!IsInitialized()) {
            Debug.Log("RestorePurchases FAIL. Not initialized.");

            failureInfo = "Purchasing system not initialized";
            if(onFailureCallback != null) {
                onFailureCallback();
            }
            return;
        }

        if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // Restored items arrive one at a time through ProcessPurchase, which also runs
            // onCompleteCallback; this callback only logs the result.
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        } else {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            failureInfo = "Purchase-restore system not supported";

            if(onFailureCallback != null) {
                onFailureCallback();
            }
        }
    }

    private ProductMetadata getMetadata(IAPItem item) {
        // Requires m_StoreController to be set, so it is only called from OnInitialized.
        Product product = m_StoreController.products.WithID(ProductId(item));

        if(product != null && product.availableToPurchase) {
            var metadata = product.metadata;

            return metadata;
        }

        return null;
    }

    public string GetLocalizedPriceString(IAPItem item) {
        // Returns null before initialization finishes or when the product was unavailable, so
        // callers need a fallback label.
        if(productMetadata.ContainsKey(item) && productMetadata[item] != null) {
            return productMetadata[item].localizedPriceString;
        }

        return null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        foreach(var item in itemCatalog) {
            productMetadata[item] = getMetadata(item);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    private void CollectItem(IAPItem item) {
        if(bundleDefinitions.ContainsKey(item)) {
            // A bundle grants only its components, which matches how checkBundleOwned decides
            // ownership.
            foreach(var component in bundleDefinitions[item]) {
                CollectSingleItem(component);
            }
        } else {
            CollectSingleItem(item);
        }
    }

    private void CollectSingleItem(IAPItem item) {
        InventoryItem inventoryItem = new InventoryItem();
        inventoryItem.itemID = item.ToString();
        inventoryItem.cost = 0;

        Inventory.Instance.grantItem(inventoryItem);
        if(item == IAPItem.NoAds) {
            // Granting NoAds also calls payOffAds on the ad model, besides adding the inventory
            // item.
            AdModel.Instance.payOffAds();
        }
    }

    private decimal getNominalPrice(IAPItem item) {
        switch(item) {
        case IAPItem.SuperPackBundle:
            return 7.99m;
        case IAPItem.NoAds:
            return 2.99m;
        case IAPItem.UnlockLevels:
            return 4.99m;
        case IAPItem.DoubledStars:
            return 2.99m;
        }

        Debug.LogWarningFormat("Unrecognized IAP item {0}", item.ToString());

        // Items not listed above give a nominal price of 0 and log a warning.
        return 0;
    }

    private void analyticsTrackPurchasedProduct(Product product, decimal nominalPrice) {
        Analytics.trackRevenue(product.definition.id, product.metadata.localizedPrice, product.metadata.isoCurrencyCode, nominalPrice);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
        bool purchaseProcessed = false;
        bool hasDeferredTrack = false;
        decimal nominalPrice = 0;

        // Every IAPItem value is matched, not only itemCatalog, using exact case-sensitive
        // comparison.
        foreach(IAPItem item in System.Enum.GetValues(typeof(IAPItem))) {
            string productId = ProductId(item);

            if(String.Equals(args.purchasedProduct.definition.id, productId, StringComparison.Ordinal)) {
                purchaseProcessed = true;

                // Revenue is only tracked for the purchase started by BuyProduct in this session.
                if(productId == initiatedPurchaseId) {
                    hasDeferredTrack = true;
                    nominalPrice = getNominalPrice(item);
                }

                CollectItem(item);

                break;
            }
        }

        var purchaseString = String.Empty;
        if(purchaseProcessed) {
            purchaseString = "PASS - registered item purchased: ";
            failureInfo = "OK";
        } else {
            purchaseString = "FAIL - unrecognized item purchased: ";
            failureInfo = string.Format("Product not found '{0}'", args.purchasedProduct.definition.id);
        }
        Debug.Log(string.Format("ProcessPurchase: {0} '{1}'", purchaseString, args.purchasedProduct.definition.id));

        if(purchaseProcessed) {
            if(onCompleteCallback != null) {
                onCompleteCallback();
            }

            if(hasDeferredTrack) {
                Attribution.trackPurchasedProduct(args.purchasedProduct);
                analyticsTrackPurchasedProduct(args.purchasedProduct, nominalPrice);

                initiatedPurchaseId = null;
            } else if(AppModel.ActiveEnv == AppModel.Environment.Production) {
                // skip analytics tracking as to not double up
                Attribution.trackPurchasedProduct(args.purchasedProduct);
            }

        } else {
            if(onFailureCallback != null) {
                onFailureCallback();
            }
        }

        // Complete is returned even for unrecognized products, so the store does not deliver that
        // transaction again.
        return PurchaseProcessingResult.Complete;
    }

    private void ProcessDuplicatePurchase(Product product) {
        foreach(IAPItem item in System.Enum.GetValues(typeof(IAPItem))) {
            if(String.Equals(product.definition.id, ProductId(item), StringComparison.Ordinal)) {
                CollectItem(item);

                return;
            }
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
        // A duplicate transaction means the product is already owned, so it is granted again. The
        // duplicate callback runs first, and the failure callback below still runs as well.
        if(failureReason == PurchaseFailureReason.DuplicateTransaction) {
            ProcessDuplicatePurchase(product);
            if(onDuplicateCallback != null) {
                onDuplicateCallback();
            }
        }

        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        failureInfo = failureReason.ToString();

        if(onFailureCallback != null) {
            onFailureCallback();
        }
    }

    public string GetFailureInfo() {
        return failureInfo;
    }
}
