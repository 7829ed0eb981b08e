// Stand-in for the BestHTTP plug-in (HTTPRequest, HTTPResponse, HTTPManager): real HTTP through System.Net.Http, results delivered on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using StandIns;

namespace BestHTTP
{
    /// <summary>
    /// Only three verbs exist in this stub. BestHTTP's HTTPMethods also has Put, Delete, Patch,
    /// Merge, Options and others.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Head,
        Post
    }

    /// <summary>
    /// This stub has no Aborted state, which BestHTTP defines between Error and ConnectionTimedOut,
    /// and it has no way to abort a request.
    /// </summary>
    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public static class HTTPManager
    {
        private static readonly Dictionary<string, SemaphoreSlim> _hostSlots = new Dictionary<string, SemaphoreSlim>();
        private static HttpClient _client;

        public static byte MaxConnectionPerServer { get; set; } = 4;
        public static TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(60);

        // Host hook: rewrites every request address (e.g. the placeholder backends to the local server stand-in).
        public static Func<Uri, Uri> UriRewriter { get; set; }

        internal static HttpClient Client
        {
            get
            {
                lock (_hostSlots)
                {
                    return _client ??= CreateClient();
                }
            }
        }

        internal static SemaphoreSlim HostSlot(Uri uri)
        {
            lock (_hostSlots)
            {
                var key = uri.Scheme + "://" + uri.Authority;
                if (!_hostSlots.TryGetValue(key, out var slot))
                {
                    slot = new SemaphoreSlim(Math.Max(1, (int) MaxConnectionPerServer));
                    _hostSlots[key] = slot;
                }
                return slot;
            }
        }

        private static HttpClient CreateClient()
        {
            // Cookies, proxies and automatic decompression are turned off, and RunAsync follows
            // redirects itself, while BestHTTP keeps its own cookie jar and proxy settings.
            var handler = new SocketsHttpHandler
            {
                AllowAutoRedirect = false,
                UseProxy = false,
                UseCookies = false,
                AutomaticDecompression = System.Net.DecompressionMethods.None,
                ConnectCallback = ConnectAsync
            };
            return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        }

        private static async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken token)
        {
            var timeout = ConnectTimeout;
            if (context.InitialRequestMessage.Options.TryGetValue(HTTPRequest.ConnectTimeoutKey, out var own))
            {
                timeout = own;
            }
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            cts.CancelAfter(timeout);
            try
            {
                await socket.ConnectAsync(context.DnsEndPoint, cts.Token).ConfigureAwait(false);
                return new NetworkStream(socket, true);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                socket.Dispose();
                throw new ConnectTimeoutException();
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }
    }

    internal sealed class ConnectTimeoutException : Exception
    {
        public ConnectTimeoutException() : base("Connection timed out")
        {
        }
    }

    public class HTTPRequest : IEnumerator
    {
        internal static readonly HttpRequestOptionsKey<TimeSpan> ConnectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("BestHTTP.ConnectTimeout");

        private const int MultipartThreshold = 1000;

        private readonly List<(string name, string value, Encoding encoding)> _fields = new List<(string, string, Encoding)>();
        private readonly List<(string name, string value)> _headers = new List<(string, string)>();

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback = null)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            ConnectTimeout = HTTPManager.ConnectTimeout;
            Timeout = HTTPManager.RequestTimeout;
        }

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public TimeSpan ConnectTimeout { get; set; }
        public TimeSpan Timeout { get; set; }
        public int MaxRedirects { get; set; } = 10;
        public bool IsRedirected { get; private set; }
        public int RedirectCount { get; private set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }
        public bool IsDone => State >= HTTPRequestStates.Finished;

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding encoding)
        {
            _fields.Add((fieldName, value ?? string.Empty, encoding ?? Encoding.UTF8));
        }

        public void SetHeader(string name, string value)
        {
            _headers.RemoveAll(h => string.Equals(h.name, name, StringComparison.OrdinalIgnoreCase));
            _headers.Add((name, value));
        }

        public void AddHeader(string name, string value)
        {
            _headers.Add((name, value));
        }

        public HTTPRequest Send()
        {
            if (State != HTTPRequestStates.Initial && !IsDone)
            {
                return this;
            }
            State = HTTPRequestStates.Queued;
            Response = null;
            Exception = null;
            IsRedirected = false;
            RedirectCount = 0;
            var uri = HTTPManager.UriRewriter?.Invoke(Uri) ?? Uri;
            Task.Run(() => RunAsync(uri));
            return this;
        }

        private async Task RunAsync(Uri uri)
        {
            HTTPResponse response = null;
            Exception error = null;
            var state = HTTPRequestStates.Finished;
            var redirects = 0;
            var slot = HTTPManager.HostSlot(uri);
            using var timeout = new CancellationTokenSource();
            var slotTaken = false;
            try
            {
                await slot.WaitAsync().ConfigureAwait(false);
                slotTaken = true;
                State = HTTPRequestStates.Processing;
                timeout.CancelAfter(Timeout);
                var method = MethodType;
                while (true)
                {
                    using var message = BuildMessage(uri, method);
                    using var answer = await HTTPManager.Client.SendAsync(message, HttpCompletionOption.ResponseContentRead, timeout.Token).ConfigureAwait(false);
                    var data = await answer.Content.ReadAsByteArrayAsync(timeout.Token).ConfigureAwait(false);
                    response = new HTTPResponse(answer, data);
                    var location = answer.Headers.Location;
                    var code = (int) answer.StatusCode;
                    if (location == null || code < 300 || code > 399 || redirects >= MaxRedirects)
                    {
                        break;
                    }
                    redirects++;
                    uri = new Uri(uri, location);
                    if (code != 307 && code != 308)
                    {
                        method = HTTPMethods.Get;
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
                response = null;
                state = FindInner<ConnectTimeoutException>(e) != null ? HTTPRequestStates.ConnectionTimedOut
                    : timeout.IsCancellationRequested ? HTTPRequestStates.TimedOut
                    : HTTPRequestStates.Error;
            }
            finally
            {
                if (slotTaken)
                {
                    slot.Release();
                }
            }
            SdkLoop.Post(() => Finish(state, response, error, redirects));
        }

        private void Finish(HTTPRequestStates state, HTTPResponse response, Exception error, int redirects)
        {
            Response = response;
            Exception = error;
            RedirectCount = redirects;
            IsRedirected = redirects > 0;
            State = state;
            Callback?.Invoke(this, response);
        }

        private HttpRequestMessage BuildMessage(Uri uri, HTTPMethods method)
        {
            var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
            message.Options.Set(ConnectTimeoutKey, ConnectTimeout);
            var hasBody = method != HTTPMethods.Get && method != HTTPMethods.Head;
            if (hasBody && _fields.Count > 0)
            {
                message.Content = _fields.Any(f => f.value.Length > MultipartThreshold) ? BuildMultipart() : BuildUrlEncoded();
            }
            foreach (var (name, value) in _headers)
            {
                if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (message.Headers.TryAddWithoutValidation(name, value))
                {
                    continue;
                }
                // Content headers (Content-Type...) only apply to a body the form did not type itself.
                if (message.Content != null && message.Content.Headers.ContentType == null)
                {
                    message.Content.Headers.TryAddWithoutValidation(name, value);
                }
            }
            return message;
        }

        private HttpContent BuildUrlEncoded()
        {
            var body = string.Join("&", _fields.Select(f =>
                HttpUtility.UrlEncode(f.name, f.encoding) + "=" + HttpUtility.UrlEncode(f.value, f.encoding)));
            var content = new ByteArrayContent(Encoding.ASCII.GetBytes(body));
            content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            return content;
        }

        private HttpContent BuildMultipart()
        {
            var boundary = "BestHTTP_" + Guid.NewGuid().ToString("N");
            var content = new MultipartFormDataContent(boundary);
            content.Headers.Remove("Content-Type");
            content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            foreach (var (name, value, encoding) in _fields)
            {
                var part = new ByteArrayContent(encoding.GetBytes(value));
                part.Headers.TryAddWithoutValidation("Content-Disposition", $"form-data; name=\"{name}\"");
                part.Headers.TryAddWithoutValidation("Content-Type", "text/plain; charset=" + encoding.WebName);
                content.Add(part);
            }
            return content;
        }

        private static T FindInner<T>(Exception e) where T : Exception
        {
            for (; e != null; e = e.InnerException)
            {
                if (e is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public object Current => null;

        public bool MoveNext() => State < HTTPRequestStates.Finished;

        public void Reset()
        {
        }
    }

    public class HTTPResponse
    {
        private readonly Dictionary<string, List<string>> _headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private string _text;

        internal HTTPResponse(HttpResponseMessage answer, byte[] data)
        {
            StatusCode = (int) answer.StatusCode;
            Data = data ?? Array.Empty<byte>();
            foreach (var header in answer.Headers.Concat(answer.Content.Headers))
            {
                if (!_headers.TryGetValue(header.Key, out var values))
                {
                    _headers[header.Key] = values = new List<string>();
                }
                values.AddRange(header.Value);
            }
        }

        public int StatusCode { get; }
        public byte[] Data { get; }
        public string DataAsText => _text ??= Encoding.UTF8.GetString(Data);

        public bool HasHeader(string name) => _headers.ContainsKey(name);

        public List<string> GetHeaderValues(string name) => _headers.TryGetValue(name, out var values) ? values : null;

        public string GetFirstHeaderValue(string name) => GetHeaderValues(name)?.FirstOrDefault();
    }
}

namespace BestHTTP.Decompression.Zlib
{
    public enum CompressionMode
    {
        Compress,
        Decompress
    }

    /// <summary>
    /// Only four named levels exist here, mapped onto the System.IO.Compression levels. BestHTTP's
    /// zlib port also defines Level0 to Level9.
    /// </summary>
    public enum CompressionLevel
    {
        None,
        BestSpeed,
        Default,
        BestCompression
    }

    public class GZipStream : Stream
    {
        private readonly System.IO.Compression.GZipStream _inner;

        public GZipStream(Stream stream, CompressionMode mode)
            : this(stream, mode, CompressionLevel.Default, false)
        {
        }

        public GZipStream(Stream stream, CompressionMode mode, CompressionLevel level)
            : this(stream, mode, level, false)
        {
        }

        public GZipStream(Stream stream, CompressionMode mode, CompressionLevel level, bool leaveOpen)
        {
            _inner = mode == CompressionMode.Compress
                ? new System.IO.Compression.GZipStream(stream, ToSystem(level), leaveOpen)
                : new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress, leaveOpen);
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => _inner.CanWrite;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);

        public override void Write(byte[] buffer, int offset, int count) => _inner.Write(buffer, offset, count);

        public override void Flush() => _inner.Flush();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }

        private static System.IO.Compression.CompressionLevel ToSystem(CompressionLevel level)
        {
            switch (level)
            {
                case CompressionLevel.None:
                    return System.IO.Compression.CompressionLevel.NoCompression;
                case CompressionLevel.BestSpeed:
                    return System.IO.Compression.CompressionLevel.Fastest;
                case CompressionLevel.BestCompression:
                    return System.IO.Compression.CompressionLevel.SmallestSize;
                default:
                    return System.IO.Compression.CompressionLevel.Optimal;
            }
        }
    }
}

namespace BestHTTP.JSON
{
    /// <summary>
    /// Only the namespace exists in this stub, while BestHTTP puts a JSON encoder and decoder here.
    /// </summary>
    internal static class JsonNamespaceMarker
    {
    }
}

namespace BestHTTP.SecureProtocol.Org.BouncyCastle.Asn1
{
    /// <summary>
    /// Only the namespace exists in this stub, while BestHTTP carries the BouncyCastle ASN.1
    /// classes here.
    /// </summary>
    internal static class Asn1NamespaceMarker
    {
    }
}
