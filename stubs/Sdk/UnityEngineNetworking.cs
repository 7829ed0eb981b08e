// Stand-in for the engine's UnityEngine.Networking.UnityWebRequest (GET only, as the VK Downloader uses it): real HTTP through System.Net.Http, finished on the main thread.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using StandIns;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public bool isDone { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; }

        internal void Finish() => Complete();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private CancellationTokenSource _cancel;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            _cancel = new CancellationTokenSource();
            var token = _cancel.Token;
            Task.Run(async () =>
            {
                byte[] body = null;
                long code = 0;
                string failure = null;
                var outcome = Result.Success;
                try
                {
                    using var message = new HttpRequestMessage(new HttpMethod(method), url);
                    using var answer = await Client.SendAsync(message, token).ConfigureAwait(false);
                    code = (int) answer.StatusCode;
                    body = await answer.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    if (code >= 400)
                    {
                        outcome = Result.ProtocolError;
                        failure = $"HTTP/1.1 {code} {answer.ReasonPhrase}";
                    }
                }
                catch (Exception e)
                {
                    outcome = Result.ConnectionError;
                    failure = e.Message;
                }
                SdkLoop.Post(() =>
                {
                    responseCode = code;
                    error = failure;
                    result = outcome;
                    downloadHandler.data = body;
                    downloadHandler.isDone = true;
                    isDone = true;
                    operation.Finish();
                });
            });
            return operation;
        }

        public void Dispose()
        {
            _cancel?.Dispose();
            _cancel = null;
        }
    }
}
