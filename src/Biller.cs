/*
 * Drives in-app purchases through Unity IAP. It initializes purchasing from the default product
 * catalog, reads prices, currency and receipts for product ids, starts purchases, and handles the
 * store's callbacks. Each purchase the store delivers is left Pending. It is then either sent
 * straight to _serverManager for verification or, when the first-time flow is unfinished or the
 * scene is neither PlayerMenu nor BlackMarket, queued for later. Queued purchases are drained one
 * per call on scene load and after each OnPurchaseSuccess. _buyList holds product ids started by
 * BuyItem and _purchasesInTransaction holds transaction ids seen in ProcessPurchase; success,
 * failure and a dropped retry each remove entries from both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.SecureProtocol.Org.BouncyCastle.Asn1;
using Purchases;
using Services;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.SceneManagement;
using Zenject;

/// <summary>
/// Purchase operations exposed to callers; PurchaseConfirmed passes the product id once a delivered
/// purchase is shown and sent for verification.
/// </summary>
public interface IBiller
{
    void BuyItem(string id);
    string GetLocalizedPriceFull(string iapId);
    bool IsNonConsumable(string bundleId);
    bool PurchaseTransactionExists { get; }
    bool IsPurchaseInTransaction(string bundleId);
    event Action<string> PurchaseConfirmed;
}

public class Biller: MonoBehaviour, IStoreListener, IBiller
{
    private const int LevelToHideIosPurchases = 6;

    [Inject] private readonly Purchases.PurchasesService _purchaseService;
    [Inject] private readonly Advertisement.UnityAdsWrapper _unityAdsWrapper;
    [Inject] private readonly ServerManager _serverManager;
    [Inject] private readonly FirstTimeFlow _firstTimeFlow;
    [Inject] private readonly UI.Popup.PopupManager _popupManager;
    [Inject] private readonly Data.PlayerData _playerData;

    private IStoreController _storeController;     
    private IExtensionProvider _storeExtensionProvider;

    /// <summary>
    /// Purchases deferred by RegisterItemForRetry, verified in first-in first-out order by
    /// ValidateOldReceipt.
    /// </summary>
    private readonly Queue<PurchaseDataClass> _queuedPurchases = new Queue<PurchaseDataClass>();
    private readonly List<string> _purchasesInTransaction = new List<string>();
    private readonly List<string> _buyList = new List<string>();

    /// <summary>
    /// True from the moment BuyItem starts a purchase until its outcome is handled, and while any
    /// delivered purchase awaits confirmation.
    /// </summary>
    public bool PurchaseTransactionExists => _purchasesInTransaction.Count > 0 || _buyList.Count > 0;

    public bool IsPurchaseInTransaction(string bundleId) => _purchasesInTransaction.Contains(bundleId);
    public bool HasEnqueuedProducts => _queuedPurchases.Count > 0;

    private void Start()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        InitPurchasing();
    }

    private void OnDestroy()
    {
        // sceneLoaded is a static event, so without this it would keep calling into the destroyed
        // component.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        // Same condition PurchaseProcessingVerify uses: a queued purchase is released only in
        // PlayerMenu or BlackMarket and only after the first-time flow.
        if (SceneUtils.IsCurrentSceneAnyOf(SceneName.PlayerMenu, SceneName.BlackMarket) &&
            _firstTimeFlow.IsCompleted())
        {
            ValidateOldReceipt();
        }
    }

    /// <summary>
    /// Both are set together in OnInitialized; until then the price, currency, receipt and buy
    /// methods below return defaults or fail early.
    /// </summary>
    public bool IsInitialized() => _storeController != null && _storeExtensionProvider != null;

    private void ValidateOldReceipt()
    {
        if (_queuedPurchases.Count <= 0)
        {
            return;
        }

        // Only one purchase is taken per call; the next is released by the following
        // OnPurchaseSuccess or qualifying scene load, so verifications run one at a time.
        PurchaseDataClass data = _queuedPurchases.Dequeue();
        
        Debug.Log($"{nameof(ValidateOldReceipt)}: {data}");
        // Listeners see the product before the server answers, matching the immediate path in
        // PurchaseProcessingVerify.
        PurchaseConfirmed?.Invoke(data.Product.definition.id);

        _serverManager.VerifyPurchase(data);
    }

    public string GetLocalizedPriceFull(string iapId)
    {
        // The same "$0" text is returned whether the store is not ready or the id is not in the
        // catalog.
        if (!IsInitialized())
        {
            return "$0";
        }

        var product = _storeController.products.WithID(iapId);
        
        // Produces text such as "4.99 USD": the plain decimal price followed by the ISO currency
        // code.
        return product != null ? $"{GetLocalizedPrice(iapId)} {GetLocalizedCurrency(iapId)}" : "$0";
    }   
    
    /// <summary>
    /// Returns zero when the store is not ready or the product is unknown. A positive sale
    /// percentage turns the store price into the matching undiscounted price, rounded up to cents.
    /// </summary>
    public decimal GetLocalizedPrice(string iapId, int sale = 0)
    {
        var localizedPrice = new decimal();
        if (!IsInitialized())
        {
            return localizedPrice;
        }
        
        var product = _storeController.products.WithID(iapId);
        if (product != null)
        {
            localizedPrice = product.metadata.localizedPrice;
        }

        if (sale > 0)
        {
            // Example: price 4.99 with sale 50 gives coefficient 0.5, so 4.99 / 0.5 = 9.98; sale
            // 30 gives 4.99 / 0.7 = 7.128..., rounded up to 7.13.
            var coefficient = decimal.One - new decimal(sale) / new decimal(100);
            localizedPrice = RoundUp(localizedPrice / coefficient, 2);
            
        }
        return localizedPrice;
    }

    /// <summary>
    /// Reads the product type from the catalog definition of the given id.
    /// </summary>
    public bool IsNonConsumable(string bundleId) =>
        _storeController.products.WithID(bundleId).definition.type == ProductType.NonConsumable;

    /// <summary>
    /// Rounds toward positive infinity at the given decimal place: 7.1285 with digits 2 becomes
    /// ceil(712.85) / 100 = 7.13.
    /// </summary>
    private decimal RoundUp(decimal number, int digits)
    {
        var pow = (decimal)Math.Pow(10, digits); 
        return Math.Ceiling(number * pow) / pow;
    }

    /// <summary>
    /// Empty string when the store is not ready or the id is unknown.
    /// </summary>
    public string GetLocalizedCurrency(string iapId)
    {
        var isoCurrencyCode = string.Empty;
        if (!IsInitialized())
        {
            return isoCurrencyCode;
        }
        
        var product = _storeController.products.WithID(iapId);
        if (product != null)
        {
            isoCurrencyCode = product.metadata.isoCurrencyCode;
        }
        return isoCurrencyCode;
    }

    /// <summary>
    /// Null when the store is not ready, the id is unknown, or the product has no receipt yet.
    /// </summary>
    public string GetReceipt(string iapId)
    {
        string receipt = null;
        if (!IsInitialized())
        {
            return null;
        }
        
        Product product = _storeController.products.WithID(iapId);
        if (product is {hasReceipt: true})
        {
            receipt = product.receipt;
        }
        return receipt;
    }

    /// <summary>
    /// Each failed precondition sends its own BundlePurchaseFailureReason and stops; otherwise the
    /// outcome arrives later through ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    public void BuyItem(string id)
    {
        if (!IsInitialized())
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
            EventManager.Send(new BundlePurchaseFailedEvent(id, BundlePurchaseFailureReason.StoreNotInitialized));
            return;
        }

        Product product = _storeController.products.WithID(id);
        if (product == null)
        {
            Debug.Log("BuyProductID: FAIL. Product not found");
            EventManager.Send(new BundlePurchaseFailedEvent(id, BundlePurchaseFailureReason.ProductNotFound));
            return;
        }
        
        if (!product.availableToPurchase)
        {
            Debug.Log("BuyProductID: FAIL. Product is not available for purchase");
            EventManager.Send(new BundlePurchaseFailedEvent(id, BundlePurchaseFailureReason.ProductNotAvailableForPurchase));
            return;
        }

        Debug.Log("Purchasing product asynchronously: '" + product.definition.id + "'");
        // Added before InitiatePurchase so PurchaseTransactionExists is already true while the
        // store handles the request.
        _buyList.Add(id);
        _storeController.InitiatePurchase(product);
    }

    public void RegisterItemForRetry(PurchaseDataClass purchase)
    {
        // Duplicates are matched by transaction id, so one store transaction is never queued
        // twice.
        var item = _queuedPurchases.FirstOrDefault(p => p.Product.transactionID == purchase.Product.transactionID);
        if (item != null)
        {
            Debug.Log($"{nameof(RegisterItemForRetry)}: already in queue " + purchase.Product.transactionID);
            return;
        }
        
        if (purchase.Retry) // if "retry" flag is set we shouldn't add item to queue as it already has beed retried
        {                   // otherwise it may end up in infinite chain of retries
            _purchasesInTransaction.Remove(purchase.Product.transactionID);
            _buyList.Remove(purchase.Product.definition.id); 
            _storeController.ConfirmPendingPurchase(purchase.Product); // we need to confirm and skip purchase so it won't be "stuck"
            return;
        }
        
        Debug.Log($"{nameof(RegisterItemForRetry)}: {purchase}");
        // The flag is set before queuing so a second call for this purchase takes the
        // confirm-and-drop branch above.
        purchase.Retry = true;
        _queuedPurchases.Enqueue(purchase);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        _storeController = controller;
        _storeExtensionProvider = extensions;
        
        _unityAdsWrapper.Init();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        // Ads are initialized on both outcomes, so they do not depend on purchasing coming up.
        _unityAdsWrapper.Init();
    }

    /// <summary>
    /// Store callback for every delivered purchase, including ones the store hands back again at
    /// startup. It records the transaction id, which stays tracked until success, failure or a
    /// dropped retry.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        _purchasesInTransaction.Add(args.purchasedProduct.transactionID);
        
        // The lower-cased id is only logged.
        string bundleId = args.purchasedProduct.definition.id.ToLowerInvariant();
        Debug.Log("Biller.ProcessPurchase: bundleId " + bundleId);

        return PurchaseProcessingVerify(args);
    }

    public void OnPurchaseSuccess(PurchaseDataClass purchase)
    {
        Debug.Log($"OnPurchaseSuccess: {purchase}");
        // Confirming completes the transaction the store kept pending since ProcessPurchase. The
        // tracking entries are then cleared and the next queued purchase is released.
        _storeController.ConfirmPendingPurchase(purchase.Product);
        _purchasesInTransaction.Remove(purchase.Product.transactionID);
        _buyList.Remove(purchase.Product.definition.id);
        ValidateOldReceipt();
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        DebugWrapper.Log($"Purchase failed: {product.definition.storeSpecificId}"
                         + $" reason: {failureReason}"); 

        _purchasesInTransaction.Remove(product.transactionID);
        _buyList.Remove(product.definition.id);

        // Only a user cancellation is reported as UserCanceled; every other store reason maps to
        // PurchaseFailed.
        EventManager.Send(new BundlePurchaseFailedEvent(product.definition.id,
          failureReason== PurchaseFailureReason.UserCancelled? BundlePurchaseFailureReason.UserCanceled
                                                             : BundlePurchaseFailureReason.PurchaseFailed));
    }

    private PurchaseProcessingResult PurchaseProcessingVerify(PurchaseEventArgs args)
    {
        string receipt = args.purchasedProduct.receipt;

        PurchaseDataClass purchaseData = new PurchaseDataClass
        {
            Platform = "google", Product = args.purchasedProduct
        };

        DebugWrapper.Log($"purchasedProduct: {args.purchasedProduct.definition.id}");
        DebugWrapper.Log($"receipt: {receipt}");

        if (BehaviourSingleton<FirstTimeFlow>.Instance.IsCompleted() &&
            SceneUtils.IsCurrentSceneAnyOf(SceneName.PlayerMenu, SceneName.BlackMarket))
        {
            PurchaseConfirmed?.Invoke(purchaseData.Product.definition.id); // display the bundle.
            _serverManager.VerifyPurchase(purchaseData);
        }
        else
        {
            Debug.Log($"Queue {purchaseData}");
            RegisterItemForRetry(purchaseData);
        }

        // Always Pending: the store keeps the transaction open until ConfirmPendingPurchase is
        // called in OnPurchaseSuccess or RegisterItemForRetry.
        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// Loads the default catalog into the builder; Initialize answers asynchronously via
    /// OnInitialized or OnInitializeFailed.
    /// </summary>
    private void InitPurchasing()
    {
        ConfigurationBuilder configurationBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        ProductCatalog catalog = ProductCatalog.LoadDefaultCatalog();
        IAPConfigurationHelper.PopulateConfigurationBuilder(ref configurationBuilder, catalog);
        UnityPurchasing.Initialize(this, configurationBuilder);
    }    
    
    /// <summary>
    /// Starts with an empty handler so the event always has a subscriber.
    /// </summary>
    public event Action<string> PurchaseConfirmed = _ => { };
    
    /// <summary>
    /// Pairs a store product with its platform tag and the one-shot Retry flag used by
    /// RegisterItemForRetry.
    /// </summary>
    public class PurchaseDataClass
    {
        public string Platform { set; get; }
        public Product Product { set; get; }
        public bool Retry { set; get; } = false;

        public override string ToString() => $"{typeof(PurchaseDataClass)}"
                                             + $"(id: {Product.definition.id}"
                                             + $", transactionID: {Product.transactionID}"
                                             + $", Platform: {Platform})";
    }
}
