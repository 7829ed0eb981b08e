// Stand-in for the game server (not available here): HTTP listener, form parsing, gzip answers, sessions, routing and the state file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace GameServer
{
    public class ServerError : Exception
    {
        public ServerError(int code, string reason = null) : base(reason ?? "error " + code)
        {
            Code = code;
        }

        public int Code { get; }
    }

    public class Call
    {
        public string Endpoint;
        public Dictionary<string, string> Form;
        public PlayerState Player;
        public long Now;

        public string this[string key] => Form.TryGetValue(key, out var v) ? v : null;

        public string Str(string key) => this[key] ?? throw new ServerError(GameServer.SyncError, "missing " + key);

        public int Int(string key, int fallback = 0) => int.TryParse(this[key], out var v) ? v : fallback;

        public long Long(string key, long fallback = 0) => long.TryParse(this[key], out var v) ? v : fallback;

        public bool Flag(string key) => string.Equals(this[key], "true", StringComparison.OrdinalIgnoreCase);
    }

    public partial class GameServer
    {
        // Error codes the client knows (ServerManager.ParseErrors).
        public const int Taken = 11;
        public const int SyncError = 12;
        public const int Outdated = 13;
        public const int GuestLogin = 17;
        public const int OpponentNotFound = 31;

        private static readonly JsonSerializerSettings StateSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Include
        };

        private readonly Dictionary<string, Func<Call, string>> _routes = new Dictionary<string, Func<Call, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _noSession = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "AuthenticationServer", "CheckVersion", "UploadClientError" };
        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private readonly string _stateFile;
        private HttpListener _listener;
        private Thread _thread;
        private ServerState _state;

        private GameServer(int port, string stateFolder, string resourcesFolder)
        {
            Port = port;
            StateFolder = stateFolder;
            Directory.CreateDirectory(stateFolder);
            _stateFile = Path.Combine(stateFolder, "server-state.json");
            Rules = new Rules(resourcesFolder);
            _state = File.Exists(_stateFile)
                ? JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(_stateFile), StateSettings) ?? new ServerState()
                : new ServerState();
            AddAccountRoutes();
            AddShipyardRoutes();
            AddModuleRoutes();
            AddBattleRoutes();
            AddEconomyRoutes();
            AddGalaxyRoutes();
            AddSocialRoutes();
        }

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port;
        public string StateFolder { get; }
        public Rules Rules { get; }

        public static GameServer Start(int port, string stateFolder, string resourcesFolder)
        {
            var server = new GameServer(port, stateFolder, resourcesFolder);
            server._listener = new HttpListener();
            server._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server._listener.Prefixes.Add("http://localhost:" + port + "/");
            server._listener.Start();
            server._thread = new Thread(server.Loop) { IsBackground = true, Name = "GameServer" };
            server._thread.Start();
            return server;
        }

        public void Stop()
        {
            try
            {
                _listener?.Stop();
                _listener?.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            _thread?.Join(2000);
        }

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Serve(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + e);
                }
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var endpoint = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? "";
            var form = ReadForm(request);
            string body = Handle(endpoint, form);
            var bytes = Encoding.UTF8.GetBytes(body);
            var response = context.Response;
            response.ContentType = "text/plain; charset=utf-8";
            if (request.Headers["gzip"] != null)
            {
                using (var buffer = new MemoryStream())
                {
                    using (var zip = new GZipStream(buffer, CompressionLevel.Optimal, true))
                    {
                        zip.Write(bytes, 0, bytes.Length);
                    }
                    bytes = buffer.ToArray();
                }
                response.AddHeader("gzip", "gzip");
            }
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        // Runs one call; also used directly by in-process callers.
        public string Handle(string endpoint, Dictionary<string, string> form)
        {
            lock (_lock)
            {
                var call = new Call { Endpoint = endpoint, Form = form, Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
                try
                {
                    Rules.Refresh();
                    if (!_routes.TryGetValue(endpoint, out var handler))
                    {
                        throw new ServerError(3, "unknown endpoint " + endpoint);
                    }
                    if (!_noSession.Contains(endpoint))
                    {
                        call.Player = FindSession(call["sessionID"]) ?? throw new ServerError(GuestLogin, "unknown session");
                        var hash = call["configHash"];
                        if (!string.IsNullOrEmpty(hash) && hash != "empty" && hash != Rules.Hash)
                        {
                            throw new ServerError(Outdated, "config changed");
                        }
                        Refresh(call.Player, call.Now);
                    }
                    var answer = handler(call);
                    Save();
                    return answer;
                }
                catch (ServerError e)
                {
                    Console.Error.WriteLine($"GameServer: {endpoint} -> {e.Code} ({e.Message})");
                    Save();
                    return e.Code.ToString();
                }
                catch (Exception e) when (!(e is IOException))
                {
                    // A request the stand-in cannot handle: the client's "unexpected error" popup offers a retry.
                    Console.Error.WriteLine($"GameServer: {endpoint} -> 3 ({e})");
                    return "3";
                }
            }
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>();
            if (!request.HasEntityBody)
            {
                return form;
            }
            byte[] data;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                data = buffer.ToArray();
            }
            var type = request.ContentType ?? "";
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                var boundary = type.Split(';').Select(p => p.Trim()).First(p => p.StartsWith("boundary=")).Substring(9).Trim('"');
                ReadMultipart(Encoding.UTF8.GetString(data), boundary, form);
            }
            else
            {
                foreach (var pair in Encoding.UTF8.GetString(data).Split('&'))
                {
                    if (pair.Length == 0)
                    {
                        continue;
                    }
                    var eq = pair.IndexOf('=');
                    var key = HttpUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq), Encoding.UTF8);
                    form[key] = eq < 0 ? "" : HttpUtility.UrlDecode(pair.Substring(eq + 1), Encoding.UTF8);
                }
            }
            return form;
        }

        private static void ReadMultipart(string text, string boundary, Dictionary<string, string> form)
        {
            foreach (var part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0)
                {
                    continue;
                }
                var headers = part.Substring(0, split);
                var start = headers.IndexOf("name=", StringComparison.Ordinal);
                if (start < 0)
                {
                    continue;
                }
                start += 5;
                var quoted = headers[start] == '"';
                var end = quoted ? headers.IndexOf('"', ++start) : headers.IndexOfAny(new[] { ';', '\r', '\n' }, start);
                var name = headers.Substring(start, (end < 0 ? headers.Length : end) - start);
                var value = part.Substring(split + 4);
                form[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
        }

        private PlayerState FindSession(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId) || !_state.Sessions.TryGetValue(sessionId, out var id))
            {
                return null;
            }
            return FindPlayer(id);
        }

        private PlayerState FindPlayer(string id) => id == null ? null : _state.Players.FirstOrDefault(p => p.Id == id);

        private IEnumerable<PlayerState> Others(PlayerState player) => _state.Players.Where(p => p != player);

        private void Save()
        {
            var temp = _stateFile + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(_state, StateSettings));
            File.Move(temp, _stateFile, true);
        }

        private void Route(string endpoint, Func<Call, string> handler) => _routes[endpoint] = handler;

        internal static string Json(object value) => JsonConvert.SerializeObject(value);

        internal static ServerError Reject(string reason) => new ServerError(SyncError, reason);
    }
}
