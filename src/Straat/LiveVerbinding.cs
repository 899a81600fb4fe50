/*
 * Keeps a WebSocket to the server's live endpoint running on a background task and reconnects it
 * with growing waits. Start builds the address and launches Lus, which connects with a bearer
 * token and then runs Zenden and Ontvangen side by side on one socket until it closes or fails.
 * The game thread only calls Meld, which overwrites one pending outgoing string, and Volgende,
 * which drains the queue that Ontvangen fills. Three failed connects in a row set Opgegeven and
 * end the loop, and Dispose cancels every wait.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VeltaVan.Straat
{
    /// <summary>Eén WebSocket naar de server voor wie er om je heen loopt.
    /// Binnenkomende berichten gaan in een wachtrij; van wat we zelf melden gaat
    /// alleen het laatste eruit.</summary>
    public sealed class LiveVerbinding : IDisposable
    {
        /// <summary>
        /// Only the latest report survives. If Meld runs twice before Zenden's next 50 ms poll, the
        /// first string is never sent.
        /// </summary>
        volatile string _uit;
        volatile bool _open;
        /// <summary>
        /// Counts attempts in a row that never got open. It is reset on each successful connect.
        /// </summary>
        int _mislukt;
        readonly ConcurrentQueue<string> _in = new ConcurrentQueue<string>();
        readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public bool Open => _open;

        /// <summary>Drie keer op rij niet verbonden gekregen — dan proberen we
        /// 't niet meer.</summary>
        public bool Opgegeven { get; private set; }

        public static string Adres(string server)
        {
            var s = (server ?? "").TrimEnd('/');
            if (s.StartsWith("https://")) s = "wss://" + s.Substring(8);
            else if (s.StartsWith("http://")) s = "ws://" + s.Substring(7);
            return s + "/api/straat/live";
        }

        public void Start(string server, string token)
        {
            string adres = Adres(server);
            Task.Run(() => Lus(adres, token));
        }

        public void Meld(string json) => _uit = json;

        public bool Volgende(out string bericht) => _in.TryDequeue(out bericht);

        async Task Lus(string adres, string token)
        {
            // Seconds before the next attempt: 2, 4, 8, 16, then 30 each time. It goes back to 2
            // after a connect.
            int wacht = 2;
            while (!_stop.IsCancellationRequested)
            {
                // A fresh socket is made for each attempt because a ClientWebSocket can connect
                // only once. It is disposed at the end of each pass.
                using var ws = new ClientWebSocket();
                try
                {
                    ws.Options.SetRequestHeader("Authorization", "Bearer " + token);
                    ws.Options.KeepAliveInterval = TimeSpan.FromSeconds(20);
                    // Linked so that either Dispose or the 8-second limit aborts the connect.
                    using (var tijd = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token))
                    {
                        tijd.CancelAfter(TimeSpan.FromSeconds(8));
                        await ws.ConnectAsync(new Uri(adres), tijd.Token);
                    }
                    _open = true;
                    _mislukt = 0;
                    wacht = 2;
                    // Zenden is not awaited yet, so sending and receiving overlap. Once receiving
                    // stops, the sender also leaves its loop because the socket is no longer Open.
                    var zender = Zenden(ws);
                    await Ontvangen(ws);
                    await zender;
                }
                catch (Exception)
                {
                    // De lus hieronder probeert het opnieuw.
                }
                // A pass that had been open is not a failure, so only failures back to back count.
                // Fail, fail, fail makes _mislukt 3 and stops for good.
                bool was = _open;
                _open = false;
                if (_stop.IsCancellationRequested) break;
                if (!was && ++_mislukt >= 3) { Opgegeven = true; break; }
                try { await Task.Delay(TimeSpan.FromSeconds(wacht), _stop.Token); }
                catch (TaskCanceledException) { break; }
                wacht = Math.Min(30, wacht * 2);
            }
        }

        async Task Ontvangen(ClientWebSocket ws)
        {
            var buffer = new byte[16 * 1024];
            var deel = new StringBuilder();
            // The decoder keeps state between parts, so a UTF-8 character split over two 16 KiB
            // chunks still decodes. tekens is sized for a full buffer.
            var decoder = Encoding.UTF8.GetDecoder();
            var tekens = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            while (ws.State == WebSocketState.Open && !_stop.IsCancellationRequested)
            {
                var r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), _stop.Token);
                if (r.MessageType == WebSocketMessageType.Close) break;
                int aantal = decoder.GetChars(buffer, 0, r.Count, tekens, 0, r.EndOfMessage);
                deel.Append(tekens, 0, aantal);
                if (r.EndOfMessage)
                {
                    // Only whole messages are queued; parts without EndOfMessage wait in deel.
                    // After each enqueue the oldest are dropped until 50 remain.
                    _in.Enqueue(deel.ToString());
                    deel.Clear();
                    // Loopt het spel vast, dan loopt dit tot duizenden berichten op.
                    while (_in.Count > 50) _in.TryDequeue(out _);
                }
            }
        }

        async Task Zenden(ClientWebSocket ws)
        {
            while (ws.State == WebSocketState.Open && !_stop.IsCancellationRequested)
            {
                var uit = _uit;
                if (uit != null)
                {
                    _uit = null;
                    var bytes = Encoding.UTF8.GetBytes(uit);
                    await ws.SendAsync(new ArraySegment<byte>(bytes),
                        WebSocketMessageType.Text, true, _stop.Token);
                }
                await Task.Delay(50, _stop.Token);
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
            _open = false;
        }
    }
}
