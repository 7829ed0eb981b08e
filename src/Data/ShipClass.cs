/*
 * Ship classes in declared order, with None first and Hidden last.
 */
namespace Data
{
    public enum ShipClass
    {
        None,
        Fighter,
        Corvette,
        Frigate,
        Cruiser,
        Battleship,
        Carrier,
        Supercarrier,
        Hidden,
    }
}
