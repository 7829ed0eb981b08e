/*
 * Sale marking of a purchase; None, value 0, is the default.
 */
namespace Data.Purchases
{
    public enum SaleType
    {
        None,
        Sale,
        Antisale,
    }
}
