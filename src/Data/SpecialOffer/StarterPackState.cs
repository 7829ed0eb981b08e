/*
 * Four starter pack states; Unavailable is 0, the default.
 */
namespace Data.SpecialOffer
{
    public enum StarterPackState
    {
        Unavailable,
        Available,
        Obtained,
        ChestExpired,
    }
}
