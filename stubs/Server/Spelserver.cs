// Stand-in for the VeltaVan game server: a plain program, not a game server. It listens on
// 127.0.0.1 only, answers each request with a file from its data folder (routes.txt), and prints
// every request it gets on one line of standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VeltaVan.Server
{
    public sealed class Spelserver
    {
        public string DataMap { get; }
        public int Poort { get; private set; }
        public string Adres => "http://127.0.0.1:" + Poort;

        private readonly HttpListener _luisteraar = new HttpListener();
        private readonly List<string> _verzoeken = new List<string>();

        public Spelserver(string dataMap, int poort)
        {
            DataMap = Path.GetFullPath(dataMap);
            Poort = poort;
        }

        /// <summary>The request lines seen so far, oldest first (a copy).</summary>
        public string[] Verzoeken { get { lock (_verzoeken) return _verzoeken.ToArray(); } }

        public void Start()
        {
            // HttpListener takes no port 0, so a free port is asked of the system first.
            if (Poort == 0)
            {
                var vrij = new TcpListener(IPAddress.Loopback, 0);
                vrij.Start();
                Poort = ((IPEndPoint)vrij.LocalEndpoint).Port;
                vrij.Stop();
            }
            // Both names of the loopback address are accepted; the listener binds 127.0.0.1 only.
            _luisteraar.Prefixes.Add(Adres + "/");
            _luisteraar.Prefixes.Add("http://localhost:" + Poort + "/");
            _luisteraar.Start();
            Task.Run(Luister);
        }

        public void Stop()
        {
            // Closing also flushes connections the game already dropped; their streams are gone.
            if (_luisteraar.IsListening)
                try { _luisteraar.Close(); } catch (ObjectDisposedException) { }
        }

        private async Task Luister()
        {
            while (_luisteraar.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _luisteraar.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Beantwoord(ctx));
            }
        }

        private void Noteer(string regel)
        {
            regel = regel.Replace('\r', ' ').Replace('\n', ' ');
            lock (_verzoeken) _verzoeken.Add(regel);
            lock (Console.Out) { Console.Out.WriteLine(regel); Console.Out.Flush(); }
        }

        private async Task Beantwoord(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            try
            {
                string body = "";
                if (req.HasEntityBody)
                    using (var lezer = new StreamReader(req.InputStream, Encoding.UTF8)) body = await lezer.ReadToEndAsync();
                Noteer(req.HttpMethod + " " + req.RawUrl + (body.Length > 0 ? " " + body : ""));

                string pad = req.RawUrl.Split('?')[0];
                if (req.IsWebSocketRequest)
                {
                    string bestand = Zoek("WS", pad, out _);
                    if (bestand != null) { await Socket(ctx, pad, bestand); return; }
                }

                string gevonden = Zoek(req.HttpMethod, pad, out int status);
                byte[] antwoord;
                if (pad == "/api/health")
                {
                    res.ContentType = "application/json";
                    antwoord = Encoding.UTF8.GetBytes("{\"status\":\"ok\"}");
                }
                else if (gevonden != null && File.Exists(gevonden))
                {
                    res.StatusCode = status;
                    res.ContentType = gevonden.EndsWith(".json") ? "application/json" : "application/octet-stream";
                    antwoord = File.ReadAllBytes(gevonden);
                }
                else
                {
                    res.StatusCode = 404;
                    res.ContentType = "application/json";
                    antwoord = Encoding.UTF8.GetBytes("{\"detail\":\"geen route voor " + req.HttpMethod + " " + pad.Replace("\"", "") + "\"}");
                }
                res.ContentLength64 = antwoord.Length;
                await res.OutputStream.WriteAsync(antwoord);
                res.Close();
            }
            catch (Exception)
            {
                // The client went away or the server stopped mid-answer.
                try { res.Abort(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// The data file for a request: the first line of routes.txt ("METHOD /path/pattern file",
        /// "#" starts a comment) whose method matches and whose pattern has the same segments, a
        /// "*" segment standing for any one segment. Null when no line matches. A fourth field is
        /// the answer's HTTP status (e.g. 401 or 409), else 200.
        /// </summary>
        private string Zoek(string methode, string pad, out int status)
        {
            status = 200;
            string[] delen = pad.Split('/');
            foreach (string ruw in File.ReadAllLines(Path.Combine(DataMap, "routes.txt")))
            {
                string regel = ruw.Split('#')[0].Trim();
                string[] r = regel.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (r.Length < 3 || r.Length > 4 || r[0] != methode) continue;
                string[] patroon = r[1].Split('/');
                if (patroon.Length != delen.Length) continue;
                bool past = true;
                for (int i = 0; i < delen.Length && past; i++)
                    past = patroon[i] == "*" || patroon[i] == delen[i];
                if (!past) continue;
                if (r.Length == 4) status = int.Parse(r[3]);
                return Path.Combine(DataMap, r[2]);
            }
            return null;
        }

        /// <summary>
        /// A WebSocket route: every text message received is printed like a request ("WS path
        /// message") and answered with the route's file, read afresh each time.
        /// </summary>
        private async Task Socket(HttpListenerContext ctx, string pad, string bestand)
        {
            WebSocket ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            var buffer = new byte[8192];
            var bericht = new MemoryStream();
            try
            {
                while (ws.State == WebSocketState.Open && _luisteraar.IsListening)
                {
                    WebSocketReceiveResult ontvangen = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    if (ontvangen.MessageType == WebSocketMessageType.Close)
                    {
                        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    bericht.Write(buffer, 0, ontvangen.Count);
                    if (!ontvangen.EndOfMessage) continue;
                    Noteer("WS " + pad + " " + Encoding.UTF8.GetString(bericht.ToArray()));
                    bericht.SetLength(0);
                    if (ontvangen.MessageType != WebSocketMessageType.Text) continue;
                    byte[] antwoord = File.ReadAllBytes(bestand);
                    await ws.SendAsync(antwoord, WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // The client dropped the connection or the server stopped.
            }
            finally { ws.Dispose(); }
        }
    }
}
