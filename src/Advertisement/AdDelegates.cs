/*
 * Ad outcome callbacks; both name the manager, and failure adds an AdError.
 */
namespace Advertisement
{
    public delegate void OnAdSuccess(AdManagerType managerType);

    public delegate void OnAdFailure(AdManagerType managerType, AdError error);
}
