using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using GalraVo.Server;
using GalraVoExample;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh API server on a free loopback port, an empty data folder and an empty
/// scene; the scene is built as the start builds it.
/// </summary>
public abstract class AppTest : IDisposable
{
    protected readonly ApiServer server;
    protected readonly string dataDir;
    protected InterfaceManager manager;
    protected readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();

    protected AppTest()
    {
        server = new ApiServer();
        server.Log = requests.Enqueue;
        server.Start();
        Environment.SetEnvironmentVariable("GALRAVO_API_URL", server.Url);
        dataDir = Path.Combine(Path.GetTempPath(), "galravo-test-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = dataDir;
        Player.Reset();
        ResetStatics();
        Host.Configure();
    }

    /// <summary>A new process starts with RequestsManager's statics empty: no request running, no token.</summary>
    static void ResetStatics()
    {
        const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
        typeof(RequestsManager).GetField("currentRequest", flags).SetValue(null, null);
        typeof(RequestsManager).GetField("_authToken", flags).SetValue(null, null);
        var queue = typeof(RequestsManager).GetField("requestsQueue", flags).GetValue(null);
        queue.GetType().GetMethod("Clear").Invoke(queue, null);
        RequestsManager.ignoreRequests = false;
    }

    public virtual void Dispose()
    {
        Player.RunFrames(3);
        Player.Reset();
        server.Dispose();
        try { Directory.Delete(dataDir, true); } catch (IOException) { }
    }

    /// <summary>Loads the scene as the start does and runs until a panel other than loading shows.</summary>
    protected string Start(bool owner, Action<InterfaceManager> prepare = null)
    {
        manager = Host.LoadScene(owner);
        prepare?.Invoke(manager);
        Player.RunUntil(() => !new[] { "LoadingPanel", "none" }.Contains(Panel()) || manager.genericPopUp.gameObject.activeSelf, 10f);
        Player.RunSeconds(1f);
        return Panel();
    }

    /// <summary>Restarts the app in the same process: the scene is rebuilt, saved data stays.</summary>
    protected string Restart(bool owner, Action<InterfaceManager> prepare = null)
    {
        Player.RunFrames(3);
        Player.Reset();
        return Start(owner, prepare);
    }

    /// <summary>Points the app at a closed loopback port, as with no network; Online points it back.</summary>
    protected static void Offline()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        RequestsManager.domainURL = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
    }

    protected void Online() => RequestsManager.domainURL = server.Url;

    protected string Panel() => Host.PanelName(Host.CurrentPanel(manager));

    /// <summary>Runs frames until the flag is set by a callback.</summary>
    protected static void Wait(Func<bool> done, float seconds = 10f) => Assert.True(Player.RunUntil(done, seconds), "timed out");

    /// <summary>A camera frame's tint: its most common blue.</summary>
    protected static byte Tint(Texture frame) => ((Texture2D)frame).GetPixels32().GroupBy(c => c.b).OrderByDescending(g => g.Count()).First().Key;

    protected static JSONObject Json(params (string key, string value)[] fields)
    {
        JSONObject data = JSONObject.Create();
        foreach (var (key, value) in fields) data.AddField(key, value);
        return data;
    }

    /// <summary>Signs a clinic up and in through the request classes; returns its user id.</summary>
    protected int SignInClinic(string email = "clinique@example.org", string password = "motdepasse1")
    {
        if (manager == null) Start(owner: false);
        bool signedUp = false;
        GalraVoRequests.Inscription(Json(("email", email), ("password", password), ("name", "Clinique du Parc"), ("phone", "0102030405")),
            () => signedUp = true, e => throw new Exception(e.err.Message));
        Wait(() => signedUp);
        JSONObject login = null;
        GalraVoRequests.Connexion(Json(("email", email), ("password", password)), j => login = j);
        Wait(() => login != null);
        int userId = int.Parse(login["data"]["id"].ToString());
        bool loaded = false;
        ClinicManager.Instance.LoadClinicData(userId, () => loaded = true);
        Wait(() => loaded);
        return userId;
    }
}
