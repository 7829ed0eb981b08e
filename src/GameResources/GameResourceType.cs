/*
 * Kinds of game resource, from currencies and experience to boosters, coordinates and ship
 * schemes.
 */
namespace GameResources
{
    public enum GameResourceType
    {
        Credit,
        Celestium,
        Chip,
        GoldChip,
        Experience,
        Booster,
        GalacticCoordinates,
        ShipScheme,
    }
}
