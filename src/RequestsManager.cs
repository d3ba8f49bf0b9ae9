/*
 * Sends every HTTP call through one static queue so that only one request is in flight at a time.
 * The Get, Post, Patch, Delete and SendFile builders create a RestClient RequestHelper; Request
 * either runs it at once or enqueues it, and each completion calls ProceedQueue to start the next.
 * ExecuteRequest sets the JSON:API headers, attaches the stored token when asked, and saves any
 * Authorization header from a response, successful or failed, as the new persisted token.
 * WebpageRequest bypasses the queue and drives a web view whose posted message can also set the
 * token.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


using Priority_Queue;
using UnityEngine.Networking;
using Proyecto26;

/// <summary>
/// Pairs the failed request's exception with the helper that made it, so callbacks can inspect both
/// the status and the request.
/// </summary>
public class RequestError
{
    public RequestException err;
    public RequestHelper helper;
}

public static class RequestsManager
{
    public static string domainURL = "https://api.vetconsult.example";
    /// <summary>
    /// Rebuilt on each access, so changing domainURL affects every request built afterwards. Paths
    /// are appended after the trailing slash, so "owners/3" gives domainURL + "/api/owners/3".
    /// </summary>
    private static string baseUrl => domainURL + "/api/";
    /// <summary>
    /// Reads PlayerPrefs only while the cached value is null, then serves the cache. The setter
    /// writes both, so the token survives restarts.
    /// </summary>
    private static string AuthToken { get
        {
            if(_authToken == null && PlayerPrefs.HasKey("AuthToken")) {
                _authToken = PlayerPrefs.GetString("AuthToken");
            }
            return _authToken;
        }
        set {
            _authToken = value;
            PlayerPrefs.SetString("AuthToken", _authToken);
        }
    }
    private static string _authToken = null;
    /// <summary>
    /// While true, Request drops new calls and empties the queue. Nothing in this class sets it
    /// back to false.
    /// </summary>
    public static bool ignoreRequests = false;

    /// <summary>
    /// Holds payloads waiting behind currentRequest; every entry is enqueued with priority 0.
    /// </summary>
    private static SimplePriorityQueue<RequestPayload> requestsQueue = new SimplePriorityQueue<RequestPayload>();
    /// <summary>
    /// Set in ExecuteRequest and cleared in ProceedQueue. Request uses it to choose between sending
    /// now and queuing.
    /// </summary>
    private static RequestPayload currentRequest = null;

    private class RequestPayload
    {
        public RequestHelper requestHelper;
        public bool requireAuth;
        public Action<ResponseHelper> successCallback;
        public Action<RequestError> errorCallback;
        public bool showLoading;
    }

    static void Request(RequestHelper requestHelper, bool requireAuth = true, Action<ResponseHelper> successCallback = null, Action<RequestError> errorCallback = null, bool showLoading = false)
    {
        // A dropped call gets neither callback, so a caller waiting on one will not hear back.
        if(ignoreRequests)
        {
            requestsQueue.Clear();
            return;
        }
        RequestPayload payload = new RequestPayload();
        payload.requestHelper = requestHelper;
        payload.requireAuth = requireAuth;
        payload.successCallback = successCallback;
        payload.errorCallback = errorCallback;
        payload.showLoading = showLoading;

        if (currentRequest == null)
        {
            ExecuteRequest(payload);
        }
        else
        {
            requestsQueue.Enqueue(payload, 0);
        }
    }

    static void ExecuteRequest(RequestPayload payload)
    {
        // Marked busy first. It stays set through the callbacks below, so requests made from a
        // callback are queued and then started by ProceedQueue.
        currentRequest = payload;

        RequestHelper requestHelper = payload.requestHelper;
        bool requireAuth = payload.requireAuth;
        Action<ResponseHelper> successCallback = payload.successCallback;
        Action<RequestError> errorCallback = payload.errorCallback;
        bool showLoading = payload.showLoading;

        if(showLoading)
            InterfaceManager.Instance.ShowLoadingScreen(true);

        // These headers replace whatever requestHelper already had, so headers set by a builder
        // are dropped. SendFile's raw bytes are labeled as JSON:API too.
        Dictionary<string, string> headers = new Dictionary<string, string>()
        {
            { "content-type", "application/vnd.api+json" },
            { "accept", "application/vnd.api+json" }
        };

        if (requireAuth)
        {
            headers["Authorization"] = AuthToken;
            Debug.Log("Envoie : jeton d'authentification");
        }

        // Adds the device token whenever one is stored, on authenticated and anonymous calls
        // alike.
        if (PlayerPrefs.HasKey("PhoneToken"))
        {
            headers["X-FCM-TOKEN"] = PlayerPrefs.GetString("PhoneToken");
        }

        requestHelper.Headers = headers;
        requestHelper.EnableDebug = false;

        RestClient.Request(requestHelper).Then((response) =>
        {
            // A token in any successful response replaces the stored one before the caller's
            // callback runs.
            if (response.Headers.ContainsKey("Authorization"))
            {
                AuthToken = response.Headers["Authorization"];
                Debug.Log("Reçoit : jeton d'authentification");
            }

            if (showLoading)
                InterfaceManager.Instance.ShowLoadingScreen(false);


            // If successCallback throws, the ProceedQueue call below is skipped and the exception
            // reaches Catch, whose non-request branch advances the queue instead.
            successCallback?.Invoke(response);
            ProceedQueue();
        }).Catch((err) =>
        {
            // In this branch the loading screen is not hidden and errorCallback is not invoked;
            // only the queue advances.
            if (!(err is RequestException))
            {
                // Not a request error (a callback threw): the queue goes on.
                Debug.LogError(err);
                ProceedQueue();
                return;
            }
            Debug.Log((err as RequestException).StatusCode);
            // A token is also taken from error responses, so a failed call can still refresh it;
            // a network error has no response headers.
            var headerList = requestHelper.Request.GetResponseHeaders();
            if (headerList != null && headerList.ContainsKey("Authorization"))
            {
                AuthToken = headerList["Authorization"];
                Debug.Log("ERREUR HEADER : jeton d'authentification");
            }
            Debug.Log("ErrorCallback Get Request");
            if (showLoading)
                InterfaceManager.Instance.ShowLoadingScreen(false);

            RequestError error = new RequestError();
            error.err = err as RequestException;
            error.helper = requestHelper;
            errorCallback?.Invoke(error);
            Debug.Log((err as RequestException).Message);
            Debug.Log((err as RequestException).Response);
            // Runs after errorCallback, so requests that the callback makes are queued rather than
            // sent at once.
            ProceedQueue();
        });
    }

    /// <summary>
    /// Clears the busy marker and starts at most one queued payload. That payload's own completion
    /// calls back here, which chains through the queue until it is empty.
    /// </summary>
    static void ProceedQueue()
    {
        currentRequest = null;

        if (requestsQueue.Count > 0)
        {
            ExecuteRequest(requestsQueue.Dequeue());
        }
    }

    public static void WebpageRequest(string url, UniWebView webView, Action loadedCallback, Action successCallback, Action<string, string> errorCallback, Action closedCallback)
    {

        // Switches verbose web view logging on globally on each call.
        UniWebViewLogger.Instance.LogLevel = UniWebViewLogger.Level.Verbose;

        // Add the URL scheme this plugin should take care of
        webView.AddUrlScheme("galravo");

        webView.OnPageStarted += delegate (UniWebView view, string url)
        {
            Debug.Log(view);
            Debug.Log(url);
        };

        webView.OnWebContentProcessTerminated += delegate (UniWebView view)
        {
            Debug.Log("FREE MEMORY");
            // When the content process terminates, the page is reloaded in the same view.
            webView.Reload();
        };

        webView.OnPageFinished += delegate (UniWebView view, int statusCode, string url)
        {
            // loadedCallback fires on every finished page, whatever statusCode is; the HTML is
            // only logged.
            webView.GetHTMLContent(delegate (string content)
            {
                Debug.Log(content);
            });
            loadedCallback?.Invoke();
        };

        // You can monitor the message received from the web content via the JavaScript postMessage API
        // You can access to the message name, data and source URL
        webView.OnMessageReceived += delegate (UniWebView view, UniWebViewMessage message)
        {
            // Any message destroys the view first, including one with a path that the default case
            // then ignores. Nulling the captured parameter does not change the caller's reference.
            UnityEngine.Object.Destroy(webView);
            webView = null;
            switch (message.Path)
            {
                case "complete":
                    // The "message" argument of a "complete" message becomes the new stored token.
                    AuthToken = message.Args["message"];
                    successCallback?.Invoke();
                    break;
                case "error":
                    // Passes the code and message arguments, in that order.
                    errorCallback?.Invoke(message.Args["code"], message.Args["message"]);
                    break;
                default:
                    return;
            }
        };
        webView.OnShouldClose += (view) =>
        {
            // Return true to allow this web view to close normally.
            closedCallback?.Invoke();
            return true;
        };
        // Load a web page from URL.
        webView.Load(url);

        // Show it with default transition.
        webView.Show();
    }

    /// <summary>
    /// GET defaults to showLoading false and has no body; the other builders default showLoading to
    /// true.
    /// </summary>
    public static void GetRequest(string url, bool requireAuth = true, Action<ResponseHelper> successCallback = null, Action<RequestError> errorCallback = null, bool showLoading = false)
    {
        RequestHelper requestHelper = new RequestHelper
        {
            Uri = baseUrl + url,
            Method = "GET",
            EnableDebug = false
        };

        Request(requestHelper, requireAuth, successCallback, errorCallback, showLoading);
    }

    /// <summary>
    /// Wraps already-serialized JSON without parsing or escaping it, so {"a":1} gives
    /// {"data":{"a":1}}.
    /// </summary>
    public static string ValnotixFormat(string jsonData)
    {
       return @"{""data"":" + jsonData + "}";
    }



    public static void PostRequest(string url, string jsonData, bool requireAuth = true, Action<ResponseHelper> successCallback = null, Action<RequestError> errorCallback = null, bool showLoading = true)
    {
        RequestHelper requestHelper = new RequestHelper
        {
            Uri = baseUrl + url,
            Method = "POST",
            BodyString = jsonData
        };

        Request(requestHelper, requireAuth, successCallback, errorCallback, showLoading);
    }

    public static void PatchRequest(string url, string jsonData, bool requireAuth = true, Action<ResponseHelper> successCallback = null, Action<RequestError> errorCallback = null, bool showLoading = true)
    {
        RequestHelper requestHelper = new RequestHelper
        {
            Uri = baseUrl + url,
            Method = "PATCH",
            BodyString = jsonData
        };

        Request(requestHelper, requireAuth, successCallback, errorCallback, showLoading);
    }

    public static void DeleteRequest(string url, bool requireAuth = true, Action<ResponseHelper> successCallback = null, Action<RequestError> errorCallback = null, bool showLoading = true)
    {
        RequestHelper requestHelper = new RequestHelper
        {
            Uri = baseUrl + url,
            Method = "DELETE",
        };

        Request(requestHelper, requireAuth, successCallback, errorCallback, showLoading);
    }


    /// <summary>
    /// The raw bytes go out as the POST body with no wrapping.
    /// </summary>
    public static void SendFile(string url, byte[] data, bool requireAuth = true, Action<ResponseHelper> successCallback = null, Action<RequestError> errorCallback = null, bool showLoading = true)
    {
        RequestHelper requestHelper = new RequestHelper
        {
            Uri = baseUrl + url,
            Method = "POST",
            BodyRaw = data
        };

        Request(requestHelper, requireAuth, successCallback, errorCallback, showLoading);
    }
}
