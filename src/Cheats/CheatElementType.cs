/*
 * Kinds of cheat element; CheatPanel picks a prefab by this, and the plain button is its default.
 */
namespace Cheats
{
    public enum CheatElementType
    {
        CheatButton,
        CheatInputButton,
        CheatOutput,
    }
}
