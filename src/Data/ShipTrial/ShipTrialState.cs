/*
 * Six states of a ship trial, with Preview as 0.
 */
namespace Data.ShipTrial
{
    public enum ShipTrialState
    {
        Preview,
        AvailableToTry,
        Trial,
        AvailableToBuy,
        NotAvailable,
        Unavailable,
    }
}
