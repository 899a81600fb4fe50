// Stand-in for the Unity engine: UnityWebRequest and its handlers over HttpClient (real HTTP, real
// timeouts). SendWebRequest runs the call on a worker; its operation's isDone flips when it ends
// and a coroutine waiting on it resumes in the player loop.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient _http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly HttpRequestMessage _vraag;
        readonly CancellationTokenSource _stop = new CancellationTokenSource();
        UnityWebRequestAsyncOperation _op;
        string _soortInhoud;
        long _ontvangen, _lengte = -1;
        volatile bool _afgebroken;

        public UnityWebRequest(string url, string method)
        {
            _vraag = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        // Form-style escaping, as the engine does: a space becomes '+'.
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public bool isDone => _op != null && _op.isDone;
        public float downloadProgress => isDone ? 1f : _lengte > 0 ? (float)Interlocked.Read(ref _ontvangen) / _lengte : 0f;

        public void SetRequestHeader(string name, string value)
        {
            if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase)) _soortInhoud = value;
            else _vraag.Headers.TryAddWithoutValidation(name, value);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its original purpose is finished");
            _op = new UnityWebRequestAsyncOperation();
            if (uploadHandler != null)
            {
                _vraag.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                if (_soortInhoud != null) _vraag.Content.Headers.TryAddWithoutValidation("Content-Type", _soortInhoud);
            }
            if (timeout > 0) _stop.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(Voer);
            return _op;
        }

        async Task Voer()
        {
            bool begonnen = false;
            try
            {
                using var antwoord = await _http.SendAsync(_vraag, HttpCompletionOption.ResponseHeadersRead, _stop.Token);
                responseCode = (long)antwoord.StatusCode;
                _lengte = antwoord.Content.Headers.ContentLength ?? -1;
                downloadHandler?.Begin();
                begonnen = true;
                using (var stroom = await antwoord.Content.ReadAsStreamAsync(_stop.Token))
                {
                    var buf = new byte[81920];
                    int n;
                    while ((n = await stroom.ReadAsync(buf, 0, buf.Length, _stop.Token)) > 0)
                    {
                        downloadHandler?.Write(buf, n);
                        Interlocked.Add(ref _ontvangen, n);
                    }
                }
                downloadHandler?.End(false);
                result = responseCode >= 400 ? Result.ProtocolError : Result.Success;
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is IOException)
            {
                if (begonnen) downloadHandler?.End(_afgebroken);
                responseCode = 0;
                result = Result.ConnectionError;
            }
            catch (Exception)
            {
                if (begonnen) downloadHandler?.End(false);
                result = Result.DataProcessingError;
            }
            finally
            {
                _op._klaar = true;
            }
        }

        public void Abort()
        {
            if (_op == null || _op.isDone) return;
            _afgebroken = true;
            _stop.Cancel();
        }

        /// <summary>
        /// Dispose here aborts and frees only the request message and leaves uploadHandler and
        /// downloadHandler undisposed, unlike Unity, which by default disposes both handlers along
        /// with the request.
        /// </summary>
        public void Dispose()
        {
            Abort();
            _vraag.Dispose();
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, where it releases the handler's native
        /// buffer.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        public virtual byte[] data => null;
        public virtual string text => data == null ? null : Encoding.UTF8.GetString(data);

        internal virtual void Begin() { }
        internal virtual void Write(byte[] buf, int n) { }
        internal virtual void End(bool aborted) { }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream _buf = new MemoryStream();

        public DownloadHandlerBuffer() { }

        public override byte[] data { get { lock (_buf) return _buf.ToArray(); } }
        internal override void Write(byte[] buf, int n) { lock (_buf) _buf.Write(buf, 0, n); }
    }

    // Streams the body into a file; an aborted download leaves no file when removeFileOnAbort is set.
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string _pad;
        FileStream _bestand;

        public DownloadHandlerFile(string path) { _pad = path; }

        public bool removeFileOnAbort { get; set; }

        internal override void Begin()
        {
            string map = Path.GetDirectoryName(Path.GetFullPath(_pad));
            if (!string.IsNullOrEmpty(map)) Directory.CreateDirectory(map);
            _bestand = new FileStream(_pad, FileMode.Create, FileAccess.Write);
        }

        internal override void Write(byte[] buf, int n) => _bestand.Write(buf, 0, n);

        internal override void End(bool aborted)
        {
            _bestand?.Dispose();
            _bestand = null;
            if (aborted && removeFileOnAbort) File.Delete(_pad);
        }

        public override string text => null;
    }
}
