/*
 * Reports currency spending, currency gains and real-money purchases to the AppsFlyer and DevToDev
 * trackers. Awake subscribes OnBundlePurchased to BundlePurchaseEvent, and OnDestroy unsubscribes
 * it. A first-time verified purchase is priced in local currency through the injected Biller and
 * sent as revenue, and its reward is logged as a purchase accrual. Its bundle id is kept so that
 * the next hard-currency spend in TrackCurrencyUse also sends TE_NextPurchaseAfterBuyCelestium,
 * after which the id is cleared.
 */
using Data.Purchases;
using Tracking;
using UnityEngine;
using Zenject;

public class AnalyticsManager : BehaviourSingleton<AnalyticsManager>
{
    [Inject]
    private readonly Biller _biller;

    // storing last purchased bundle to track item with IapID for TE_NextPurchaseAfterBuyCelestium event
    private string _lastPurchasedBundleId;

    protected override void Awake()
    {
        base.Awake();

        _lastPurchasedBundleId = null;

        // The launch flag is set only while m_isDestroyed is false; the event subscription below
        // happens either way.
        if (!m_isDestroyed)
        {
            if (!PlayerPrefs.HasKey("DidLaunch"))
                PlayerPrefs.SetInt("DidLaunch", 1);
        }

        EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchased);
    }

    private void OnDestroy()
    {
        EventManager.Detach<BundlePurchaseEvent>(OnBundlePurchased);
    }

    public void TrackCurrencyUse(string type, Price usedCurrency, string item = "", bool lack = false)
    {
        // Price amounts are cast to int, which drops any fractional part.
        TrackCurrencyUse(type, (int) usedCurrency.Hard, (int) usedCurrency.Soft, item, lack);
    }

    public void TrackCurrencyUse(string type, int usedHard, int usedSoft, string item = "", bool lack = false)
    {
        var trackerManager = TrackerManager.Instance;
        
        // we need to track event TE_NextPurchaseAfterBuyCelestium -
        // 'next purchase after purchase' of celestium
        if (_lastPurchasedBundleId != null && usedHard > 0)
        {
            trackerManager.PrepareEvent(TrackEventName.TE_NextPurchaseAfterBuyCelestium);
            trackerManager.AddEventAttribute("IapID", _lastPurchasedBundleId);
            
            if (!string.IsNullOrEmpty(item))
                trackerManager.AddEventAttribute("PurchaseName", item);
            
            if (!string.IsNullOrEmpty(type))
                trackerManager.AddEventAttribute("PurchaseType", type);
            
            trackerManager.FlushPreparedEvent();

            _lastPurchasedBundleId = null;
        }

        // DevToDev gets every spend with a count of 1, whether or not the follow-up event fired.
        DevToDevTracker.TrackInAppPurchase(item, type, 1, usedHard, usedSoft, lack);
    }

    public void TrackCurrencyAccrual(int soft, int hard, bool purchase = false)
    {
        DevToDevTracker.TrackCurrencyAccrual(soft: soft, hard: hard, purchase: purchase);
    }

    public void TrackCurrencyAccrual(Price delta, bool purchase = false)
    {
        TrackCurrencyAccrual((int) delta.Soft, (int) delta.Hard, purchase);
    }

    private void TrackRevenue(Tracking.Revenue revenue)
    {
        // A later purchase overwrites an id not yet used, so only the most recent bundle is
        // reported as IapID.
        _lastPurchasedBundleId = revenue.Sku;
        AppsFlyerTracker.TrackRevenue(revenue);
        DevToDevTracker.TrackRevenue(revenue);
    }
    
    private void OnBundlePurchased(BundlePurchaseEvent e)
    {
        // Repeated verifications are skipped so that revenue and reward are counted once.
        if (!e.FirstTimeVerification)
            return;
        
        var price = _biller.GetLocalizedPrice(e.BundleId);
        var isoCurrencySymbol = _biller.GetLocalizedCurrency(e.BundleId);

        TrackRevenue(new Tracking.Revenue()
        {
             Sku = e.BundleId,
             Currency = isoCurrencySymbol,
             LocalPrice = price,
             TransactionId = e.TransactionId
        });

        TrackCurrencyAccrual(e.Reward.Soft, e.Reward.Hard, true);
    }
}
