// Stand-in for the engine's ads service (UnityEngine.Advertisements): every placement has an ad ready once initialized; a shown ad plays for a short time and ends as Finished.
using System;
using StandIns;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public enum PlacementState
    {
        Ready,
        NotAvailable,
        Disabled,
        NoFill
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        // Unscaled seconds a shown ad plays before it reports Finished.
        public static float StandInAdSeconds { get; set; } = 0.5f;

        // Test hook: when set, no placement has an ad to show.
        public static bool StandInNoFill { get; set; }
        public static bool isInitialized { get; private set; }
        public static bool isShowing { get; private set; }

        public static void Initialize(string gameId, bool testMode = false)
        {
            SdkLoop.Post(() => isInitialized = true);
        }

        public static PlacementState GetPlacementState(string placementId = null)
        {
            if (!isInitialized)
            {
                return PlacementState.NotAvailable;
            }
            return StandInNoFill ? PlacementState.NoFill : PlacementState.Ready;
        }

        public static bool IsReady(string placementId = null) => !isShowing && GetPlacementState(placementId) == PlacementState.Ready;

        public static void Show(string placementId = null, ShowOptions showOptions = null)
        {
            var callback = showOptions?.resultCallback;
            if (!IsReady(placementId))
            {
                SdkLoop.Post(() => callback?.Invoke(ShowResult.Failed));
                return;
            }
            isShowing = true;
            Debug.Log($"[Ads stand-in] showing {placementId ?? "default"} for {StandInAdSeconds}s");
            SdkLoop.After(StandInAdSeconds, () =>
            {
                isShowing = false;
                callback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
