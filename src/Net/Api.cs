/*
 * Chooses a base server for the game's HTTP API and sends JSON requests to it from Unity
 * coroutines. The caller runs KiesServer(klaar) first: a server forced on the command line or in
 * the environment wins, otherwise the home server is probed and the public server is the fallback.
 * An Api built on that string keeps the bearer token in PlayerPrefs, keyed per server, or in
 * memory in tour mode. Get and Post return IEnumerators that do nothing until started as
 * coroutines, then call exactly one of klaar or fout.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using VeltaVan.Ui;

namespace VeltaVan.Net
{
    public sealed class Api
    {
        public const string ThuisServer = "http://192.168.99.127:8020";

        public const string PubliekeServer = "https://api.veltavan.example";
        /// <summary>
        /// Equal to ThuisServer, so IsEigenServer and the token key treat a default-configured Api
        /// as the home server.
        /// </summary>
        public const string StandaardServer = ThuisServer;

        public const string UpdateFeed = "https://updates.veltavan.example";

        /// <summary>
        /// KiesServer waits at most this long for the health reply, even though the request's own
        /// timeout is 3 seconds; a slower home server loses to the public one.
        /// </summary>
        public const float ThuisProefSeconden = 1.5f;

        public string Server { get; private set; }

        private string _tourToken = "";
        /// <summary>
        /// Both own servers map to one key, "token@" plus ThuisServer, so a login made on either is
        /// reused on the other; any other server gets a key of its own.
        /// </summary>
        private string TokenSleutel => "token@" + (IsEigenServer(Server) ? ThuisServer : Server);

        public static bool IsEigenServer(string server)
        {
            // Trailing slashes are trimmed so that a server written with a final "/" still matches
            // the constants.
            string s = (server ?? "").TrimEnd('/');
            return s == ThuisServer || s == PubliekeServer;
        }

        public static string Soort(string server)
        {
            string s = (server ?? "").TrimEnd('/');
            if (s == ThuisServer)    return Taal.T("server_thuis");
            if (s == PubliekeServer) return Taal.T("server_online");
            return s.Replace("https://", "").Replace("http://", "");
        }

        public string ServerSoort => Soort(Server);

        public void ZetServer(string server) { Server = (server ?? "").TrimEnd('/'); }

        public string Token
        {
            // In tour mode the token lives only in this instance and starts empty; otherwise every
            // read goes to PlayerPrefs under the current Server's key, so ZetServer also switches
            // which token is used.
            get => Tour ? _tourToken : PlayerPrefs.GetString(TokenSleutel, "");
            // Null is stored as an empty string, and Save writes PlayerPrefs out immediately
            // instead of waiting for a later flush.
            set { if (Tour) _tourToken = value ?? ""; else { PlayerPrefs.SetString(TokenSleutel, value ?? ""); PlayerPrefs.Save(); } }
        }

        /// <summary>
        /// Unlike ZetServer, this does not guard against null, so server must be non-null.
        /// </summary>
        public Api(string server) { Server = server.TrimEnd('/'); }

        public static string VastGekozen()
        {
            // A "-server" argument with a non-blank value wins over the VELTAVAN_SERVER variable;
            // null means nothing was forced.
            string[] a = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(a, "-server");
            // A "-server" that is the last argument, or is followed by a blank value, is ignored,
            // and the variable is checked instead.
            if (i >= 0 && i + 1 < a.Length && !string.IsNullOrWhiteSpace(a[i + 1]))
                return a[i + 1].TrimEnd('/');
            string env = Environment.GetEnvironmentVariable("VELTAVAN_SERVER");
            return string.IsNullOrWhiteSpace(env) ? null : env.Trim().TrimEnd('/');
        }

        /// <summary>
        /// The synchronous form never probes the network and falls back to the home server.
        /// </summary>
        public static string KiesServer() => VastGekozen() ?? ThuisServer;

        public static IEnumerator KiesServer(Action<string> klaar)
        {
            string vast = VastGekozen();
            // A forced server skips the probe entirely; either branch calls klaar once.
            if (vast != null) { klaar(vast); yield break; }

            using (var gezond = UnityWebRequest.Get(ThuisServer + "/api/health"))
            {
                gezond.timeout = 3;
                var taak = gezond.SendWebRequest();
                // realtimeSinceStartup is not scaled by Time.timeScale, so the 1.5 second window
                // holds even while the game is paused.
                float einde = Time.realtimeSinceStartup + ThuisProefSeconden;
                while (!taak.isDone && Time.realtimeSinceStartup < einde)
                    yield return null;
                // The home server is chosen only if the request finished inside the window,
                // succeeded, and returned a body that IsGezond accepts.
                bool thuis = taak.isDone && gezond.result == UnityWebRequest.Result.Success
                             && IsGezond(gezond.downloadHandler.text);
                // A probe still in flight is aborted before the using block disposes it.
                if (!taak.isDone) gezond.Abort();
                klaar(thuis ? ThuisServer : PubliekeServer);
            }
        }

        public static bool IsGezond(string json)
        {
            // This is a substring test, not a parse: {"status":"ok"} passes, and so does any body
            // containing the quoted word.
            return !string.IsNullOrEmpty(json) && json.Contains("\"ok\"");
        }

        public IEnumerator Get<T>(string pad, Action<T> klaar, Action<long, string> fout)
            => Verstuur(UnityWebRequest.kHttpVerbGET, pad, null, klaar, fout);

        public IEnumerator Post<T>(string pad, object body, Action<T> klaar, Action<long, string> fout)
            => Verstuur(UnityWebRequest.kHttpVerbPOST, pad, body, klaar, fout);

        public IEnumerator Post<T>(string pad, object body, Action<T> klaar, Action<long, string> fout, int timeout)
            => Verstuur(UnityWebRequest.kHttpVerbPOST, pad, body, klaar, fout, timeout);

        /// <summary>
        /// The URL is Server plus pad, and Server never ends in "/", so pad should begin with one.
        /// The default timeout is 10 seconds.
        /// </summary>
        private IEnumerator Verstuur<T>(string methode, string pad, object body,
                                        Action<T> klaar, Action<long, string> fout, int timeout = 10)
        {
            using (var req = new UnityWebRequest(Server + pad, methode))
            {
                req.downloadHandler = new DownloadHandlerBuffer();
                req.timeout = timeout;

                if (body != null)
                {
                    req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(body)));
                    req.SetRequestHeader("Content-Type", "application/json");
                }
                else if (methode == UnityWebRequest.kHttpVerbPOST)
                {
                    // A POST without a body still gets an empty upload handler but no Content-Type
                    // header.
                    req.uploadHandler = new UploadHandlerRaw(Array.Empty<byte>());
                }

                req.SetRequestHeader("Accept-Language", Taal.Huidig);
                // Each device header is sent only when its value is non-empty, so platforms that
                // PlatformVan does not map send no X-Platform.
                if (DitApparaat.Platform.Length > 0)
                    req.SetRequestHeader("X-Platform", DitApparaat.Platform);
                if (DitApparaat.Naam.Length > 0)
                    req.SetRequestHeader("X-Apparaat", DitApparaat.Naam);

                if (!string.IsNullOrEmpty(Token))
                    req.SetRequestHeader("Authorization", "Bearer " + Token);

                yield return req.SendWebRequest();

                if (req.result == UnityWebRequest.Result.Success)
                {
                    string tekst = req.downloadHandler.text;
                    // An empty or whitespace body counts as success and yields default(T), which
                    // is null for class types.
                    if (string.IsNullOrWhiteSpace(tekst))
                    {
                        klaar(default);
                    }
                    else if (tekst.Length < 200_000)
                    {
                        // Bodies under 200,000 characters are parsed on the main thread. An
                        // ArgumentException from malformed JSON goes to fout with the HTTP code
                        // and the no-connection text.
                        bool gelukt = true;
                        T waarde = default;
                        try { waarde = JsonUtility.FromJson<T>(tekst); }
                        catch (ArgumentException) { gelukt = false; }
                        if (gelukt) klaar(waarde);
                        else fout(req.responseCode, Taal.T("geen_verbinding"));
                    }
                    else
                    {
                        // Larger bodies are parsed on a thread-pool task while the coroutine
                        // checks it once per frame. A faulted task is reported the same way as a
                        // failed parse.
                        string kopie = tekst;
                        var werk = Task.Run(() => JsonUtility.FromJson<T>(kopie));
                        while (!werk.IsCompleted) yield return null;
                        if (werk.IsFaulted) fout(req.responseCode, Taal.T("geen_verbinding"));
                        else klaar(werk.Result);
                    }
                }
                else if (req.result == UnityWebRequest.Result.ConnectionError)
                {
                    // A transport failure has no HTTP response, so 0 is passed as the code.
                    fout(0, Taal.T("geen_verbinding"));
                }
                else
                {
                    // Any other failure carries the server's own message when it can be extracted.
                    fout(req.responseCode, Foutmelding(req.downloadHandler.text, req.responseCode));
                }
            }
        }

        public static string Foutmelding(string json, long code)
        {
            try
            {
                var f = JsonUtility.FromJson<Fout>(json);
                // The server's "detail" field is preferred. If it is missing, empty, or the body
                // will not parse, the localized "fout_code" text with the status code is returned.
                if (!string.IsNullOrEmpty(f?.detail)) return f.detail;
            }
            catch (ArgumentException) { }
            return Taal.T("fout_code", code);
        }

        /// <summary>
        /// Read once per process; "-fotos" or "-kaartfoto" switches on tour mode for every Api instance.
        /// </summary>
        private static readonly bool Tour = Array.IndexOf(Environment.GetCommandLineArgs(), "-fotos") >= 0 || Array.IndexOf(Environment.GetCommandLineArgs(), "-kaartfoto") >= 0;
    }
}
