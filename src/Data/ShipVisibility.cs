/*
 * Two ship visibility kinds; Shop is 0, the default.
 */
namespace Data
{
    public enum ShipVisibility
    {
        Shop,
        Special,
    }
}
