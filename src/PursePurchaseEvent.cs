/*
 * Events reporting a bundle purchase: success carries the bundle and transaction ids, two
 * first-time verification flags and the reward; failure carries the bundle id and a reason, with
 * helpers testing for the UserCanceled and PotentialOutOfSync reasons.
 */
using Purchases;

public class BundlePurchaseEvent : EventManager.IEvent
{
    public string BundleId { get; }
    public string TransactionId { get; }
    public bool FirstTimeVerification { get; }
    public bool NonConsumableFirstTimeVerification { get; }
    public BundlePurchaseReward Reward { get; }

    public BundlePurchaseEvent(
        string bundleId, 
        string transactionId, 
        bool firstTimeVerification, 
        bool nonConsumableFirstTimeVerification, 
        BundlePurchaseReward reward)
    {
        BundleId = bundleId;
        FirstTimeVerification = firstTimeVerification;
        Reward = reward;
        NonConsumableFirstTimeVerification = nonConsumableFirstTimeVerification;
        TransactionId = transactionId;
    }
}

public class BundlePurchaseFailedEvent : EventManager.IEvent
{
    public string BundleId { get; }
    public BundlePurchaseFailureReason FailureReason { get; }
    
    /// <summary>
    /// Without an explicit reason FailureReason is Unknown, so both helpers return false.
    /// </summary>
    public BundlePurchaseFailedEvent(string bundleId, BundlePurchaseFailureReason failureReason = BundlePurchaseFailureReason.Unknown)
    {
        BundleId = bundleId;
        FailureReason = failureReason;
    }

    public bool IsCanceledByUser() => FailureReason == BundlePurchaseFailureReason.UserCanceled;
    
    public bool IsPotentialOutOfSync() => FailureReason == BundlePurchaseFailureReason.PotentialOutOfSync;
}
