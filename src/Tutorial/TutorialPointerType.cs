/*
 * Pointer prefab kinds; TutorialManager matches settings to prefabs by this value.
 */
namespace Tutorial
{
    public enum TutorialPointerType
    {
        Selector,
        Hand
    }
}
