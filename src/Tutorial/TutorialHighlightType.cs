/*
 * Highlight prefab kinds; TutorialManager matches settings to prefabs by this value.
 */
namespace Tutorial
{
    public enum TutorialHighlightType
    {
        Sphere,
        FollowRect
    }
}
