namespace Advertisement
{
    /// <summary>
    /// The offer wall, shown through the same ads service under its own placement.
    /// </summary>
    public class FyberAdManager : UnityAdsAdManager
    {
        public override AdManagerType Type => AdManagerType.Fyber;

        protected override string GetPlacementId(AdType adType)
        {
            return adType == AdType.OfferWall ? "offerWall" : null;
        }
    }
}
