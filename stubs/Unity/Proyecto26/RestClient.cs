// Stand-in for Proyecto26's RestClient ("REST Client for Unity"): a RequestHelper becomes a
// UnityWebRequest (the stand-in, over HttpClient) with its body, content type and headers; the
// returned RSG promise settles when the request's async operation completes, inside a frame: resolved
// with a ResponseHelper, or rejected with a RequestException for HTTP (status >= 400) and network errors.
using System;
using System.Collections.Generic;
using System.Text;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri { get; set; }
        /// <summary>HTTP verb; GET when empty.</summary>
        public string Method { get; set; }
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
        /// <summary>Body sent as UTF-8; takes precedence over BodyRaw.</summary>
        public string BodyString { get; set; }
        public byte[] BodyRaw { get; set; }
        /// <summary>Content-Type of the body; a header of the same name in Headers overrides it.</summary>
        public string ContentType { get; set; } = "application/json";
        public bool EnableDebug { get; set; }
        /// <summary>The UnityWebRequest made for these options, once it is sent.</summary>
        public UnityWebRequest Request { get; internal set; }
    }

    public class ResponseHelper
    {
        public UnityWebRequest Request { get; }
        public long StatusCode => Request.responseCode;
        public byte[] Data => Request.downloadHandler?.data;
        public string Text => Request.downloadHandler?.text;
        public string Error => Request.error;
        /// <summary>Response headers (keys in any case); empty when no response came.</summary>
        public Dictionary<string, string> Headers => Request.GetResponseHeaders() ?? new Dictionary<string, string>();

        public ResponseHelper(UnityWebRequest request) { Request = request; }

        public override string ToString() => $"StatusCode: {StatusCode}, Error: {Error}, Text: {Text}";
    }

    public class RequestException : Exception
    {
        public long StatusCode { get; }
        /// <summary>The body the server answered with, or null when none came.</summary>
        public string Response { get; }

        public RequestException(string message, bool isHttpError, bool isNetworkError, long statusCode, string response)
            : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    public static class RestClient
    {
        /// <summary>Sends the request described by options with its Method.</summary>
        public static IPromise<ResponseHelper> Request(RequestHelper options)
        {
            var promise = new Promise<ResponseHelper>();
            try { Send(options, promise); }
            catch (Exception e) { Player.Post(() => promise.Reject(e)); }
            return promise;
        }

        public static IPromise<ResponseHelper> Post(RequestHelper options)
        {
            options.Method = "POST";
            return Request(options);
        }

        static void Send(RequestHelper options, Promise<ResponseHelper> promise)
        {
            var request = new UnityWebRequest(options.Uri, string.IsNullOrEmpty(options.Method) ? "GET" : options.Method);
            if (options.EnableDebug) Debug.Log("RestClient - Request to " + request.url);
            byte[] body = !string.IsNullOrEmpty(options.BodyString) ? Encoding.UTF8.GetBytes(options.BodyString) : options.BodyRaw;
            if (body != null) request.uploadHandler = new UploadHandlerRaw(body) { contentType = options.ContentType };
            request.downloadHandler = new DownloadHandlerBuffer();
            if (!string.IsNullOrEmpty(options.ContentType)) request.SetRequestHeader("Content-Type", options.ContentType);
            if (options.Headers != null)
                foreach (var header in options.Headers)
                    if (header.Value != null) request.SetRequestHeader(header.Key, header.Value); // a null value (no token yet) is left out
            options.Request = request;

            request.SendWebRequest().completed += _ =>
            {
                var response = new ResponseHelper(request);
                if (!request.isNetworkError && !request.isHttpError)
                {
                    if (options.EnableDebug) Debug.Log("RestClient - Response\n" + response);
                    promise.Resolve(response);
                }
                else
                {
                    var error = new RequestException(request.error, request.isHttpError, request.isNetworkError, request.responseCode, request.downloadHandler.text);
                    if (options.EnableDebug) Debug.LogError("RestClient - Error " + error.Message + "\n" + response);
                    promise.Reject(error);
                }
                request.Dispose();
            };
        }
    }
}
