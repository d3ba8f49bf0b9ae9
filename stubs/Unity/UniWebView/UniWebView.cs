// Stand-in for the UniWebView package (UniWebView, UniWebViewMessage, UniWebViewLogger): a web view
// that loads its URL over HTTP on a worker thread (counted with Player.BeginWork) and follows redirects
// itself. A navigation to a scheme added with AddUrlScheme (e.g. galravo://complete?message=…) raises
// OnMessageReceived instead of loading; every event is raised inside a frame.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void PageStartedDelegate(UniWebView webView, string url);
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool ShouldCloseDelegate(UniWebView webView);
    public delegate void WebContentProcessTerminatedDelegate(UniWebView webView);

    public event PageStartedDelegate OnPageStarted;
    public event PageFinishedDelegate OnPageFinished;
    public event MessageReceivedDelegate OnMessageReceived;
    public event ShouldCloseDelegate OnShouldClose;
    /// <summary>Raised when the system kills the web content process (never, in this stand-in).</summary>
    public event WebContentProcessTerminatedDelegate OnWebContentProcessTerminated;

    static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
    const int MaxRedirects = 20;

    readonly HashSet<string> schemes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    int navigation;
    string html;

    /// <summary>The URL of the page shown (or being loaded).</summary>
    public string Url { get; private set; }

    public Rect Frame { get; set; }

    public void AddUrlScheme(string scheme)
    {
        schemes.Add(scheme);
        UniWebViewLogger.Instance.Verbose("Adding URL scheme: " + scheme);
    }

    public void Load(string url)
    {
        UniWebViewLogger.Instance.Info("Load: " + url);
        Navigate(url);
    }

    public void Reload()
    {
        if (Url != null) Navigate(Url);
    }

    public bool Show(bool fade = false)
    {
        UniWebViewLogger.Instance.Verbose("Show");
        return true;
    }

    public bool Hide(bool fade = false)
    {
        UniWebViewLogger.Instance.Verbose("Hide");
        return true;
    }

    /// <summary>Hands the HTML of the page shown to the handler in the next frame.</summary>
    public void GetHTMLContent(Action<string> handler)
    {
        string content = html ?? "";
        Player.Post(() => handler?.Invoke(content));
    }

    void OnDestroy()
    {
        navigation++;
    }

    /// <summary>Goes to a URL inside a frame: a registered scheme is a message, http(s) is loaded.</summary>
    void Navigate(string url)
    {
        int nav = ++navigation;
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
        {
            Error(nav, -1000, "Bad URL: " + url);
            return;
        }
        if (schemes.Contains(uri.Scheme))
        {
            UniWebViewLogger.Instance.Info("Message received: " + url);
            OnMessageReceived?.Invoke(this, new UniWebViewMessage(url));
            return;
        }
        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
        {
            Error(nav, -1002, "Unsupported URL: " + url);
            return;
        }
        Url = url;
        OnPageStarted?.Invoke(this, url);
        Player.BeginWork();
        Task.Run(async () =>
        {
            Page page = await Fetch(uri);
            Player.EndWork(() => Arrive(nav, page));
        });
    }

    sealed class Page
    {
        public string url, body, next, error;
        public int status, errorCode;
    }

    /// <summary>Worker thread: loads the URL, following HTTP redirects until a page or a non-HTTP target.</summary>
    static async Task<Page> Fetch(Uri uri)
    {
        var page = new Page();
        try
        {
            for (int hop = 0; ; hop++)
            {
                page.url = uri.AbsoluteUri;
                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    int status = (int)response.StatusCode;
                    if (status >= 300 && status < 400 && response.Headers.Location != null)
                    {
                        if (hop >= MaxRedirects) { page.errorCode = -1007; page.error = "Too many redirects"; return page; }
                        uri = new Uri(uri, response.Headers.Location);
                        if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) continue;
                        page.next = uri.OriginalString;
                        return page;
                    }
                    page.status = status;
                    page.body = await response.Content.ReadAsStringAsync();
                    return page;
                }
            }
        }
        catch (Exception e)
        {
            page.errorCode = e is TaskCanceledException ? -1001 : -1004;
            page.error = e.Message;
            return page;
        }
    }

    /// <summary>In a frame: raises the page's events and follows where it sends the view next.</summary>
    void Arrive(int nav, Page page)
    {
        if (nav != navigation || this == null) return;
        if (page.error != null) { Error(nav, page.errorCode, page.error); return; }
        if (page.next != null) { Navigate(page.next); return; }
        Url = page.url;
        html = page.body;
        UniWebViewLogger.Instance.Info("Page finished: " + page.status + " " + page.url);
        OnPageFinished?.Invoke(this, page.status, page.url);
    }

    void Error(int nav, int code, string message)
    {
        if (nav != navigation) return;
        UniWebViewLogger.Instance.Critical("Page error " + code + ": " + message);
    }
}

/// <summary>A navigation to a registered scheme: scheme://path?key=value&amp;…</summary>
public class UniWebViewMessage
{
    public UniWebViewMessage(string rawMessage)
    {
        Args = new Dictionary<string, string>();
        int colon = rawMessage.IndexOf("://", StringComparison.Ordinal);
        string rest = colon < 0 ? rawMessage : rawMessage.Substring(colon + 3);
        int hash = rest.IndexOf('#');
        if (hash >= 0) rest = rest.Substring(0, hash);
        int question = rest.IndexOf('?');
        string query = question < 0 ? "" : rest.Substring(question + 1);
        Path = Unescape(question < 0 ? rest : rest.Substring(0, question)).TrimEnd('/');
        foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
            string value = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
            Args[key] = Args.TryGetValue(key, out string before) ? before + "," + value : value;
        }
    }

    static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

    public string Path { get; }
    public Dictionary<string, string> Args { get; }
}

/// <summary>UniWebView's log, written to the Unity log when at or above LogLevel.</summary>
public class UniWebViewLogger
{
    public enum Level { Verbose = 0, Debug = 10, Info = 20, Critical = 80, Off = 99 }

    public static UniWebViewLogger Instance { get; } = new UniWebViewLogger();

    public Level LogLevel { get; set; } = Level.Critical;

    public void Verbose(string message) => Log(Level.Verbose, message);
    public void Debug(string message) => Log(Level.Debug, message);
    public void Info(string message) => Log(Level.Info, message);
    public void Critical(string message) => Log(Level.Critical, message);

    void Log(Level level, string message)
    {
        if (level < LogLevel) return;
        if (level == Level.Critical) UnityEngine.Debug.LogError("<UniWebView> " + message);
        else UnityEngine.Debug.Log("<UniWebView> " + message);
    }
}
