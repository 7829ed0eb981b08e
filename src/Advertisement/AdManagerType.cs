/*
 * Identifies which ad manager handled an ad; both callbacks receive it.
 */
namespace Advertisement
{
    public enum AdManagerType
    {
        None,
        Unity,
        Fyber,
    }
}
