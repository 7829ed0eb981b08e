/*
 * Three states of galaxy coordinates; Normal is 0, the default.
 */
namespace GalaxyExploration
{
    public enum GalaxyCoordinatesState
    {
        Normal,
        Excess,
        Pending,
    }
}
