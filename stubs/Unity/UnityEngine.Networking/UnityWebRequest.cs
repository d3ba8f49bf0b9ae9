// Stand-in for UnityEngine.Networking.UnityWebRequest and its handlers: the request runs over
// System.Net.Http.HttpClient (any verb, PATCH included) or reads the local file of a file:// URL, on a
// thread pool thread counted with Player.BeginWork; its result is applied inside a frame with
// Player.EndWork, so coroutines that yield the operation resume and `completed` runs in a frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request here times out after 100 seconds with the error "Request timeout". Unity's
        /// UnityWebRequest has a timeout property that defaults to 0, meaning no timeout, and this
        /// stub has no such property.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32,
            UseCookies = false,
            UseProxy = false,
            AutomaticDecompression = System.Net.DecompressionMethods.All
        }) { Timeout = TimeSpan.FromSeconds(100) };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        /// <summary>A GET with a DownloadHandlerBuffer.</summary>
        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            requestHeaders[name] = value;
        }

        /// <summary>The headers of the response (keys in any case), or null when no response came.</summary>
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            operation = new UnityWebRequestAsyncOperation(this);
            string target = url, verb = string.IsNullOrEmpty(method) ? "GET" : method.ToUpperInvariant();
            byte[] body = uploadHandler?.data;
            string bodyType = uploadHandler?.contentType;
            var headers = requestHeaders.ToList();
            Player.BeginWork();
            Task.Run(async () =>
            {
                Result result;
                try { result = await Run(target, verb, body, bodyType, headers); }
                catch (Exception e) { result = new Result { error = e.Message, network = true }; }
                Player.EndWork(() =>
                {
                    Apply(result);
                    operation.Complete();
                });
            });
            return operation;
        }

        sealed class Result
        {
            public long code;
            public string error;
            public bool network;
            public byte[] data;
            public Dictionary<string, string> headers;
        }

        static async Task<Result> Run(string target, string verb, byte[] body, string bodyType, List<KeyValuePair<string, string>> headers)
        {
            if (!Uri.TryCreate(target, UriKind.Absolute, out Uri uri))
                return new Result { error = "Malformed URL", network = true };
            if (uri.IsFile) return ReadFile(uri);

            using var message = new HttpRequestMessage(new HttpMethod(verb), uri);
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", bodyType ?? "application/octet-stream");
            }
            foreach (var h in headers)
            {
                if (message.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                if (message.Content == null) continue; // a content header without a body is not sent
                message.Content.Headers.Remove(h.Key);
                message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            try
            {
                using HttpResponseMessage response = await client.SendAsync(message);
                var result = new Result { code = (int)response.StatusCode, headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
                foreach (var h in response.Headers.Concat(response.Content.Headers))
                    result.headers[h.Key] = string.Join(", ", h.Value);
                result.data = await response.Content.ReadAsByteArrayAsync();
                if (result.code >= 400) result.error = $"HTTP/{response.Version.Major}.{response.Version.Minor} {result.code} {response.ReasonPhrase}".TrimEnd();
                return result;
            }
            catch (OperationCanceledException) { return new Result { error = "Request timeout", network = true }; }
            catch (HttpRequestException e)
            {
                var socket = e.InnerException as SocketException;
                string text = socket?.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host"
                    : socket != null ? "Cannot connect to destination host" : "Unknown Error";
                return new Result { error = text, network = true };
            }
        }

        /// <summary>file:// URLs read the local file; a missing file is a network error, as in Unity.</summary>
        static Result ReadFile(Uri uri)
        {
            string path = uri.LocalPath;
            if (!File.Exists(path)) return new Result { error = "Cannot connect to destination host", network = true };
            return new Result { code = 200, data = File.ReadAllBytes(path) };
        }

        void Apply(Result r)
        {
            responseCode = r.code;
            error = r.error;
            isNetworkError = r.network;
            responseHeaders = r.headers;
            if (r.data != null) downloadHandler?.Receive(r.data);
            isDone = true;
        }

        /// <summary>
        /// Unity's Dispose releases the native request and, by default, its upload and download
        /// handlers. Here nothing is freed or cleared.
        /// </summary>
        public void Dispose()
        {
            // The state stays readable: callers still read headers and data inside their callbacks.
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
    }

    /// <summary>Receives the body of the response.</summary>
    public abstract class DownloadHandler
    {
        public byte[] data { get; private set; }

        /// <summary>The body as UTF-8 text (byte order mark dropped), or null before it came.</summary>
        public string text
        {
            get
            {
                if (data == null) return null;
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        internal virtual void Receive(byte[] bytes) => data = bytes;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Holds the body to send and its content type.</summary>
    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
