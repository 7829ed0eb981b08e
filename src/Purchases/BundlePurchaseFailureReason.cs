/*
 * Reasons a bundle purchase can fail, from user cancel to server verification errors; Unknown is
 * the default zero value.
 */
using UnityEngine;

namespace Purchases
{
	public enum BundlePurchaseFailureReason
	{
		Unknown,
		UserCanceled,
		StoreNotInitialized,
		ProductNotFound,
		ProductNotAvailableForPurchase,
		PurchaseFailed,
		ServerVerificationError,
		PotentialOutOfSync,
	}

}
