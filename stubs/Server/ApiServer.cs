// Stand-in for the app's REST API server (the service behind RequestsManager, GalraVoRequests and
// OwnerRequests), which cannot be had here: HttpListener on 127.0.0.1, state in memory, starting
// empty. This file holds the public class, the HTTP plumbing, the router, the version files, the
// billing stand-in and Main; the routes are in Routes.cs.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalraVo.Server;

public sealed partial class ApiServer : IDisposable
{
    readonly HttpListener listener = new();
    readonly object gate = new();
    readonly Store store = new();
    readonly List<Route> routes = new();
    bool billingPaysAll;
    readonly HashSet<int> paidConsultations = new(), paidTchats = new();

    /// <param name="port">0 picks a free loopback port.</param>
    public ApiServer(int port = 0, string versionOSX = "1.0.0", string version = "1.0.0")
    {
        Port = port == 0 ? FreePort() : port;
        Url = $"http://127.0.0.1:{Port}";
        VersionOSX = versionOSX;
        Version = version;
        listener.Prefixes.Add(Url + "/");
        AddRoutes();
    }

    /// <summary>"http://127.0.0.1:PORT", the value for GALRAVO_API_URL.</summary>
    public string Url { get; }
    public int Port { get; }
    /// <summary>Served as /version.txt (owner app).</summary>
    public string Version { get; set; }
    /// <summary>Served as /versionOSX.txt (clinic app).</summary>
    public string VersionOSX { get; set; }
    /// <summary>The server's clock (dates stored and compared); tests may move it.</summary>
    public Func<DateTime> Clock { get; set; } = () => DateTime.Now;
    /// <summary>Partner codes a clinic may sign up with, and their names (GET partners).</summary>
    public Dictionary<string, string> Partners { get; } = new(StringComparer.OrdinalIgnoreCase) { ["DRVETO"] = "Dr Veto" };
    /// <summary>One line per request when set (Main sets it to the console).</summary>
    public Action<string>? Log { get; set; }

    /// <summary>From now on the billing stand-in answers paid for every payment page.</summary>
    public void MarkPaid() { lock (gate) billingPaysAll = true; }
    /// <summary>The billing stand-in answers paid for this consultation's payment page.</summary>
    public void MarkPaid(int consultationId) { lock (gate) paidConsultations.Add(consultationId); }
    /// <summary>The billing stand-in answers paid for this chat's payment page.</summary>
    public void MarkTchatPaid(int tchatId) { lock (gate) paidTchats.Add(tchatId); }

    public void Start()
    {
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { break; }
                _ = Task.Run(() => Handle(ctx));
            }
        });
    }

    public void Dispose()
    {
        try { if (listener.IsListening) listener.Stop(); listener.Close(); }
        catch (ObjectDisposedException) { }
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // ---------------------------------------------------------------- HTTP

    sealed record Reply(int Status, byte[] Body, string ContentType)
    {
        public string? Authorization { get; init; }
        public string? Location { get; init; }
    }

    static readonly byte[] NoBytes = Array.Empty<byte>();
    static Reply Json(JToken? data, int status = 200) =>
        new(status, Encoding.UTF8.GetBytes(new JObject { ["data"] = data }.ToString(Formatting.None)), "application/json; charset=utf-8");
    static Reply Error(int status, string message) =>
        new(status, Encoding.UTF8.GetBytes(new JObject { ["errors"] = new JObject { ["code"] = status, ["message"] = message } }.ToString(Formatting.None)),
            "application/json; charset=utf-8");
    static Reply Text(string text) => new(200, Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8");
    static Reply Bytes(byte[] body, string type) => new(200, body, type);

    void Handle(HttpListenerContext ctx)
    {
        var rq = ctx.Request;
        Reply reply;
        try
        {
            using var ms = new MemoryStream();
            rq.InputStream.CopyTo(ms);
            var path = rq.Url!.AbsolutePath;            // dot segments ("api/../version.txt") already removed
            var query = ParseQuery(rq.Url.Query);
            if (path == "/version.txt") reply = Text(Version);
            else if (path == "/versionOSX.txt") reply = Text(VersionOSX);
            else if (path.StartsWith("/billing/")) lock (gate) reply = Billing(path["/billing/".Length..]);
            else if (path.StartsWith("/api/"))
                lock (gate) reply = Dispatch(rq.HttpMethod, path["/api/".Length..].Trim('/'), query, ms.ToArray(), rq.Headers["Authorization"]);
            else throw new ApiError(404, "Not found");
        }
        catch (ApiError e) { reply = Error(e.Status, e.Message); }
        catch (Exception e) { reply = Error(500, e.GetType().Name + ": " + e.Message); }
        Log?.Invoke($"{rq.HttpMethod} {rq.RawUrl} -> {reply.Status}");
        try
        {
            var rs = ctx.Response;
            rs.StatusCode = reply.Status;
            rs.ContentType = reply.ContentType;
            if (reply.Authorization != null) rs.AddHeader("Authorization", reply.Authorization);
            if (reply.Location != null) rs.AddHeader("Location", reply.Location);
            rs.ContentLength64 = reply.Body.Length;
            rs.OutputStream.Write(reply.Body);
            rs.Close();
        }
        catch (Exception) { /* client went away */ }
    }

    /// <summary>Query values are percent-decoded ("%00" gives "\0"); '+' stays '+'.</summary>
    static Dictionary<string, string> ParseQuery(string q)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var part in q.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = part.IndexOf('=');
            var key = Uri.UnescapeDataString(eq < 0 ? part : part[..eq]);
            d[key] = eq < 0 ? "" : Uri.UnescapeDataString(part[(eq + 1)..]);
        }
        return d;
    }

    // ---------------------------------------------------------------- router

    sealed record Route(string Method, string[] Pattern, bool Auth, Func<Call, Reply> Handler);

    /// <summary>One API call: the path's numeric ids in order, the query, the body, the signed-in user.</summary>
    sealed class Call
    {
        public required List<int> Ids;
        public required Dictionary<string, string> Query;
        public required byte[] Raw;
        public User Me = null!;
        JObject? data;
        public int this[int i] => Ids[i];
        /// <summary>The body's "data" object (empty when there is no body, or "null").</summary>
        public JObject Data => data ??= ReadData(Raw);
    }

    void On(string method, string pattern, Func<Call, Reply> handler, bool auth = true) =>
        routes.Add(new Route(method, pattern.Split('/'), auth, handler));

    Reply Dispatch(string method, string path, Dictionary<string, string> query, byte[] raw, string? authHeader)
    {
        var segs = path.Split('/');
        bool pathKnown = false;
        foreach (var r in routes)
        {
            var ids = Match(r.Pattern, segs);
            if (ids == null) continue;
            pathKnown = true;
            if (!string.Equals(r.Method, method, StringComparison.OrdinalIgnoreCase)) continue;
            var call = new Call { Ids = ids, Query = query, Raw = raw };
            if (r.Auth) call.Me = Authenticate(authHeader) ?? throw new ApiError(401, "Authentification requise");
            return r.Handler(call);
        }
        throw pathKnown ? new ApiError(405, "Méthode non autorisée") : new ApiError(404, "Route inconnue");
    }

    static List<int>? Match(string[] pattern, string[] segs)
    {
        if (pattern.Length != segs.Length) return null;
        var ids = new List<int>();
        for (int i = 0; i < segs.Length; i++)
        {
            if (pattern[i].StartsWith('{'))
            {
                if (!int.TryParse(segs[i], out int id)) return null;
                ids.Add(id);
            }
            else if (pattern[i] != segs[i]) return null;
        }
        return ids;
    }

    static string? BearerToken(string? header) =>
        string.IsNullOrWhiteSpace(header) ? null : header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : header.Trim();

    User? Authenticate(string? header) =>
        BearerToken(header) is string t && store.Tokens.TryGetValue(t, out int uid) ? store.Users[uid] : null;

    string NewSession(User u)
    {
        var token = RandomKey(24);
        store.Tokens[token] = u.Id;
        return token;
    }

    static string RandomKey(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

    static JObject ReadData(byte[] raw)
    {
        var text = Encoding.UTF8.GetString(raw).Trim();
        if (text.Length == 0) return new JObject();
        JToken root;
        try
        {
            using var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
            root = JToken.ReadFrom(reader, new JsonLoadSettings { DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Replace });
        }
        catch (JsonException e) { throw new ApiError(400, "JSON invalide : " + e.Message); }
        if (root.Type == JTokenType.Null) return new JObject();
        if (root is not JObject o) throw new ApiError(400, "Le corps doit être un objet {\"data\":…}");
        return o["data"] switch
        {
            JObject d => d,
            null => new JObject(),
            { Type: JTokenType.Null } => new JObject(),
            _ => throw new ApiError(400, "\"data\" doit être un objet"),
        };
    }

    // ---------------------------------------------------------------- billing stand-in

    string NewPayment(string kind, int targetId, User payer, decimal amount)
    {
        var p = new Payment { Key = RandomKey(12), Kind = kind, TargetId = targetId, UserId = payer.Id, Amount = amount };
        store.Payments[p.Key] = p;
        return $"{Url}/billing/{p.Key}";
    }

    /// <summary>
    /// The payment page: answers unpaid (redirect to galravo://error?code=…&amp;message=…) unless the
    /// test called MarkPaid; then the consultation or chat is paid and the redirect carries a fresh
    /// session token (galravo://complete?message=TOKEN).
    /// </summary>
    Reply Billing(string key)
    {
        if (!store.Payments.TryGetValue(key, out var p))
            return Redirect("galravo://error?code=404&message=" + Uri.EscapeDataString("Paiement inconnu"));
        bool paid = billingPaysAll || (p.Kind == "consultation" ? paidConsultations.Contains(p.TargetId) : paidTchats.Contains(p.TargetId));
        bool exists = p.Kind == "consultation" ? store.Consults.ContainsKey(p.TargetId) : store.Tchats.ContainsKey(p.TargetId);
        if (!paid || !exists)
            return Redirect("galravo://error?code=402&message=" + Uri.EscapeDataString("Paiement refusé"));
        var now = Clock();
        if (!p.Paid)
        {
            p.Paid = true;
            if (p.Kind == "consultation") store.Consults[p.TargetId].PaidAt ??= now;
            else
            {
                var t = store.Tchats[p.TargetId];
                if (t.OpenedAt == null) { t.OpenedAt = t.CompletedAt = now; t.ExpiredAt = now.AddDays(t.NbDays); }
            }
        }
        return Redirect("galravo://complete?message=" + Uri.EscapeDataString(NewSession(store.Users[p.UserId])));
    }

    static Reply Redirect(string location) =>
        new(302, Encoding.UTF8.GetBytes($"<html><body><a href=\"{location}\">{WebUtility.HtmlEncode(location)}</a></body></html>"), "text/html; charset=utf-8")
        { Location = location };

    // ---------------------------------------------------------------- Main

    /// <summary>dotnet run --project stubs/Server -- --port 5080</summary>
    public static int Main(string[] args)
    {
        int port = 5080;
        for (int i = 0; i < args.Length; i++)
        {
            string? next = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--port" when int.TryParse(next, out int p): port = p; i++; break;
                default:
                    Console.Error.WriteLine("usage: --port N");
                    return 2;
            }
        }
        using var server = new ApiServer(port) { Log = Console.WriteLine };
        server.Start();
        Console.WriteLine($"API stand-in listening on {server.Url} (version {server.Version}, versionOSX {server.VersionOSX})");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
        stop.Wait();
        return 0;
    }
}
