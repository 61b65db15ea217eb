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
        static readonly HashSet<string> Open = new HashSet<string> { "getUserAccount", "getVersionNumber", "recordEvent", "recordPerformanceData" };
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
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static void AddFields(JObject into, NameValueCollection fields)
        {
            foreach (string key in fields.AllKeys)
                if (key != null) into[key] = fields[key];
        }

        /// <summary>What every answer carries: result, the request echoed, the time and a constant version.</summary>
        static JObject Envelope(JObject request)
        {
            return new JObject { ["result"] = true, ["request"] = request, ["time"] = Now, ["version"] = "1" };
        }

        void Handle(Call call)
        {
            call.Answer = Envelope(call.Request);

            JObject player = Players[call.Str("user_id")] as JObject;
            if (player != null && (string)player["password"] == call.Str("password")) call.Player = player;

            Action<Call> handler;
            if (!_handlers.TryGetValue(call.Message, out handler)) return;
            if (call.Player == null && !Open.Contains(call.Message))
            {
                call.Fail("Invalid credentials");
                call.Answer["invalid_credentials"] = 1;
                return;
            }
            handler(call);
            if (call.Player != null) SaveWorld();
        }

        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
    }
}
