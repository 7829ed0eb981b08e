// Stand-in for the engine's UnityEngine.Networking.UnityWebRequest (GET only, as the VK Downloader uses it): real HTTP through System.Net.Http, finished on the main thread.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using StandIns;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private readonly string _url;

        private UnityWebRequest(string url)
        {
            _url = url;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        // The operation is done once the answer (or the failure) is in; the Downloader reads nothing of it.
        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using var answer = await Client.GetAsync(_url).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // A failed request is done as well.
                }
                SdkLoop.Post(operation.Complete);
            });
            return operation;
        }

        // Nothing is held between requests: the answer is let go as soon as it is in.
        public void Dispose()
        {
        }
    }
}
