/*
 * Whether an expected exploration result is guaranteed or only possible.
 */
namespace GalaxyExploration
{
    public enum ExpectedType
    {
        Guaranteed,
        Possible,
    }
}
