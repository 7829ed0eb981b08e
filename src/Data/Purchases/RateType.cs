/*
 * Rate label of a purchase; None, value 0, is the default.
 */
namespace Data.Purchases
{
    public enum RateType
    {
        None,
        Popular,
        BestPrice,
        SpecialProduct,
    }
}
