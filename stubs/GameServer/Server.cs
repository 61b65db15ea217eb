// Stand-in for the game's server (not rebuilt): a plain HTTP server on the local machine that answers
// the client's messages from small JSON data files. This file is the transport: the listener, the
// request fields, the answer envelope and the table of message handlers filled by the other files.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>One message: the request fields, the caller's stored player (null if unknown) and the answer.</summary>
    sealed class Call
    {
        public string Message;
        public JObject Request = new JObject();
        public JObject Player;
        public JObject Answer;

        public string Str(string name, string fallback = "") { return (string)Request[name] ?? fallback; }

        public int Int(string name, int fallback = 0)
        {
            int value;
            return int.TryParse(Str(name), out value) ? value : fallback;
        }

        /// <summary>List arguments arrive as strings such as "[1,2,3]".</summary>
        public List<int> Ints(string name)
        {
            var list = new List<int>();
            foreach (string part in Str(name).Trim('[', ']', ' ').Split(','))
            {
                int value;
                if (int.TryParse(part.Trim().Trim('"'), out value)) list.Add(value);
            }
            return list;
        }

        public void Fail(string message)
        {
            Answer["result"] = false;
            Answer["result_message"] = new JArray(message);
        }
    }

    public sealed partial class StandInServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly object _lock = new object();
        readonly Dictionary<string, Action<Call>> _handlers = new Dictionary<string, Action<Call>>();
        readonly Random _random = new Random();
        const string BundlePath = "/bundles/";
        static readonly HashSet<string> Open = new HashSet<string> { "getUserAccount", "getVersionNumber", "recordEvent", "recordPerformanceData" };
        readonly List<string> _performanceReports = new List<string>();
        Thread _thread;

        /// <summary>Starts listening on the URL's host and port (any path under it) and returns once listening.</summary>
        public static StandInServer Start(string baseUrl)
        {
            var server = new StandInServer();
            var uri = new Uri(baseUrl);
            server._listener.Prefixes.Add(uri.Scheme + "://" + uri.Host + ":" + uri.Port + "/");
            server._listener.Start();
            server._thread = new Thread(server.Serve) { IsBackground = true, Name = "GameServer" };
            server._thread.Start();
            return server;
        }

        StandInServer()
        {
            LoadData();
            RegisterAccounts();
            RegisterDecks();
            RegisterCombos();
            RegisterBattles();
            RegisterStore();
            RegisterEvents();
            RegisterGuilds();
        }

        public void Stop()
        {
            if (!_listener.IsListening) return;
            _listener.Close();
            _thread.Join(1000);
        }

        public void Dispose() { Stop(); }

        /// <summary>For tests: a copy of what the server holds for this player, or null.</summary>
        public JObject GetPlayer(string userId)
        {
            lock (_lock) return (JObject)Players[userId]?.DeepClone();
        }

        /// <summary>For tests: the performance_data texts recordPerformanceData has received, oldest first.</summary>
        public string[] PerformanceReports()
        {
            lock (_lock) return _performanceReports.ToArray();
        }

        /// <summary>For tests: changes what the server holds for this player.</summary>
        public void EditPlayer(string userId, Action<JObject> edit)
        {
            lock (_lock) edit((JObject)Players[userId]);
        }

        /// <summary>For tests: changes the static blocks sent from now on (game.json "static").</summary>
        public void EditStatic(Action<JObject> edit)
        {
            lock (_lock) edit(Static);
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Console.Error.WriteLine("GameServer: " + e); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var call = new Call();
            AddFields(call.Request, context.Request.QueryString);
            if (context.Request.HasEntityBody)
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    AddFields(call.Request, HttpUtility.ParseQueryString(reader.ReadToEnd()));
            }
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            if (path.StartsWith(BundlePath))
            {
                // Bundles are art: each is served as a blank placeholder file.
                Reply(context, "application/octet-stream", Encoding.UTF8.GetBytes("placeholder bundle " + path.Substring(BundlePath.Length)));
                return;
            }
            call.Message = call.Str("message", path.Substring(path.LastIndexOf('/') + 1));

            string body;
            lock (_lock)
            {
                try { Handle(call); }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + call.Message + ": " + e);
                    call.Answer = Envelope(call.Request);
                    call.Fail("The server failed on " + call.Message + ".");
                }
                body = call.Answer.ToString(Formatting.None);
            }
            Reply(context, "application/json", Encoding.UTF8.GetBytes(body));
        }

        static void Reply(HttpListenerContext context, string contentType, byte[] bytes)
        {
            try
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is InvalidOperationException || e is ObjectDisposedException)
            {
                // The caller is gone (the game quit with the request still open) or the server has stopped: nobody to answer.
            }
        }

        static void AddFields(JObject into, NameValueCollection fields)
        {
            foreach (string key in fields.AllKeys)
                if (key != null) into[key] = fields[key];
        }

        /// <summary>What every answer carries: result, the request echoed, the time and the server's version.</summary>
        JObject Envelope(JObject request)
        {
            return new JObject { ["result"] = true, ["request"] = request, ["time"] = Now, ["version"] = Version };
        }

        /// <summary>The server's version: "1" until changed, as a deploy would, here or in the file "version" of HAVOC_SERVER_DATA.</summary>
        public string Version
        {
            get { return File.Exists(VersionFile) ? File.ReadAllText(VersionFile).Trim() : "1"; }
            set { File.WriteAllText(VersionFile, value); }
        }

        string VersionFile { get { return Path.Combine(Path.GetDirectoryName(_worldFile), "version"); } }

        /// <summary>
        /// The blocks the client may cache (game.json "data_cache": [{id, version}]): a sent block is listed in
        /// `data_cache`, and left out when the client's `<id>_version` says it holds that version already.
        /// </summary>
        void DataCache(Call call)
        {
            var listed = new JArray();
            foreach (JToken entry in _game["data_cache"])
            {
                string id = (string)entry["id"];
                if (call.Answer[id] == null) continue;
                listed.Add(entry.DeepClone());
                if (call.Str(id + "_version") != (string)entry["version"]) continue;
                call.Answer.Remove(id);
                Console.WriteLine("GameServer: " + id + " left out of " + call.Message + ", the client holds version " + entry["version"]);
            }
            if (listed.Count > 0) call.Answer["data_cache"] = listed;
        }

        void Handle(Call call)
        {
            call.Answer = Envelope(call.Request);

            JObject player = Players[call.Str("user_id")] as JObject;
            if (player != null && (string)player["password"] == call.Str("password")) call.Player = player;

            Action<Call> handler;
            if (!_handlers.TryGetValue(call.Message, out handler))
            {
                call.Fail("Unknown message \"" + call.Message + "\".");
                return;
            }
            if (call.Player == null && !Open.Contains(call.Message))
            {
                call.Fail("Invalid credentials");
                call.Answer["invalid_credentials"] = 1;
                return;
            }
            handler(call);
            DataCache(call);
            if (call.Player != null) SaveWorld();
        }

        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
    }
}
