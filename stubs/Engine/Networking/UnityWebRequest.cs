// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest: real HTTP on HttpClient in the background, completion
// seen on the main thread at the start of a frame. With STANDIN_SERVER set, every request to a host other than a loopback
// one goes to that server (path and query kept, the named host in X-Original-Host); without it only loopback hosts are reached.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SendWebRequest builds the HttpRequestMessage on the calling thread and a Task streams the
    /// response into the download handler, filling the _transport fields and setting _transportDone
    /// last. On the main thread WebRequestPump calls Complete, which copies those fields to the
    /// public properties and lets the handler post-process, then Finish raises the operation's
    /// completion. Results therefore show at the earliest at the next frame start, never inside
    /// SendWebRequest, even when the request fails at once.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        /// <summary>
        /// This client neither stores nor sends cookies by itself, whereas Unity keeps a cookie
        /// cache across requests.
        /// </summary>
        private static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,
            UseCookies = false,
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32,
            AutomaticDecompression = DecompressionMethods.All,
        })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan,
        };

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private UnityWebRequestAsyncOperation _operation;
        private CancellationTokenSource _cts;
        private Task _worker;
        private bool _sent;
        private bool _workOpen;

        // Written by the worker; read on the main thread once _transportDone is set.
        private volatile bool _transportDone;
        private Result _transportResult;
        private string _transportError;
        private int _status;
        private string _reason;
        private Dictionary<string, string> _workerHeaders;
        private long _received;
        private long _expected = -1;
        private long _uploaded;
        private long _uploadLength;

        public UnityWebRequest() { }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri) : this(uri?.AbsoluteUri) { }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(Uri uri, string method) : this(uri?.AbsoluteUri, method) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri?.AbsoluteUri, method, downloadHandler, uploadHandler) { }

        public string url { get; set; }

        public Uri uri
        {
            get => new Uri(url);
            set => url = value?.AbsoluteUri;
        }

        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isModifiable => !_sent;

        public ulong downloadedBytes => (ulong)Math.Max(0, Interlocked.Read(ref _received));
        public ulong uploadedBytes => (ulong)Math.Max(0, Interlocked.Read(ref _uploaded));

        public float downloadProgress
        {
            get
            {
                if (downloadHandler == null) return -1f;
                if (isDone) return 1f;
                long expected = Interlocked.Read(ref _expected);
                return expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref _received) / expected) : 0f;
            }
        }

        public float uploadProgress
        {
            get
            {
                if (uploadHandler == null) return -1f;
                if (isDone) return 1f;
                return _uploadLength > 0 ? (float)Interlocked.Read(ref _uploaded) / _uploadLength : 0f;
            }
        }

        // ------------------------------------------------------------ factories

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri?.AbsoluteUri);

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Delete(Uri uri) => Delete(uri?.AbsoluteUri);

        public static UnityWebRequest Put(string uri, byte[] bodyData)
            => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        public static UnityWebRequest Put(string uri, string bodyData)
            => Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData ?? ""));

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var upload = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : System.Text.Encoding.UTF8.GetBytes(postData))
            {
                contentType = contentType,
            };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var upload = new UploadHandlerRaw(formData?.data);
            if (formData != null && formData.headers.TryGetValue("Content-Type", out var contentType))
                upload.contentType = contentType;
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static string EscapeURL(string s) => s == null ? null : WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => s == null ? null : WebUtility.UrlDecode(s);

        // ------------------------------------------------------------ headers

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with an empty name.");
            if (value == null) throw new ArgumentException("Cannot set a request header to null.");
            if (_sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered.");
            _requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => _requestHeaders.TryGetValue(name, out var v) ? v : "";

        public string GetResponseHeader(string name)
            => _responseHeaders != null && _responseHeaders.TryGetValue(name, out var v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders()
            => _responseHeaders == null ? null : new Dictionary<string, string>(_responseHeaders, StringComparer.OrdinalIgnoreCase);

        // ------------------------------------------------------------ sending

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            _sent = true;
            _operation = new UnityWebRequestAsyncOperation(this);
            // Each BeginWork here is matched by at most one EndWork, in Finish, which _workOpen
            // guards whether the request completes or is aborted.
            Player.BeginWork();
            _workOpen = true;
            // Registered before BuildMessage so that an immediate FailNow is still picked up by
            // the pump.
            WebRequestPump.Add(this);

            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e)
            {
                FailNow(Result.ConnectionError, e.Message);
                return _operation;
            }
            if (message == null) return _operation;

            _cts = new CancellationTokenSource();
            // timeout is in seconds and the shared client has none of its own, so this token is
            // the only limit; 0 or less means no limit.
            if (timeout > 0) _cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            var handler = downloadHandler;
            var token = _cts.Token;
            _worker = Task.Run(() => TransferAsync(message, handler, token));
            return _operation;
        }

        private void FailNow(Result kind, string message)
        {
            _transportResult = kind;
            _transportError = message;
            _transportDone = true;
        }

        // Works out where the request really goes; null when it fails at once (no server may be reached).
        private HttpRequestMessage BuildMessage()
        {
            string raw = url ?? "";
            if (!raw.Contains("://")) raw = "http://" + raw;
            if (!Uri.TryCreate(raw, UriKind.Absolute, out var named) || string.IsNullOrEmpty(named.Host))
            {
                FailNow(Result.ConnectionError, "Cannot resolve destination host");
                return null;
            }

            Uri target = named;
            string server = Environment.GetEnvironmentVariable("STANDIN_SERVER");
            bool redirected = false;
            // A loopback host is this machine already (a local service such as the exporter): it is reached as named.
            if (!string.IsNullOrWhiteSpace(server) && !named.IsLoopback)
            {
                server = server.Trim();
                if (!server.Contains("://")) server = "http://" + server;
                var baseUri = new Uri(server.TrimEnd('/') + "/");
                target = new Uri(baseUri, named.PathAndQuery.TrimStart('/'));
                redirected = true;
            }
            else if (!named.IsLoopback)
            {
                FailNow(Result.ConnectionError, "Cannot resolve destination host");
                return null;
            }

            var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method.ToUpperInvariant()), target);
            if (redirected) message.Headers.TryAddWithoutValidation("X-Original-Host", named.Host);
            message.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer (stand-in UnityWebRequest)");

            if (uploadHandler != null)
            {
                byte[] body = uploadHandler.data ?? Array.Empty<byte>();
                _uploadLength = body.Length;
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }

            // Headers set by SetRequestHeader replace the defaults added above, Content-Type and
            // User-Agent included; content headers go on the body and are dropped when there is no
            // upload handler.
            foreach (var kv in _requestHeaders)
            {
                if (IsContentHeader(kv.Key))
                {
                    if (message.Content == null) continue;
                    message.Content.Headers.Remove(kv.Key);
                    message.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
                else
                {
                    message.Headers.Remove(kv.Key);
                    message.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
            }
            return message;
        }

        private static bool IsContentHeader(string name)
            => name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)
               || name.Equals("Expires", StringComparison.OrdinalIgnoreCase)
               || name.Equals("Last-Modified", StringComparison.OrdinalIgnoreCase)
               || name.Equals("Allow", StringComparison.OrdinalIgnoreCase);

        private async Task TransferAsync(HttpRequestMessage message, DownloadHandler handler, CancellationToken token)
        {
            try
            {
                using (message)
                using (var response = await s_client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    Interlocked.Exchange(ref _uploaded, _uploadLength);
                    _status = (int)response.StatusCode;
                    _reason = response.ReasonPhrase;
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    _workerHeaders = headers;
                    Interlocked.Exchange(ref _expected, response.Content.Headers.ContentLength ?? -1);

                    using (var body = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                    {
                        Feed(handler, h => h.Begin(response.Content.Headers.ContentLength ?? -1));
                        var buffer = new byte[81920];
                        int n;
                        while ((n = await body.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                        {
                            Feed(handler, h => h.Receive(buffer, n));
                            Interlocked.Add(ref _received, n);
                        }
                    }
                    Feed(handler, h => h.End());
                    _transportResult = _status >= 400 ? Result.ProtocolError : Result.Success;
                }
            }
            catch (OperationCanceledException)
            {
                // Abort cancels this same token, so an aborted request also lands here as a
                // timeout; Abort then sets result and error itself and Complete never runs.
                CloseHandler(handler);
                _transportResult = Result.ConnectionError;
                _transportError = "Request timeout";
            }
            catch (HttpRequestException e)
            {
                CloseHandler(handler);
                _transportResult = Result.ConnectionError;
                _transportError = DescribeConnectionError(e);
            }
            catch (HandlerFailure e)
            {
                CloseHandler(handler);
                _transportResult = Result.DataProcessingError;
                _transportError = "Data Processing Error, see Download Handler error";
                handler.error = e.Message;
            }
            catch (Exception e)
            {
                CloseHandler(handler);
                _transportResult = Result.ConnectionError;
                _transportError = e.Message;
            }
            finally
            {
                _transportDone = true;
            }
        }

        private sealed class HandlerFailure : Exception
        {
            public HandlerFailure(Exception inner) : base(inner.Message, inner) { }
        }

        // Runs a download handler step; its own failures (a file that can't be written) are data-processing errors.
        private static void Feed(DownloadHandler handler, Action<DownloadHandler> step)
        {
            if (handler == null) return;
            try { step(handler); }
            catch (Exception e) { throw new HandlerFailure(e); }
        }

        private static void CloseHandler(DownloadHandler handler)
        {
            try { handler?.End(); } catch (Exception) { }
        }

        private static string DescribeConnectionError(HttpRequestException e)
        {
            switch (e.HttpRequestError)
            {
                case HttpRequestError.NameResolutionError: return "Cannot resolve destination host";
                case HttpRequestError.ConnectionError: return "Cannot connect to destination host";
                case HttpRequestError.SecureConnectionError: return "Unable to complete SSL connection";
            }
            if (e.InnerException is SocketException) return "Cannot connect to destination host";
            return e.Message;
        }

        // ------------------------------------------------------------ completion (main thread)

        internal bool TransportDone => _transportDone;

        internal void Complete()
        {
            if (isDone) return;
            _responseHeaders = _workerHeaders;
            responseCode = _status;
            result = _transportResult;
            error = _transportError;

            // A 404 with no reason phrase gives "HTTP/1.1 404 Not Found"; a status missing from
            // ReasonFor ends after the number and a space.
            if (result == Result.ProtocolError)
                error = $"HTTP/1.1 {_status} {(string.IsNullOrEmpty(_reason) ? ReasonFor(_status) : _reason)}";

            // Only a response that arrived is post-processed; a ProtocolError passes false, so the
            // texture handler skips decoding an error body, and any error text the handler returns
            // turns the result into DataProcessingError.
            if (downloadHandler != null && (result == Result.Success || result == Result.ProtocolError))
            {
                string handlerError = null;
                try { handlerError = downloadHandler.Complete(result == Result.Success); }
                catch (Exception e) { handlerError = e.Message; }
                if (handlerError != null)
                {
                    downloadHandler.error = handlerError;
                    result = Result.DataProcessingError;
                    error = "Data Processing Error, see Download Handler error";
                }
            }
            Finish();
        }

        private void Finish()
        {
            if (downloadHandler != null) downloadHandler.isDone = true;
            isDone = true;
            if (_workOpen)
            {
                _workOpen = false;
                Player.EndWork();
            }
            _operation?.NotifyDone();
        }

        private static string ReasonFor(int status)
        {
            switch (status)
            {
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 409: return "Conflict";
                case 413: return "Payload Too Large";
                case 415: return "Unsupported Media Type";
                case 422: return "Unprocessable Entity";
                case 429: return "Too Many Requests";
                case 500: return "Internal Server Error";
                case 502: return "Bad Gateway";
                case 503: return "Service Unavailable";
                case 504: return "Gateway Timeout";
                default: return "";
            }
        }

        public void Abort()
        {
            if (!_sent || isDone) return;
            WebRequestPump.Remove(this);
            try
            {
                _cts?.Cancel();
                // Waits up to five seconds for the worker so the handler's Abort normally runs
                // after its last Receive.
                _worker?.Wait(5000);
            }
            catch (AggregateException) { }
            downloadHandler?.Abort();
            result = Result.ConnectionError;
            error = "Request aborted";
            responseCode = _status;
            Finish();
        }

        public void Dispose()
        {
            if (_sent && !isDone) Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            _cts?.Dispose();
            _cts = null;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public override bool isDone => webRequest.isDone;
        public override float progress => webRequest.isDone ? 1f : Mathf.Clamp01(webRequest.downloadProgress);

        internal void NotifyDone() => InvokeCompleted();
    }

    // Completes finished requests on the main thread at the start of each frame.
    [StandInModule]
    internal static class WebRequestPump
    {
        private static readonly List<UnityWebRequest> s_inFlight = new List<UnityWebRequest>();

        public static void Install()
        {
            Player.FrameStart -= Pump;
            Player.FrameStart += Pump;
        }

        internal static void Add(UnityWebRequest request) => s_inFlight.Add(request);
        internal static void Remove(UnityWebRequest request) => s_inFlight.Remove(request);

        private static void Pump()
        {
            if (s_inFlight.Count == 0) return;
            var done = s_inFlight.FindAll(r => r.TransportDone);
            foreach (var request in done)
            {
                s_inFlight.Remove(request);
                request.Complete();
            }
        }
    }
}
