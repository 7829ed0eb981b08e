/*
 * Always returns a new DummyProvider, which ReplayRecordManager then initializes.
 */
namespace Utils.ReplayRecord.Providers
{
    public class ProviderFactory
    {
        public static IReplayRecorder Instantiate()
        {
            return new DummyProvider();
        }
    }
}
