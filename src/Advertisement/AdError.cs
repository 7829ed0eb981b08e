/*
 * The reasons a failure callback can report for an ad.
 */
namespace Advertisement
{
    public enum AdError
    {
        NoAd,
        NativeError,
        RequestTimeout,
        CompletionTimeout,
        VideoInterrupted,
    }
}
