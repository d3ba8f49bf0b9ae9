using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using GalraVoExample;
using Proyecto26;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 20-23: the owner's upcoming consultations, history, chats and the phone side of a call.</summary>
public class OwnerConsultationTests : AppTest
{
    const string Pw = "motdepasse1", OwnerEmail = "jean@example.org";
    int clinicUserId, vetId, animalId;

    // ---------------------------------------------------------------- set-up helpers

    static T Await<T>(Action<Action<T>> call)
    {
        T result = default; bool done = false;
        call(x => { result = x; done = true; });
        Wait(() => done);
        return result;
    }

    static void Fail(RequestError e) => throw new Exception(e.err.Message + e.err.Response);

    static int Id(JSONObject j) => int.Parse(j["data"]["id"].ToString());

    static int Login(string email, bool owner) => Id(Await<JSONObject>(done =>
    {
        if (owner) OwnerRequests.Connexion(Json(("email", email), ("password", Pw)), done, Fail);
        else GalraVoRequests.Connexion(Json(("email", email), ("password", Pw)), done, Fail);
    }));

    /// <summary>
    /// A clinic (consultation 20 € HT, a vet) and an owner with a cat; clinicSide runs with the
    /// clinic's session, then the owner's app starts on its main panel (prepare builds it).
    /// </summary>
    void SetUp(Action clinicSide, Action<InterfaceManager> prepare = null)
    {
        Start(owner: false);
        clinicUserId = SignInClinic();
        string code = ClinicManager.Instance.GetClinicCode();
        Await<JSONObject>(done => GalraVoRequests.EditTarif(clinicUserId, Json(("password", Pw), ("priceConsultation", "20")), done, Fail));
        vetId = Id(Await<JSONObject>(done => GalraVoRequests.AddVet(Json(("firstname", "Anne"), ("lastname", "Martin")), done, Fail)));
        Await<bool>(done => OwnerRequests.Inscription(Json(("email", OwnerEmail), ("password", Pw), ("firstname", "Jean"),
            ("lastname", "Dupont"), ("civility", "1"), ("clinicCode", code)), () => done(true), Fail));
        int ownerUserId = Login(OwnerEmail, owner: true);
        Await<bool>(done => OwnerRequests.AddAnimal(Json(("name", "Minou"), ("species", "CAT")), () => done(true), Fail));
        animalId = int.Parse(Await<JSONObject>(done => OwnerRequests.GetOwner(ownerUserId, done, Fail))["data"]["animals"].list[0]["id"].ToString());
        Login("clinique@example.org", owner: false);
        clinicSide?.Invoke();
        Login(OwnerEmail, owner: true);
        PlayerPrefs.SetInt("ownerId", ownerUserId);
        Assert.Equal("MainPanel", Restart(owner: true, prepare));
    }

    /// <summary>The clinic books a consultation for the owner's cat (GalraVoRequests, as the clinic app does).</summary>
    int Book(string type, double minutesFromNow)
    {
        JSONObject j = JSONObject.Create();
        j.AddField("scheduldedAt", DateTime.Now.AddMinutes(minutesFromNow).ToString("yyyy-MM-ddTHH:mm:sszzz"));
        j.AddField("vetId", vetId);
        j.AddField("animalId", animalId);
        j.AddField("type", type);
        return int.Parse(Await<JSONObject>(done => GalraVoRequests.CreateConsultation(j, done, Fail))["data"]["consultationId"].ToString());
    }

    // ---------------------------------------------------------------- scene building (what the inspector wires)

    static T Wire<T>(T target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
            for (Type t = target.GetType(); ; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) { f.SetValue(target, value); break; }
            }
        return target;
    }

    static GameObject Child(Transform parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static TMP_Text Text(Transform parent, string text = "") { var t = Child(parent, "Text").AddComponent<TextMeshProUGUI>(); t.text = text; return t; }

    static Button Btn(Transform parent, string name)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<Image>();
        Text(go.transform);
        return go.AddComponent<Button>();
    }

    static RDVCard Card(GameObject go)
    {
        RDVCard c = go.AddComponent<RDVCard>();
        c.dateTextObject = Text(go.transform); c.typeTextObject = Text(go.transform); c.animalTextObject = Text(go.transform);
        c.vetTextObject = Text(go.transform); c.priceTextObject = Text(go.transform);
        return c;
    }

    static RDVCard CardPrefab() => Prefab.Build("RDVCard", go => Card(go)).GetComponent<RDVCard>();

    static CustomPanel Panel(string name, Action<GameObject> build) => Prefab.Build(name, go =>
    {
        go.AddComponent<RectTransform>();
        go.AddComponent<Image>();
        go.AddComponent<CustomPanel>();
        build(go);
    }).GetComponent<CustomPanel>();

    /// <summary>The main panel's appointments tab: list, next card, start and pay buttons, pop-ups.</summary>
    static void RdvTab(GameObject panel, CustomPanel payScreen)
    {
        Transform p = panel.transform;
        GameObject soon = Child(p, "SoonPopUp", false), resume = Child(p, "ReprisePopUp", false);
        GameObject end = Child(p, "EndPopUp", false), start = Child(p, "StartPopUp");
        var lister = Child(p, "RDVList").AddComponent<ConsultationLister>();
        lister.prefab = CardPrefab();
        lister.nextConsult = Card(Child(p, "NextRDV"));
        lister.startConsultButton = Btn(p, "Start");
        lister.payConsultButton = Btn(p, "Pay");
        lister.payConsultButton.gameObject.SetActive(false);
        Wire(lister.payConsultButton.gameObject.AddComponent<Paiement>(), ("paiementScreen", payScreen), ("consultCard", lister.nextConsult));
        Wire(lister, ("soonPopUp", Wire(soon.AddComponent<StartingSoonPopUp>(), ("infosText", Text(soon.transform, "{TYPE} pour {ANIMAL}")))),
            ("reprisePopUp", Wire(resume.AddComponent<StartingSoonPopUp>(), ("infosText", Text(resume.transform, "{ANIMAL}")))),
            ("endPopUp", end), ("noRDVText", Child(p, "NoRDV")));
        Wire(panel.AddComponent<CheckEndConsultation>(), ("endConsultPopUp", end), ("startConsultPopUp", start));
    }

    static CustomPanel PayScreen(CustomPanel okPanel) => Panel("PaymentPanel", go =>
    {
        var pay = go.AddComponent<PaymentRendezVous>();
        go.AddComponent<GalraVoPayment>();
        pay.consultOKPanel = okPanel;
        pay.button = Text(go.transform); pay.animalTextObject = Text(go.transform); pay.consultationTypeTextObject = Text(go.transform);
        pay.clinicTextObject = Text(go.transform); pay.priceTextObject = Text(go.transform); pay.dateTextObject = Text(go.transform);
    });

    T Shown<T>() where T : Component => Host.CurrentPanel(manager).GetComponentInChildren<T>(true);
    GameObject Shown(string name) => Host.CurrentPanel(manager).GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    string Modal() => manager.genericPopUp.gameObject.activeSelf ? manager.genericPopUp.titleTextObject.text : null;

    // ---------------------------------------------------------------- job 20

    [Fact]
    public void UpcomingListShowsTheNextConsultationCancelsOneAndPaysAPendingOne()
    {
        int soon = 0, later = 0;
        SetUp(() => { soon = Book("PREVNT", 10); later = Book("CONSLT", 60 * 48); }, m => RdvTab(m.truePanel.gameObject, PayScreen(Panel("ConsultOKPanel", _ => { }))));
        var lister = Shown<ConsultationLister>();
        Wait(() => lister.transform.childCount == 2);
        Assert.Equal("Conseil", lister.nextConsult.typeTextObject.text);
        Assert.Equal("Dr Anne Martin", lister.nextConsult.vetTextObject.text);
        Assert.True(lister.startConsultButton.interactable);
        Assert.Equal("Conseil pour Minou", Shown("SoonPopUp").GetComponentInChildren<TMP_Text>().text);

        // Cancelling the free one, after confirmation: the paid one (booked by the clinic, pending) comes next.
        RDVCard first = lister.GetComponentsInChildren<RDVCard>().First(c => c.consultationData.id == soon);
        first.CancelAppointment();
        Assert.Equal("Confirmer l'annulation de la consultation ?", Modal());
        manager.genericPopUp.ValidModal();
        Wait(() => lister.transform.childCount == 1 && lister.nextConsult.consultationData.id == later);
        Assert.Contains(requests, l => l.StartsWith($"DELETE /api/consultations/{soon} -> 200"));
        Assert.True(lister.payConsultButton.gameObject.activeSelf);
        Assert.False(lister.startConsultButton.gameObject.activeSelf);

        // Paying: the billing stand-in answers unpaid, then paid once the test says so.
        lister.payConsultButton.GetComponent<Paiement>().ShowScreen();
        Wait(() => Panel() == "PaymentPanel");
        var pay = Shown<PaymentRendezVous>();
        Assert.Equal("<b>Tarif :</b> 24.00€.", pay.priceTextObject.text);
        pay.SubmitConsultation();
        Wait(() => Modal() != null);
        Assert.Equal("Paiement échoué pour raison : 402 - Paiement refusé", Modal());
        manager.genericPopUp.CloseModal();
        server.MarkPaid(later);
        pay.SubmitConsultation();
        Wait(() => Panel() == "ConsultOKPanel");
        Assert.Empty(Player.Exceptions);
    }

    [Theory]
    [InlineData("PREVNT", 10, false, false, "start soon")]
    [InlineData("PREVNT", 30, false, false, "")]
    [InlineData("PREVNT", -5, true, false, "start resume")]
    [InlineData("CONSLT", 10, false, false, "pay")]
    [InlineData("PREVNT", 10, false, true, "start end")]
    public void NextConsultationOpensFifteenMinutesBeforeAndSwapsToPayWhilePending(string type, int minutes, bool started, bool callEnded, string expected)
    {
        SetUp(() =>
        {
            int id = Book(type, minutes);
            if (started) Await<JSONObject>(done => GalraVoRequests.LiveCall(id, done, Fail));
        }, m => RdvTab(m.truePanel.gameObject, null));
        var lister = Shown<ConsultationLister>();
        Wait(() => lister.nextConsult.consultationData != null);
        if (callEnded)
        {
            // The call's end panel holds the same tab and gets the consultation (CheckEndConsultation).
            manager.ShowScreen(Panel("EndPanel", go => RdvTab(go, null)), lister.nextConsult.consultationData);
            Wait(() => Panel() == "EndPanel");
            lister = Shown<ConsultationLister>();
            Wait(() => lister.nextConsult.consultationData != null);
            Assert.False(Shown("StartPopUp").activeSelf);
        }
        Button start = lister.startConsultButton;
        string shown = string.Join(" ", new[] { start.gameObject.activeSelf && start.interactable ? "start" : null,
            Shown("SoonPopUp").activeSelf ? "soon" : null, Shown("ReprisePopUp").activeSelf ? "resume" : null,
            lister.payConsultButton.gameObject.activeSelf ? "pay" : null, Shown("EndPopUp").activeSelf ? "end" : null }.Where(s => s != null));
        Assert.Equal(expected, shown);
        Assert.Equal(started ? "Reprendre la consultation" : "", start.GetComponentInChildren<TMP_Text>(true).text);
    }

    // ---------------------------------------------------------------- job 21

    [Fact]
    public void HistoryListsHungUpConsultationsAsPastAndTheOthersAsFuture()
    {
        SetUp(() =>
        {
            int done = Book("PREVNT", -30);
            Await<JSONObject>(d => GalraVoRequests.LiveCall(done, d, Fail));
            Await<JSONObject>(d => GalraVoRequests.LiveHangUp(done, d, Fail));
            Book("CONSLT", 60 * 24);
        }, m => Prefab.Build("History", go =>
        {
            go.transform.SetParent(m.truePanel.transform);
            var history = go.AddComponent<ConsultationsHistory>();
            history.pastConsultations = Child(go.transform, "Past").transform;
            history.futureConsultations = Child(go.transform, "Future").transform;
            history.pastConsultationPrefab = history.futureConsultationPrefab = CardPrefab();
            Wire(history, ("noRDVText", Child(go.transform, "NoRDV")));
        }));
        var history = Shown<ConsultationsHistory>();
        Wait(() => history.pastConsultations.childCount + history.futureConsultations.childCount == 2);
        Assert.Equal("Conseil", history.pastConsultations.GetComponentInChildren<RDVCard>().typeTextObject.text);
        Assert.Equal("Consultation", history.futureConsultations.GetComponentInChildren<RDVCard>().typeTextObject.text);
        Assert.False(Shown("NoRDV").activeSelf);
        Assert.Empty(Player.Exceptions);
    }

    // ---------------------------------------------------------------- job 22

    /// <summary>The clinic opens a chat (created daysAgo, 3 days long); its id.</summary>
    int NewTchat(string price, int daysAgo = 0)
    {
        server.Clock = () => DateTime.Now.AddDays(-daysAgo);
        var r = Await<ResponseHelper>(done => GalraVoRequests.CreateTchat(Json(("animalId", animalId + ""), ("vetId", vetId + ""), ("nbDays", "3"), ("price", price)), done, Fail));
        server.Clock = () => DateTime.Now;
        return int.Parse(new JSONObject(r.Text)["data"]["tchatId"].ToString());
    }

    /// <summary>The clinic writes in the chat over HTTP, as its app does, with its own session.</summary>
    void ClinicWrites(int tchat, string body)
    {
        using var http = new HttpClient();
        var login = http.PostAsync(server.Url + "/api/auth/login", new StringContent("{\"data\":{\"email\":\"clinique@example.org\",\"password\":\"" + Pw + "\"}}")).Result;
        http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", login.Headers.GetValues("Authorization").First());
        http.PostAsync(server.Url + "/api/talks/messages", new StringContent($"{{\"data\":{{\"tchatId\":{tchat},\"body\":\"{body}\"}}}}")).Result.EnsureSuccessStatusCode();
    }

    /// <summary>The chat list poller on the canvas, the main panel's chats tab and the screens a chat opens.</summary>
    static void ChatsTab(InterfaceManager m)
    {
        Child(m.transform, "TchatsLister").AddComponent<TchatsLister>();
        CustomPanel paid = Panel("TchatPaidPanel", _ => { });
        CustomPanel pay = Panel("TchatPayPanel", go =>
        {
            go.AddComponent<GalraVoPayment>();
            var p = Wire(go.AddComponent<PaymentTchat>(), ("tchatPaidPanel", paid));
            p.animalTextObject = Text(go.transform); p.clinicTextObject = Text(go.transform); p.priceTextObject = Text(go.transform); p.durationTextObject = Text(go.transform);
        });
        var row = Prefab.Build("Message", r => Wire(r.AddComponent<RectTransform>().gameObject.AddComponent<TchatMessage>(), ("layoutGroup", r.AddComponent<VerticalLayoutGroup>()),
            ("text", Text(r.transform)), ("dateName", Text(r.transform)), ("backgroundImage", Child(r.transform, "Bg").AddComponent<Image>()),
            ("attachmentText", Text(r.transform)), ("attachmentsTransform", Child(r.transform, "Atts").transform), ("attachmentParent", Child(r.transform, "AttsBox").transform),
            ("attachmentPrefab", Prefab.Build("Thumb", t => t.AddComponent<ImageDisplayer>().image = t.AddComponent<Image>()).GetComponent<ImageDisplayer>())));
        var holder = Prefab.Build("Piece", h => Wire(h.AddComponent<PieceJointeHolder>(), ("text", Text(h.transform))));
        CustomPanel chat = Panel("TchatPanel", go => Wire(go.AddComponent<MobilePieceJointeJoiner>(), ("manager", Wire(go.AddComponent<MobileTchatLister>(),
            ("tchatMessagesTransform", Child(go.transform, "Rows").transform), ("tchatMessagePrefab", row.GetComponent<TchatMessage>()),
            ("tchatInputField", Child(go.transform, "Input").AddComponent<TMP_InputField>()), ("sendMessagePreventer", Child(go.transform, "Preventer", false)),
            ("closedTchatObject", Child(go.transform, "Closed", false)), ("sendMessageButton", Btn(go.transform, "Send")), ("sendFileButton", Btn(go.transform, "File")),
            ("piecesJointesTransform", Child(go.transform, "Pieces").transform), ("pieceJointeHolderPrefab", holder.GetComponent<PieceJointeHolder>()),
            ("scrollRect", Child(go.transform, "Scroll").AddComponent<ScrollRect>()), ("expirationDate", Text(go.transform))))));
        var capsule = Prefab.Build("Capsule", c => Wire(c.AddComponent<TchatCapsule>(), ("newMessagesNotification", Child(c.transform, "New")),
            ("expirationDate", Text(c.transform)), ("status", Text(c.transform)), ("pastilleNotif", Child(c.transform, "Dot").AddComponent<Image>())));
        Prefab.Build("Tchats", go =>
        {
            go.transform.SetParent(m.truePanel.transform);
            Wire(go.AddComponent<TchatsManager>(), ("isMobile", true), ("tchatCapsulesTransform", Child(go.transform, "Capsules").transform),
                ("tchatCapsulePrefab", capsule.GetComponent<TchatCapsule>()), ("tchatScreen", chat), ("tchatPaymentScreen", pay));
        });
    }

    TchatCapsule Capsule(string status)
    {
        TchatCapsule c = null;
        Wait(() => (c = Shown<TchatsManager>()?.GetComponentInChildren<TchatCapsule>()) != null && c.GetComponentsInChildren<TMP_Text>()[1].text == status, 40f);
        return c;
    }

    [Fact]
    public void ChatIsPaidThenWrittenInWithAGalleryImageAndRefetchedOnTheClinicsReply()
    {
        int tchat = 0;
        SetUp(() => tchat = NewTchat("12"), ChatsTab);
        Capsule("En attente").Select();
        Wait(() => Panel() == "TchatPayPanel");
        var pay = Shown<PaymentTchat>();
        Assert.Equal("<b>Tarif :</b> 14.4 €.", pay.priceTextObject.text);
        pay.SubmitConsultation();
        Wait(() => Modal() != null);
        Assert.Equal("Paiement échoué pour raison : 402 - Paiement refusé", Modal());
        manager.genericPopUp.CloseModal();
        server.MarkTchatPaid(tchat);
        pay.SubmitConsultation();
        Wait(() => Panel() == "TchatPaidPanel");

        // Back on the chats tab, the next poll shows it paid; it opens the messages screen.
        manager.ShowScreen(manager.truePanel);
        Capsule("Actif").Select();
        Wait(() => Panel() == "TchatPanel");
        var chat = Shown<MobileTchatLister>();
        Assert.StartsWith("Ce tchat expirera le : ", chat.GetComponentsInChildren<TMP_Text>().Last().text);

        string picture = Path.Combine(dataDir, "chat.png");
        File.WriteAllBytes(picture, new Texture2D(8, 8).EncodeToPNG());
        EasyMobile.Media.Gallery.QueuePick(picture);
        chat.GetComponent<MobilePieceJointeJoiner>().AskForImage();
        Transform rows = Shown("Rows").transform;
        Wait(() => Shown("Pieces").transform.childCount == 1);
        Shown<TMP_InputField>().text = "Bonjour";
        chat.SendTchatMessage();
        Wait(() => rows.childCount == 1 && requests.Any(l => l.Contains("/attachments -> 201")));
        Assert.True(Shown("Preventer").activeSelf);

        // The clinic answers: the chat list flags it unread and the screen fetches the messages again.
        ClinicWrites(tchat, "Bonsoir");
        Wait(() => rows.childCount == 2, 40f);
        Assert.Equal(new[] { "Bonjour", "Bonsoir" }, rows.GetComponentsInChildren<TchatMessage>().Select(r => r.GetComponentInChildren<TMP_Text>().text));
        Assert.NotNull(rows.GetChild(0).GetComponentInChildren<ImageDisplayer>().image.sprite);
        Assert.False(Shown("Preventer").activeSelf);
    }

    [Theory]
    [InlineData(0, "Actif", "Ce tchat expirera le : ")]
    [InlineData(10, "Expiré", "Ce tchat a expiré le : ")]
    public void ChatOpensWithItsExpiryState(int daysAgo, string status, string expiry)
    {
        SetUp(() => NewTchat("0", daysAgo), ChatsTab);
        Capsule(status).Select();
        Wait(() => Panel() == "TchatPanel");
        Assert.StartsWith(expiry, Shown<MobileTchatLister>().GetComponentsInChildren<TMP_Text>().Last().text);
        Assert.Equal(daysAgo > 0, Shown("Closed").activeSelf);
        Assert.Equal(daysAgo == 0, Shown("Send").GetComponent<Button>().interactable);
    }

    // ---------------------------------------------------------------- job 23

    /// <summary>One side of the live call (CallApp, CallManager, CallStateHandler, camera) and the image its state flips.</summary>
    (CallStateHandler, Transform) LiveSide(bool phone, Consultation c)
    {
        GameObject go = Child(Host.CurrentPanel(manager).transform, phone ? "Phone" : "Clinic", false);
        var app = go.AddComponent<CallApp>();
        app.callManager = Wire(go.AddComponent<CallManager>(), ("callApp", app), ("hangUpPopUp", Child(go.transform, "HangUp", false).AddComponent<HangUpPopUp>()));
        var state = Wire(go.AddComponent<CallStateHandler>(), ("isMobile", phone), ("galraVoCam", go.AddComponent<CameraGalraVo>()), ("callApp", app), ("callManager", app.callManager));
        GameObject image = Child(go.transform, "Image");
        Wire<MonoBehaviour>(phone ? image.AddComponent<IOSAdjust>() : image.AddComponent<ImageAdjusterGalraVo>(), ("stateHandler", state));
        go.SetActive(true);
        app.callManager.ReceivedPayload(c);
        return (state, image.transform);
    }

    [Fact]
    public void PhoneStartsOnTheFrontCameraAndSwitchingFlipsBothSidesImages()
    {
        SetUp(() => Book("PREVNT", 5));
        Consultation c = Await<System.Collections.Generic.List<Consultation>>(done => OwnerManager.Instance.consultationsManager.GetAllConsultations(done, "finishedAt=%00"))[0];
        var (phone, selfView) = LiveSide(true, c);
        var (clinic, phoneView) = LiveSide(false, c);
        CameraGalraVo cam = phone.GetComponent<CameraGalraVo>();
        Assert.Equal("Front Camera", cam.GetTexture().deviceName);
        Wait(() => clinic.GetMobileState()?.isShowing == true);
        Assert.Equal((new Vector3(-1, -1, 1), new Vector3(1, 1, 1)), (selfView.localScale, phoneView.localScale));

        cam.NextCamera();
        Assert.Equal(new Vector3(-1, 1, 1), selfView.localScale);
        Wait(() => !clinic.GetMobileState().isFrontFacing);
        Assert.Equal(new Vector3(1, -1, 1), phoneView.localScale);
        Assert.Contains(requests, l => l.StartsWith($"PATCH /api/live/call/{c.id} -> 200"));
        Assert.Empty(Player.Exceptions);
    }
}
