/*
 * Kinds of ads; each manager maps them to a placement id or none.
 */
namespace Advertisement
{
    public enum AdType
    {
        RewardedVideo,
        Interstitial,
        OfferWall,
    }
}
