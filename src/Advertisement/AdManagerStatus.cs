/*
 * The states an ad manager reports through its Status property.
 */
namespace Advertisement
{
    public enum AdManagerStatus
    {
        None,
        Preloading,
        Ready,
        Failed,
        Playing,
        Finished,
    }
}
