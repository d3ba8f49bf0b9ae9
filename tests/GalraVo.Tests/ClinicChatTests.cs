/*
 * Tests the clinic chat screen and consultation history end to end against the test server. Api is
 * a second HTTP client holding its own session token; it sets up the clinic's vets and an owner
 * with an animal, and plays the owner's side of a chat. The screen is built in code: Wire fills
 * the given fields and creates a child object for each unset object field, recursing into the
 * app's own components, while F reads private fields to check the UI. Player.RunSeconds advances
 * time so the polling timers fire inside a test, and server.Clock fixes the server's time when
 * consultations are created.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paroxe.SuperCalendar;
using Susanin.FSE;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The clinic's chats and history.</summary>
public class ClinicChatTests : AppTest
{
    /// <summary>The other app (or the clinic's set-up) over HTTP, with its own session.</summary>
    sealed class Api
    {
        /// <summary>
        /// One client for every session; redirects are not followed, so a redirect response comes
        /// back to Call, whose status check accepts anything below 400.
        /// </summary>
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        readonly string url; string token;
        /// <summary>
        /// Signs up first when sign-up data is given, then logs in; every account uses the same
        /// password.
        /// </summary>
        public Api(string url, string email, object signUp = null)
        {
            this.url = url + "/api/";
            if (signUp != null) Call("POST", "owners", signUp);
            Call("POST", "auth/login", new { email, password = "motdepasse1" });
        }
        public JToken Call(string method, string path, object data = null)
        {
            // Absolute URLs, such as the payment link, are used as they are; other paths are
            // relative to /api/.
            var rq = new HttpRequestMessage(new HttpMethod(method), path.StartsWith("http") ? path : url + path);
            if (token != null) rq.Headers.TryAddWithoutValidation("Authorization", token);
            // The body is always wrapped as {"data": ...}.
            if (data != null) rq.Content = new StringContent(JsonConvert.SerializeObject(new { data }), Encoding.UTF8);
            var rs = http.Send(rq);
            // Any response carrying an Authorization header replaces the token, so login sets it
            // for the following calls.
            if (rs.Headers.TryGetValues("Authorization", out var t)) token = t.First();
            string body = rs.Content.ReadAsStringAsync().Result;
            // A status of 400 or more fails the test with the response body as message.
            Assert.True((int)rs.StatusCode < 400, body);
            // JSON objects yield their data member; other bodies come back as a string token.
            return body.StartsWith("{") ? JObject.Parse(body)["data"] : body;
        }
    }

    Api clinic, owner;
    int animal;
    int[] vets;

    /// <summary>A signed-in clinic with two vets, and an owner of the clinic with a dog.</summary>
    void SetUp()
    {
        // The app signs in as the clinic, and a separate Api session signs in as the same clinic
        // to create data directly.
        Start(owner: false);
        SignInClinic();
        clinic = new Api(server.Url, "clinique@example.org");
        // Vets are created through the API and then reloaded, so ClinicManager lists them; vets
        // keeps their ids in creation order.
        vets = new[] { "Anne", "Paul" }.Select(n => (int)clinic.Call("POST", "vets", new { firstname = n, lastname = "Vet" })["id"]).ToArray();
        bool loaded = false;
        ClinicManager.Instance.LoadVetsData(() => loaded = true);
        Wait(() => loaded);
        owner = new Api(server.Url, "jean@example.org", new { email = "jean@example.org", password = "motdepasse1", firstname = "Jean",
            lastname = "Dupont", phone = "0601020304", civility = 1, clinicCode = ClinicManager.Instance.GetClinicCode() });
        animal = (int)owner.Call("POST", "animals", new { name = "Rex", species = "DOG", sex = "1", birthDate = "2018-05-01", weight = 30 })["id"];
    }

    static T F<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

    /// <summary>Wires the component as the inspector does: the given fields, then a child object for each empty object field.</summary>
    static T Wire<T>(T c, params (string name, object value)[] set) where T : Component
    {
        // Walks from the runtime type up to MonoBehaviour; DeclaredOnly lists each level's own
        // fields once, private ones included.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // With no match the default tuple has a null name, which the check below relies
                // on.
                var given = set.FirstOrDefault(s => s.name == f.Name);
                // TMP_Text is abstract, so TextMeshProUGUI is added in its place.
                Type ft = f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType;
                if (given.name != null) f.SetValue(c, given.value);
                else if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(c) == null && ft != typeof(CustomPanel)
                    && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)))
                {
                    var go = new GameObject(f.Name);
                    go.transform.SetParent(c.transform, false);
                    var rt = go.AddComponent<RectTransform>();
                    // A GameObject field gets the child itself, a Transform field its
                    // RectTransform, and any other component field an existing or newly added
                    // component of that type, wired in turn.
                    f.SetValue(c, ft == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(ft) ? rt : go.GetComponent(ft) ?? WireOwn(go.AddComponent(ft)));
                }
            }
        return c;
    }

    /// <summary>
    /// Only components from the app's assembly are wired recursively; Unity and TMP components keep
    /// their defaults.
    /// </summary>
    static Component WireOwn(Component c) => c.GetType().Assembly == typeof(TchatsManager).Assembly ? Wire(c) : c;

    static T Prefab<T>(params (string, object)[] set) where T : Component =>
        UnityEngine.Prefab.Build(typeof(T).Name, g => Wire(g.AddComponent<Image>().gameObject.AddComponent<T>(), set)).GetComponent<T>();

    static T Add<T>(GameObject parent, params (string, object)[] set) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // Inactive while wiring, so the component's activation code sees its fields already set.
        go.SetActive(false);
        go.transform.SetParent(parent.transform, false);
        var c = Wire(go.AddComponent<T>(), set);
        go.SetActive(true);
        return c;
    }

    TchatsLister lister;
    TchatsManager chats;

    /// <summary>The clinic's chat screen as the scene holds it.</summary>
    void BuildChats()
    {
        var root = new GameObject("Tchats");
        // The root stays inactive until the whole screen is wired, so TchatsManager and
        // TchatsLister start together.
        root.SetActive(false);
        lister = Add<TchatsLister>(root);
        chats = Add<TchatsManager>(root, ("tchatCapsulePrefab", Prefab<TchatCapsule>()), ("pieceJointeHolderPrefab", Prefab<PieceJointeHolder>()),
            ("tchatMessagePrefab", Prefab<TchatMessage>(("attachmentPrefab", Prefab<ImageDisplayer>()))));
        Wire(chats.gameObject.AddComponent<TchatDetails>());
        // The attachment viewer starts hidden; the chat test waits for it to show after a click.
        F<PieceJointeDisplayer>(chats, "pieceJointeDisplayer").gameObject.SetActive(false);
        root.SetActive(true);
    }

    Transform Rows => F<Transform>(chats, "tchatMessagesTransform");
    /// <summary>
    /// Message texts in row order, oldest first.
    /// </summary>
    string[] Bodies => Rows.Cast<Transform>().Select(r => F<TMP_Text>(r.GetComponent<TchatMessage>(), "text").text).ToArray();
    (bool, bool) Locked => (F<GameObject>(chats, "sendMessagePreventer").activeSelf, !F<TMP_InputField>(chats, "tchatInputField").interactable);

    [Fact]
    public void ClinicCreatesAChatForAnAnimalThenTalksWithTheOwner()
    {
        SetUp();
        BuildChats();
        var dashboard = new GameObject("Dashboard");
        dashboard.SetActive(false);
        var create = Add<CreateChat>(dashboard, ("rowContactPrefab", Prefab<RowContact>()));
        create.gameObject.SetActive(false);
        dashboard.SetActive(true);
        Player.RunSeconds(1f);
        // With no chats yet, the lister shows its empty state.
        Assert.True(F<GameObject>(lister, "noActiveTchats").activeSelf);

        // The client's row is chosen by the filters; the price is typed with tax, the second vet picked.
        create.EnableAndSort("Rex", "Dupont");
        Player.RunSeconds(1f);
        create.priceField.text = "24";
        create.durationField.text = "7";
        // The second dropdown entry is chosen; the metadata check expects vets[1].
        create.vets.value = 1;
        create.CheckValidButton();
        Assert.True(create.createChatButton.interactable);
        // Typing in a filter rebuilds the rows: the choice is gone until a row is picked again.
        create.clientSortField.text = "Dup";
        create.SortClients();
        Assert.False(create.createChatButton.interactable);
        Player.RunFrames(1);
        create.listTransform.GetComponentInChildren<RowContact>().OnSelected();
        Assert.True(create.createChatButton.interactable);
        create.CreateNewChat();
        Wait(() => F<Transform>(chats, "tchatCapsulesTransform").childCount == 1);
        Player.RunSeconds(1f);
        var meta = owner.Call("GET", "talks/metadata")[0];
        // The typed 24 includes tax: 24 / 1.2 = 20 is stored, with 7 days and the chosen vet.
        Assert.Equal((20m, 7, vets[1]), ((decimal)meta["price"], (int)meta["nbDays"], (int)meta["vet"]["id"]));
        Assert.Equal(("Rex", "24€"), (F<TMP_Text>(chats.GetComponent<TchatDetails>(), "animalName").text, F<TMP_Text>(chats.GetComponent<TchatDetails>(), "price").text));
        Assert.False(create.gameObject.activeSelf);
        Assert.True(F<GameObject>(chats, "notPaidTchatObject").activeSelf);

        // The owner pays; the next poll opens the chat.
        int tchat = (int)meta["tchatId"];
        server.MarkTchatPaid(tchat);
        // The owner fetches the payment link, then follows its href.
        owner.Call("GET", (string)owner.Call("GET", $"talks/tchats/{tchat}/payment")["href"]);
        // Thirty seconds let the next poll see the paid chat and enable sending.
        Player.RunSeconds(30f);
        Assert.True(F<Button>(chats, "sendMessageButton").interactable);
        var capsule = F<Transform>(chats, "tchatCapsulesTransform").GetComponentInChildren<TchatCapsule>();
        // The first 20 characters are "Expire le " plus the ten-character French short date seven
        // days ahead.
        Assert.Equal("Expire le " + DateTime.Now.AddDays(7).ToString("d", new CultureInfo("fr")), F<TMP_Text>(capsule, "expirationDate").text[..20]);

        // A message, then locked until edited; the edit carries an image.
        var input = F<TMP_InputField>(chats, "tchatInputField");
        input.text = "Bonjour";
        chats.SendTchatMessage();
        Wait(() => Bodies.Length == 1);
        // After its own message the clinic is locked until the owner answers.
        Assert.Equal((true, true), Locked);
        chats.EditLastMessage();
        Assert.Equal("Bonjour", input.text);
        input.text = "Bonjour, voici la radio";
        var picture = new Texture2D(200, 100);
        string path = System.IO.Path.Combine(dataDir, "radio.png");
        System.IO.Directory.CreateDirectory(dataDir);
        System.IO.File.WriteAllBytes(path, picture.EncodeToPNG());
        var joiner = Add<PieceJointeJoiner>(chats.gameObject, ("manager", chats));
        // The queued path is what the file picker returns on the next pick.
        FileSelector.QueuePick(path);
        joiner.OnLoadClick();
        Wait(() => F<System.Collections.IList>(chats, "allPieces").Count == 1);
        chats.SendTchatMessage();
        // The edit replaces the message instead of adding a row, and carries one image.
        Wait(() => Bodies.SequenceEqual(new[] { "Bonjour, voici la radio" }) && Rows.GetComponentsInChildren<ImageDisplayer>().Length == 1);
        ExecuteEvents.Click(Rows.GetComponentInChildren<ImageDisplayer>());
        var shown = chats.GetComponentInChildren<PieceJointeDisplayer>(true);
        Wait(() => shown.gameObject.activeSelf);
        // The shown image is the 200-pixel-wide picture written above.
        Assert.Equal(200, shown.GetComponentInChildren<ImageDisplayer>().image.sprite.texture.width);

        // The owner answers: the unread badge shows at the next poll, below the clinic's message.
        owner.Call("POST", "talks/messages", new { tchatId = tchat, body = "Merci" });
        Player.RunSeconds(30f);
        Assert.True(F<GameObject>(lister, "tchatsNotification").activeSelf);
        Assert.Equal(new[] { "Bonjour, voici la radio", "Merci" }, Bodies);
        // The owner's answer lifts the lock.
        Assert.Equal((false, false), Locked);

        // A message with quotes, then edited to a folder path: both show as typed.
        input.text = "Il a dit \"bonjour\"";
        chats.SendTchatMessage();
        Wait(() => Bodies.Length == 3);
        Assert.Equal("Il a dit \"bonjour\"", Bodies[2]);
        chats.EditLastMessage();
        Assert.Equal("Il a dit \"bonjour\"", input.text);
        input.text = @"Voir C:\temp\dossier";
        chats.SendTchatMessage();
        Wait(() => input.text == "");
        Assert.Equal(new[] { "Bonjour, voici la radio", "Merci", @"Voir C:\temp\dossier" }, Bodies);

        // An empty message is not sent.
        int sent = requests.Count(r => r.StartsWith("POST /api/talks/messages"));
        input.text = "";
        chats.SendTchatMessage();
        Player.RunSeconds(1f);
        Assert.Equal(sent, requests.Count(r => r.StartsWith("POST /api/talks/messages")));

        // The conversation deleted: the empty state is back.
        GalraVoRequests.DeleteMessages(animal, ClinicManager.Instance.GetClinicId(), _ => lister.ForceUpdate());
        Wait(() => F<GameObject>(lister, "noActiveTchats").activeSelf);
        Assert.Empty(owner.Call("GET", "talks/metadata"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void ChatListPollingGoesOnAfterAFailedRequestAndWhenShownAgain()
    {
        SetUp();
        BuildChats();
        Player.RunSeconds(1f);
        int Polls() => requests.Count(r => r.StartsWith("GET /api/talks/metadata"));

        // One poll without network; the next poll asks again.
        Offline();
        // One polling period passes offline, so at least one poll fails.
        Player.RunSeconds(30f);
        Online();
        int polls = Polls();
        // Polls must still run after the failed one.
        Player.RunSeconds(30f);
        Assert.True(Polls() > polls, "no poll after the failed one");

        // The chat screen hidden then shown again: a chat created meanwhile shows at the next poll.
        lister.gameObject.SetActive(false);
        clinic.Call("POST", "talks/tchats", new { animalId = animal, vetId = vets[0], nbDays = 3, price = 0 });
        lister.gameObject.SetActive(true);
        // Slightly over one period, so a poll runs after the screen is shown again.
        Player.RunSeconds(31f);
        Assert.False(F<GameObject>(lister, "noActiveTchats").activeSelf);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MessagesShowOldestFirstAndTheClinicWaitsAfterItsOwnLastMessage(bool clinicLast)
    {
        SetUp();
        // Messages are posted before the screen is built, so the first load shows them all.
        int tchat = (int)clinic.Call("POST", "talks/tchats", new { animalId = animal, vetId = vets[0], nbDays = 3, price = 0 })["tchatId"];
        owner.Call("POST", "talks/messages", new { tchatId = tchat, body = "1" });
        clinic.Call("POST", "talks/messages", new { tchatId = tchat, body = "2" });
        if (!clinicLast) owner.Call("POST", "talks/messages", new { tchatId = tchat, body = "3" });
        BuildChats();
        Wait(() => Bodies.Length > 0);
        Player.RunSeconds(1f);
        Assert.Equal(clinicLast ? new[] { "1", "2" } : new[] { "1", "2", "3" }, Bodies);
        // The clinic is locked only when its own message is the last one.
        Assert.Equal((clinicLast, clinicLast), Locked);
        // Position 0 is the bottom of the ScrollRect, where the newest message is.
        Assert.Equal(0f, F<ScrollRect>(chats, "scrollRect").verticalNormalizedPosition);
    }

    FilterModule filter;
    HistoriqueInformations history;

    /// <summary>Finished consultations of the two vets, then the history screen.</summary>
    void SetUpHistory()
    {
        SetUp();
        foreach (var (vet, day) in new[] { (0, "2024-03-05"), (1, "2024-03-10"), (0, "2024-04-20") })
        {
            // The server clock is set to each consultation's day, so its finish date is that day.
            server.Clock = () => DateTime.Parse(day + "T10:00:00");
            int id = (int)clinic.Call("POST", "consultations/myself", new { type = "CONSLT", animalId = animal, vetId = vets[vet], scheduldedAt = day + "T10:00:00" })["consultationId"];
            clinic.Call("PATCH", $"live/call/{id}", new { });
            clinic.Call("PATCH", $"live/finish/{id}", new { discount = 0 });
        }
        var screen = new GameObject("Historique");
        // The filter is built before the history, which reads it through filterModule.
        filter = Add<FilterModule>(screen, ("selectPrefab", Prefab<VetoSelect>()));
        history = Add<HistoriqueInformations>(screen, ("filterModule", filter), ("rdvPrefab", Prefab<RDVCard>()));
        Player.RunFrames(2);
    }

    [Fact]
    public void HistoryShowsTheFinishedConsultationsOfTheDatesAndVetsChosen()
    {
        SetUpHistory();
        // from is later than to; the filter orders the two dates itself.
        filter.from.SelectDay(2024, 3, 31);
        filter.to.SelectDay(2024, 3, 1);
        // Reloads the history and returns card dates newest first.
        string[] Cards() { history.UpdateStatistics(); Player.RunSeconds(1f); return F<Transform>(history, "rdvListTransform").GetComponentsInChildren<RDVCard>().Select(c => c.dateTextObject.text).ToArray(); }
        // The April consultation falls outside the range; March 10 and March 5 remain.
        Assert.Equal(new[] { "10/03/2024 10:00", "05/03/2024 10:00" }, Cards());
        // Selecting the first vet leaves only its consultation on March 5.
        ExecuteEvents.Click(filter.selectInstances[0]);
        Assert.Equal(new[] { "05/03/2024 10:00" }, Cards());
        Assert.Empty(Player.Exceptions);
    }

    [Theory]
    [InlineData(1, 31, "", "finishedAtMin=2024-03-01T00:00:00&finishedAtMax=2024-03-31T00:00:00&")]
    [InlineData(31, 1, "01", "finishedAtMin=2024-03-01T00:00:00&finishedAtMax=2024-03-31T00:00:00&vets={0},{1}")]
    public void FilterQueryHasTheOrderedDatesAndTheSelectedVets(int from, int to, string selected, string expected)
    {
        SetUpHistory();
        filter.from.SelectDay(2024, 3, from);
        filter.to.SelectDay(2024, 3, to);
        // Each digit character becomes an index by subtracting '0'.
        foreach (char i in selected) ExecuteEvents.Click(filter.selectInstances[i - '0']);
        // The regex removes time-zone offsets such as +01:00 before each "&", so the expected
        // strings do not depend on the machine's zone.
        Assert.Equal(string.Format(expected, vets[0], vets[1]), Regex.Replace(filter.GetCurrentFilter(), @"[+-]\d\d:\d\d(?=&)", ""));
    }
}
