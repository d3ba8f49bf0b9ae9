/*
 * Runs the owner app end to end against the test server, covering consultations, history, chats
 * and the phone side of a live call. SetUp signs in a clinic, sets its price and adds a vet,
 * registers an owner with a cat, lets the clinic act, then restarts the app as the owner with
 * hand-built screens. Ui wires components by reflection the way the inspector would, and RdvTab,
 * ChatsTab and LiveSide build the screens under test from it. Await and Wait turn callback
 * requests into blocking steps, so each call completes before the next begins. Requests go out as
 * whichever account Login signed in last, which is why clinic-side work is wrapped in logins
 * (AsClinic).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GalraVoExample;
using Proyecto26;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The owner's consultations, history, chats, phone side of a call.</summary>
public class OwnerConsultationTests : AppTest
{
    /// <summary>
    /// Every account uses this one password, and Login depends on that.
    /// </summary>
    const string Pw = "motdepasse1", OwnerEmail = "jean@example.org", ClinicEmail = "clinique@example.org";
    /// <summary>
    /// SetUp fills these, and Book and NewTchat read them; each test's instance gets its own pair.
    /// </summary>
    int vetId, animalId;

    /// <summary>
    /// Puts front-facing cameras first again before the base disposal, so a test that reversed the
    /// installed list does not change the order the next test sees.
    /// </summary>
    public override void Dispose() { WebCamTexture.Installed.Sort((a, b) => b.isFrontFacing.CompareTo(a.isFrontFacing)); base.Dispose(); }

    /// <summary>
    /// Hands the call a callback that stores the value and sets a flag, then Wait runs frames until
    /// the flag is set; the result is whatever the callback received.
    /// </summary>
    static T Await<T>(Action<Action<T>> call)
    {
        T result = default; bool done = false;
        call(x => { result = x; done = true; });
        Wait(() => done);
        return result;
    }

    /// <summary>
    /// Every request's failure callback: it turns the request error into an exception that carries
    /// its message.
    /// </summary>
    static void Fail(RequestError e) => throw new Exception(e.err.Message);
    /// <summary>
    /// Reads data[key] from a response through ToString and int.Parse, with "id" by default and
    /// "tchatId" for chat creation.
    /// </summary>
    static int Id(JSONObject j, string key = "id") => int.Parse(j["data"][key].ToString());

    /// <summary>
    /// Signs in through the given endpoint (owner or clinic) with the shared password, blocks until
    /// it answers, and returns the user id. The account switches that follow all depend on this
    /// call.
    /// </summary>
    static int Login(string email, Action<JSONObject, Action<JSONObject>, Action<RequestError>> connexion) =>
        Id(Await<JSONObject>(d => connexion(Json(("email", email), ("password", Pw)), d, Fail)));

    /// <summary>A clinic (consultation 20 € HT, a vet), an owner with a cat, clinicSide, then the owner's app.</summary>
    void SetUp(Action clinicSide, Action<InterfaceManager> prepare = null)
    {
        // Starts as the clinic app, so the clinic-side requests can run before the owner app is
        // built.
        Start(owner: false);
        int clinicUser = SignInClinic();
        // The owner-side price checks rely on this 20: it shows as 24.00 for a consultation.
        Await<JSONObject>(d => GalraVoRequests.EditTarif(clinicUser, Json(("password", Pw), ("priceConsultation", "20")), d, Fail));
        vetId = Id(Await<JSONObject>(d => GalraVoRequests.AddVet(Json(("firstname", "Anne"), ("lastname", "Martin")), d, Fail)));
        // Registers with the clinic's code, which ties the owner to this clinic. Inscription's
        // success callback takes no value, so it is adapted to Await<bool>.
        Await<bool>(d => OwnerRequests.Inscription(Json(("email", OwnerEmail), ("password", Pw), ("firstname", "Jean"),
            ("lastname", "Dupont"), ("civility", "1"), ("clinicCode", ClinicManager.Instance.GetClinicCode())), () => d(true), Fail));
        int ownerUser = Login(OwnerEmail, OwnerRequests.Connexion);
        Await<bool>(d => OwnerRequests.AddAnimal(Json(("name", "Minou"), ("species", "CAT")), () => d(true), Fail));
        // Takes the owner's first animal as the cat, so the owner must have exactly this one.
        animalId = int.Parse(Await<JSONObject>(d => OwnerRequests.GetOwner(ownerUser, d, Fail))["data"]["animals"].list[0]["id"].ToString());
        // The clinic signs back in so that clinicSide books as the clinic.
        Login(ClinicEmail, GalraVoRequests.Connexion);
        clinicSide();
        Login(OwnerEmail, OwnerRequests.Connexion);
        // Stores the owner id so the restarted owner app uses this account.
        PlayerPrefs.SetInt("ownerId", ownerUser);
        // The owner app must open on MainPanel. prepare adds the UI under test to the manager.
        Assert.Equal("MainPanel", Restart(owner: true, prepare));
    }

    /// <summary>The clinic books a consultation for the cat.</summary>
    int Book(string type, double minutes) => Id(Await<JSONObject>(d => GalraVoRequests.CreateConsultation(Json(("type", type), ("vetId", vetId + ""),
        ("animalId", animalId + ""), ("scheduldedAt", DateTime.Now.AddMinutes(minutes).ToString("yyyy-MM-ddTHH:mm:sszzz"))), d, Fail)));

    /// <summary>Wires as the inspector does: the given fields, and a child named after each other UI field.</summary>
    static T Ui<T>(T c, params (string field, object value)[] given) where T : Component
    {
        // DeclaredOnly, together with the walk up the base types, visits each field once. The walk
        // stops at MonoBehaviour, so Unity's own fields are left alone.
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(all).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
            {
                // A field named in given takes that value. The pattern on field rejects the
                // default tuple that FirstOrDefault returns when no name matches.
                if (given.FirstOrDefault(g => g.field == f.Name) is { field: not null } g) f.SetValue(c, g.value);
                else if (f.FieldType.Namespace is "UnityEngine" or "UnityEngine.UI" or "TMPro" && f.GetValue(c) == null)
                {
                    // Only null fields of UnityEngine, UI or TMPro types get a child named after
                    // the field; set references and other fields are left as they are.
                    GameObject go = Child(c.transform, f.Name);
                    // A Button gets a Text child with a TextMeshProUGUI, so code that reads its
                    // label through GetComponentInChildren<TMP_Text> finds one.
                    if (f.FieldType == typeof(Button)) Child(go.transform, "Text").AddComponent<TextMeshProUGUI>();
                    // GameObject fields take the child, Transform-typed fields its transform, and
                    // component fields a new component. TMP_Text is abstract, so a TextMeshProUGUI
                    // is added in its place.
                    f.SetValue(c, f.FieldType == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(f.FieldType) ? go.transform
                        : go.AddComponent(f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType));
                }
            }
        return c;
    }

    /// <summary>
    /// The RectTransform makes the child a UI element, and SetParent(false) keeps its local values.
    /// Pop-ups pass active false so they start hidden.
    /// </summary>
    static GameObject Child(Transform parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>().SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Gives the prefab root a RectTransform before build runs, so the UI components added in build
    /// sit on a UI transform.
    /// </summary>
    static GameObject Build(string name, Action<GameObject> build) => Prefab.Build(name, go => { go.AddComponent<RectTransform>(); build(go); });

    static RDVCard CardPrefab() => Build("RDVCard", go => Ui(go.AddComponent<RDVCard>())).GetComponent<RDVCard>();

    /// <summary>
    /// Builds a panel prefab from an Image and a CustomPanel, and build then adds the panel's own
    /// content.
    /// </summary>
    static CustomPanel Panel(string name, Action<GameObject> build) =>
        Build(name, go => build(go.AddComponent<Image>().gameObject.AddComponent<CustomPanel>().gameObject)).GetComponent<CustomPanel>();

    /// <summary>The main panel's appointments tab: list, next card, start and pay buttons, pop-ups.</summary>
    static void RdvTab(GameObject panel)
    {
        Transform p = panel.transform;
        // The three pop-ups start hidden, and the tests read their activeSelf to see which ones
        // the lister turned on.
        GameObject soon = Child(p, "SoonPopUp", false), resume = Child(p, "ReprisePopUp", false), end = Child(p, "EndPopUp", false);
        // A successful payment leads to ConsultOKPanel, which the payment tests wait for.
        CustomPanel ok = Panel("ConsultOKPanel", _ => { }), pay = Panel("PaymentPanel",
            go => Ui(go.AddComponent<GalraVoPayment>().gameObject.AddComponent<PaymentRendezVous>(), ("consultOKPanel", ok)));
        // Lister fields not given here become children of RDVList itself; the loop below moves
        // them out.
        var lister = Ui(Child(p, "RDVList").AddComponent<ConsultationLister>(), ("prefab", CardPrefab()),
            ("nextConsult", Ui(Child(p, "NextRDV").AddComponent<RDVCard>())), ("endPopUp", end),
            ("soonPopUp", Ui(soon.AddComponent<StartingSoonPopUp>())), ("reprisePopUp", Ui(resume.AddComponent<StartingSoonPopUp>())));
        // The list's children are the cards.
        foreach (Transform t in lister.transform.Cast<Transform>().ToList()) t.SetParent(p, false);
        // A template the pop-up fills in; the tests expect it to read "Conseil pour Minou" for a
        // PREVNT.
        soon.GetComponentInChildren<TMP_Text>(true).text = "{TYPE} pour {ANIMAL}";
        // The pay button starts hidden, and the lister is expected to show it only when the next
        // consultation is unpaid.
        lister.payConsultButton.gameObject.SetActive(false);
        // Paiement on the pay button opens the payment panel for the consultation on the next
        // card.
        Ui(lister.payConsultButton.gameObject.AddComponent<Paiement>(), ("paiementScreen", pay), ("consultCard", lister.nextConsult));
        Ui(panel.AddComponent<CheckEndConsultation>(), ("endConsultPopUp", end));
    }

    /// <summary>
    /// Searches the current panel for the component, including inactive children.
    /// </summary>
    T Shown<T>() where T : Component => Host.CurrentPanel(manager).GetComponentInChildren<T>(true);
    /// <summary>
    /// Returns the first object with that name under the current panel, inactive ones included;
    /// First throws if there is none.
    /// </summary>
    GameObject Shown(string name) => Host.CurrentPanel(manager).GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    /// <summary>
    /// Returns the generic modal's title while it is open, or null when it is closed; tests wait on
    /// this value.
    /// </summary>
    string Modal() => manager.genericPopUp.gameObject.activeSelf ? manager.genericPopUp.titleTextObject.text : null;

    /// <summary>
    /// Submits once and expects the refusal modal, closes it, marks the item paid on the server,
    /// submits again, and waits for the panel shown on success.
    /// </summary>
    void PayRefusedThenPaid(Action submit, Action markPaid, string paidPanel)
    {
        submit();
        Wait(() => Modal() != null);
        Assert.Equal("Paiement échoué pour raison : 402 - Paiement refusé", Modal());
        manager.genericPopUp.CloseModal();
        markPaid();
        submit();
        Wait(() => Panel() == paidPanel);
    }

    [Fact]
    public void UpcomingListCancelsOneAndPaysThePendingOne()
    {
        int soon = 0, later = 0;
        // One PREVNT in 10 minutes and one CONSLT in 48 hours (60 × 48 minutes).
        SetUp(() => { soon = Book("PREVNT", 10); later = Book("CONSLT", 60 * 48); }, m => RdvTab(m.truePanel.gameObject));
        var lister = Shown<ConsultationLister>();
        // Waits for two cards, which appear once the first poll has answered.
        Wait(() => lister.transform.childCount == 2);
        RDVCard card = lister.nextConsult;
        Consultation next = card.consultationData;
        // The clinic-booked consultation arrives with requestedByClinic true and price 0.
        Assert.Equal((soon, Consultation.STATUS.SCHEDULED, true, 0f, "Clinique du Parc"), (next.id, next.status, next.requestedByClinic, next.price, next.clinicName));
        Assert.Equal(("Conseil", "Dr Anne Martin"), (card.typeTextObject.text, card.vetTextObject.text));
        Assert.Equal("Conseil pour Minou", Shown("SoonPopUp").GetComponentInChildren<TMP_Text>().text);

        // Once cancelled, the paid one (booked by the clinic: pending) is next.
        lister.GetComponentsInChildren<RDVCard>().First(c => c.consultationData.id == soon).CancelAppointment();
        // Cancelling asks for confirmation first, and nothing is sent until ValidModal.
        Assert.Equal("Confirmer l'annulation de la consultation ?", Modal());
        manager.genericPopUp.ValidModal();
        // After the DELETE the list shrinks to one card, and the 48-hour booking becomes
        // nextConsult.
        Wait(() => lister.transform.childCount == 1 && lister.nextConsult.consultationData.id == later);
        // The request log holds method, path and status, so this proves the server accepted the
        // deletion.
        Assert.Contains(requests, l => l.StartsWith($"DELETE /api/consultations/{soon} -> 200"));

        lister.payConsultButton.GetComponent<Paiement>().ShowScreen();
        Wait(() => Panel() == "PaymentPanel");
        var pay = Shown<PaymentRendezVous>();
        // The clinic's price of 20 shows as 24.00: the expected amount is the set price times 1.2.
        Assert.Equal("<b>Tarif :</b> 24.00€.", pay.priceTextObject.text);
        PayRefusedThenPaid(pay.SubmitConsultation, () => server.MarkPaid(later), "ConsultOKPanel");
        // No exception was logged anywhere during the flow.
        Assert.Empty(Player.Exceptions);
    }

    /// <summary>Acts as the clinic, then signs the owner back in.</summary>
    static void AsClinic(Action act)
    {
        // The clinic acts between two logins, so the app's later polls go out as the owner again.
        Login(ClinicEmail, GalraVoRequests.Connexion);
        act();
        Login(OwnerEmail, OwnerRequests.Connexion);
    }

    [Fact]
    public void EachPollSetsTheEmptyTextAndTheStartOrPayButton()
    {
        int only = 0, pending = 0, paid = 0;
        SetUp(() => only = Book("PREVNT", 60), m => RdvTab(m.truePanel.gameObject));
        var lister = Shown<ConsultationLister>();
        Wait(() => lister.transform.childCount == 1);
        // The clinic cancels through OwnerRequests.CancelConsultation while it is signed in.
        AsClinic(() => Await<JSONObject>(d => OwnerRequests.CancelConsultation(only, d, Fail)));
        // Waits up to 40 seconds for the lister's next poll to drop the card.
        Wait(() => lister.transform.childCount == 0, 40f);
        Assert.True(Shown("noRDVText").activeSelf);

        // The owner asks (paid), the clinic books a pending one before it and starts the asked one.
        paid = Id(Await<JSONObject>(d => OwnerRequests.ScheduleConsultation(Json(("type", "CONSLT"), ("animalId", animalId + "")), d, Fail)));
        // Marks it paid on the server, then opens its payment link once below.
        server.MarkPaid(paid);
        var href = Await<JSONObject>(d => OwnerRequests.GetRequest($"consultations/{paid}/newPayment", d, Fail))["data"]["href"];
        // Requests the payment href with redirects turned off, so only the first response is
        // fetched.
        new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false }).GetAsync(href.GetCleanString()).Wait();
        AsClinic(() =>
        {
            // Ten minutes in the past, so it sorts before the asked one, which is assigned to five
            // minutes ago.
            pending = Book("CONSLT", -10);
            Await<JSONObject>(d => GalraVoRequests.AssignConsultation(paid, Json(("vetId", vetId + ""),
                ("scheduldedAt", DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-ddTHH:mm:sszzz"))), d, Fail));
            // LiveCall starts the asked consultation; this is what gives the start button its
            // resume label later.
            Await<JSONObject>(d => GalraVoRequests.LiveCall(paid, d, Fail));
        });
        Wait(() => lister.nextConsult.consultationData?.id == pending, 40f);
        // With the unpaid pending one first, only the pay button shows.
        Assert.Equal((false, true), (lister.startConsultButton.gameObject.activeSelf, lister.payConsultButton.gameObject.activeSelf));
        AsClinic(() => Await<JSONObject>(d => OwnerRequests.CancelConsultation(pending, d, Fail)));
        Wait(() => lister.nextConsult.consultationData.id == paid, 40f);
        // Once the paid, started one is next, only the start button shows, with the resume label.
        Assert.Equal((true, false), (lister.startConsultButton.gameObject.activeSelf, lister.payConsultButton.gameObject.activeSelf));
        Assert.Equal("Reprendre la consultation", lister.startConsultButton.GetComponentInChildren<TMP_Text>().text);
        // A direct request for future consultations must still succeed after all these changes.
        Await<JSONObject>(d => OwnerRequests.GetFutureConsultations(d, Fail));
        Assert.Empty(Player.Exceptions);
    }

    /// <summary>
    /// Cases: 10 minutes ahead is within 15, so start plus soon; 30 minutes is not, so nothing;
    /// started 5 minutes ago gives start plus resume; an unpaid clinic CONSLT gives pay only; on
    /// the end panel, the end pop-up replaces soon.
    /// </summary>
    [Theory]
    [InlineData("PREVNT", 10, false, false, "start soon")]
    [InlineData("PREVNT", 30, false, false, "")]
    [InlineData("PREVNT", -5, true, false, "start resume")]
    [InlineData("CONSLT", 10, false, false, "pay")]
    [InlineData("PREVNT", 10, false, true, "start end")]
    public void NextConsultationOpens15MinutesBeforeOrAsksForPayment(string type, int minutes, bool started, bool ended, string expected)
    {
        SetUp(() =>
        {
            int id = Book(type, minutes);
            // A started case is put live before the owner app opens.
            if (started) Await<JSONObject>(d => GalraVoRequests.LiveCall(id, d, Fail));
        }, m => RdvTab(m.truePanel.gameObject));
        var lister = Shown<ConsultationLister>();
        Wait(() => lister.nextConsult.consultationData != null);
        if (ended)
        {
            // The call's end panel gets the consultation (CheckEndConsultation).
            manager.ShowScreen(Panel("EndPanel", RdvTab), lister.nextConsult.consultationData);
            // The end panel is built with its own RdvTab, so lister is read again from that panel.
            Wait(() => Panel() == "EndPanel" && (lister = Shown<ConsultationLister>()).nextConsult.consultationData != null);
            // The start pop-up stays hidden on the end panel.
            Assert.False(Shown("startConsultPopUp").activeSelf);
        }
        Button start = lister.startConsultButton;
        // Names each visible element in a fixed order, so a single string captures the whole
        // state, for example "start soon".
        string shown = string.Join(" ", new[] { start.gameObject.activeSelf && start.interactable ? "start" : null,
            Shown("SoonPopUp").activeSelf ? "soon" : null, Shown("ReprisePopUp").activeSelf ? "resume" : null,
            lister.payConsultButton.gameObject.activeSelf ? "pay" : null, Shown("EndPopUp").activeSelf ? "end" : null }.Where(s => s != null));
        Assert.Equal(expected, shown);
        // The start label stays blank unless the consultation was started.
        Assert.Equal(started ? "Reprendre la consultation" : "", start.GetComponentInChildren<TMP_Text>(true).text);
    }

    [Fact]
    public void SoonPopUpNamesTheNextConsultationOnceTheFirstIsCancelled()
    {
        int first = 0;
        // The URGNCY five minutes later becomes next once the first is cancelled.
        SetUp(() => { first = Book("PREVNT", 5); Book("URGNCY", 10); }, m => RdvTab(m.truePanel.gameObject));
        var lister = Shown<ConsultationLister>();
        Wait(() => lister.nextConsult.consultationData?.id == first);
        TMP_Text text = Shown("SoonPopUp").GetComponentInChildren<TMP_Text>();
        Assert.Equal("Conseil pour Minou", text.text);

        // Once the first is cancelled, the pop-up names the next one.
        AsClinic(() => Await<JSONObject>(d => OwnerRequests.CancelConsultation(first, d, Fail)));
        // The text object is the same one throughout, so the assertion shows it was rewritten in
        // place.
        Wait(() => lister.nextConsult.consultationData.id != first, 40f);
        Assert.Equal("Urgence pour Minou", text.text);
    }

    [Fact]
    public void HistoryShowsHungUpConsultationsAsPast()
    {
        SetUp(() =>
        {
            // Booked 30 minutes ago, started and hung up, so it ends HANGED and belongs in the
            // past list.
            int done = Book("PREVNT", -30);
            Await<JSONObject>(d => GalraVoRequests.LiveCall(done, d, Fail));
            Await<JSONObject>(d => GalraVoRequests.LiveHangUp(done, d, Fail));
            // One day ahead, so it lands in the future list.
            Book("CONSLT", 60 * 24);
        }, m => Ui(Child(m.truePanel.transform, "History").AddComponent<ConsultationsHistory>(), ("pastConsultationPrefab", CardPrefab()), ("futureConsultationPrefab", CardPrefab())));
        var history = Shown<ConsultationsHistory>();
        // Waits until both lists together hold the two cards.
        Wait(() => history.pastConsultations.childCount + history.futureConsultations.childCount == 2);
        RDVCard past = history.pastConsultations.GetComponentInChildren<RDVCard>(), future = history.futureConsultations.GetComponentInChildren<RDVCard>();
        Assert.Equal(("Conseil", Consultation.STATUS.HANGED, "Consultation"), (past.typeTextObject.text, past.consultationData.status, future.typeTextObject.text));
        Assert.False(Shown("noRDVText").activeSelf);
    }

    /// <summary>The clinic opens a 3-day chat (created daysAgo); its id.</summary>
    int NewTchat(string price, int daysAgo = 0)
    {
        // Moves the server clock back so the chat is created daysAgo days earlier, then restores
        // it. With 3 days and daysAgo 10, the chat has already expired.
        server.Clock = () => DateTime.Now.AddDays(-daysAgo);
        // The answer comes back as a raw response, so its text is parsed before the tchatId is
        // read.
        var r = Await<ResponseHelper>(d => GalraVoRequests.CreateTchat(Json(("animalId", animalId + ""), ("vetId", vetId + ""), ("nbDays", "3"), ("price", price)), d, Fail));
        server.Clock = () => DateTime.Now;
        return Id(new JSONObject(r.Text), "tchatId");
    }

    /// <summary>Chat list poller, chats tab and the screens a chat opens.</summary>
    static void ChatsTab(InterfaceManager m)
    {
        // The chat list poller sits on the manager, outside the panels, so it keeps running when
        // screens change.
        Child(m.transform, "TchatsLister").AddComponent<TchatsLister>();
        CustomPanel paid = Panel("TchatPaidPanel", _ => { }), pay = Panel("TchatPayPanel",
            go => Ui(go.AddComponent<GalraVoPayment>().gameObject.AddComponent<PaymentTchat>(), ("tchatPaidPanel", paid)));
        var row = Build("Message", r => Ui(r.AddComponent<TchatMessage>(), ("attachmentPrefab", Build("Thumb", t => Ui(t.AddComponent<ImageDisplayer>())).GetComponent<ImageDisplayer>())));
        // MobilePieceJointeJoiner's manager is the MobileTchatLister on the same panel; messages
        // use the row prefab, and attachments use the thumb and holder prefabs.
        var chat = Panel("TchatPanel", go => Ui(go.AddComponent<MobilePieceJointeJoiner>(), ("manager", Ui(go.AddComponent<MobileTchatLister>(),
            ("tchatMessagePrefab", row.GetComponent<TchatMessage>()), ("pieceJointeHolderPrefab", Build("Piece", h => Ui(h.AddComponent<PieceJointeHolder>())).GetComponent<PieceJointeHolder>())))));
        Ui(Child(m.truePanel.transform, "Tchats").AddComponent<TchatsManager>(), ("isMobile", true), ("tchatScreen", chat), ("tchatPaymentScreen", pay),
            ("tchatCapsulePrefab", Build("Capsule", c => Ui(c.AddComponent<TchatCapsule>())).GetComponent<TchatCapsule>()));
    }

    /// <summary>Opens the chat once its status shows.</summary>
    void OpenChat(string status, string screen)
    {
        TchatCapsule c = null;
        // Waits, up to 40 seconds, for the first capsule whose last label reads status, and only
        // then selects it.
        Wait(() => (c = Shown<TchatsManager>()?.GetComponentInChildren<TchatCapsule>()) != null && c.GetComponentsInChildren<TMP_Text>().Last().text == status, 40f);
        c.Select();
        Wait(() => Panel() == screen);
    }

    string Expiry() => Shown("expirationDate").GetComponent<TMP_Text>().text;

    [Fact]
    public void ChatIsPaidThenWrittenInWithAnImage()
    {
        int tchat = 0;
        SetUp(() => tchat = NewTchat("12"), ChatsTab);
        OpenChat("En attente", "TchatPayPanel");
        var pay = Shown<PaymentTchat>();
        // 12 × 1.2 = 14.4; unlike the consultation price, it is printed without fixed decimals.
        Assert.Equal("<b>Tarif :</b> 14.4 €.", pay.priceTextObject.text);
        PayRefusedThenPaid(pay.SubmitConsultation, () => server.MarkTchatPaid(tchat), "TchatPaidPanel");

        // The next poll shows it paid.
        manager.ShowScreen(manager.truePanel);
        OpenChat("Actif", "TchatPanel");
        Assert.StartsWith("Ce tchat expirera le : ", Expiry());

        // Back in the list, a chat tapped with no network opens on the next tap.
        manager.ShowScreen(manager.truePanel);
        Wait(() => Panel() == "MainPanel");
        // While offline, the tap leaves MainPanel in place and raises the error panel.
        Offline();
        OpenChat("Actif", "MainPanel");
        Wait(() => manager.GetComponent<ErrorHandler>().errorPanel.gameObject.activeSelf);
        Online();
        // Back online, the same capsule opens the chat.
        OpenChat("Actif", "TchatPanel");
        var chat = Shown<MobileTchatLister>();

        // A picked file that is not an image attaches nothing and leaves the screen usable.
        string note = Path.Combine(dataDir, "note.txt");
        File.WriteAllText(note, "Bonjour");
        EasyMobile.Media.Gallery.QueuePick(note);
        chat.GetComponent<MobilePieceJointeJoiner>().AskForImage();
        Player.RunFrames(3);
        // The text file gets no loading modal and no attachment.
        Assert.Equal((false, 0), (manager.loadingModal.activeSelf, Shown("piecesJointesTransform").transform.childCount));
        string picture = Path.Combine(dataDir, "chat.png");
        // A real 8×8 PNG, so the picker accepts it as an image.
        File.WriteAllBytes(picture, new Texture2D(8, 8).EncodeToPNG());
        EasyMobile.Media.Gallery.QueuePick(picture);
        chat.GetComponent<MobilePieceJointeJoiner>().AskForImage();
        Wait(() => Shown("piecesJointesTransform").transform.childCount == 1);
        Shown<TMP_InputField>().text = "Bonjour";
        chat.SendTchatMessage();
        Transform rows = Shown("tchatMessagesTransform").transform;
        // One message row, plus an attachment upload that answered 201.
        Wait(() => rows.childCount == 1 && requests.Any(l => l.Contains("/attachments -> 201")));

        // The clinic answers: flagged unread, the messages are fetched again.
        Login(ClinicEmail, GalraVoRequests.Connexion);
        Await<JSONObject>(d => GalraVoRequests.SendTchatMessage(Json(("tchatId", tchat + ""), ("body", "Bonsoir")), d, Fail));
        Login(OwnerEmail, OwnerRequests.Connexion);
        // Waits up to 40 seconds for the poll to pick up the clinic's reply.
        Wait(() => rows.childCount == 2, 40f);
        Assert.Equal(new[] { "Bonjour", "Bonsoir" }, rows.GetComponentsInChildren<TchatMessage>().Select(r => r.GetComponentInChildren<TMP_Text>().text));
        // The owner's row shows the attached image's sprite.
        Assert.NotNull(rows.GetChild(0).GetComponentInChildren<ImageDisplayer>().image.sprite);
    }

    [Fact]
    public void ExpiredChatOpensClosed()
    {
        // Created 10 days back with a length of 3 days, at price 0, so it opens already expired.
        SetUp(() => NewTchat("0", 10), ChatsTab);
        OpenChat("Expiré", "TchatPanel");
        Assert.StartsWith("Ce tchat a expiré le : ", Expiry());
        // The closed marker shows and the send button is disabled.
        Assert.Equal((true, false), (Shown("closedTchatObject").activeSelf, Shown("sendMessageButton").GetComponent<Button>().interactable));
    }

    /// <summary>One side of the live call and the image its state flips: the phone's self view, the clinic's view of the phone.</summary>
    (CallStateHandler, Transform) LiveSide(bool phone, Consultation c)
    {
        // Built inactive so that all fields are wired before SetActive(true) runs the components'
        // Awake and OnEnable.
        GameObject go = Child(Host.CurrentPanel(manager).transform, phone ? "Phone" : "Clinic", false), image = Child(go.transform, "Image");
        var camera = phone ? go.AddComponent<CameraGalraVo>() : null;
        // On the phone the Image child is the local self view; on the clinic side it is the remote
        // view, showing the phone.
        var (view, other) = (image.AddComponent<RawImage>(), Child(go.transform, "Other").AddComponent<RawImage>());
        var app = Ui(go.AddComponent<CallApp>(), ("localCamera", camera), ("localView", phone ? view : other), ("remoteView", phone ? other : view));
        app.callManager = Ui(go.AddComponent<CallManager>(), ("callApp", app), ("hangUpPopUp", Ui(Child(go.transform, "HangUp", false).AddComponent<HangUpPopUp>())));
        var state = Ui(go.AddComponent<CallStateHandler>(), ("isMobile", phone), ("galraVoCam", camera), ("callApp", app), ("callManager", app.callManager));
        // The phone flips its image with IOSAdjust and the clinic with ImageAdjusterGalraVo, both
        // driven by the state handler.
        Ui<MonoBehaviour>(phone ? image.AddComponent<IOSAdjust>() : image.AddComponent<ImageAdjusterGalraVo>(), ("stateHandler", state));
        go.SetActive(true);
        // Both sides receive the same consultation as their call payload.
        app.callManager.ReceivedPayload(c);
        return (state, image.transform);
    }

    [Fact]
    public void PhoneSwitchesCameraAndBothImagesFlip()
    {
        SetUp(() => Book("PREVNT", 5));
        WebCamTexture.Installed.Reverse(); // back camera first
        // Uses the first consultation returned with this filter, which is the one booked five
        // minutes ahead.
        Consultation c = Await<List<Consultation>>(d => OwnerManager.Instance.consultationsManager.GetAllConsultations(d, "finishedAt=%00"))[0];
        var (phone, selfView) = LiveSide(true, c);
        var (clinic, phoneView) = LiveSide(false, c);
        // The front camera is chosen even though the list was reversed.
        Assert.Equal("Front Camera", ((WebCamTexture)selfView.GetComponent<RawImage>().texture).deviceName);
        Wait(() => clinic.GetMobileState()?.isShowing == true);
        // The front camera's self view is flipped on both axes, while the clinic sees the phone
        // unflipped.
        Assert.Equal((new Vector3(-1, -1, 1), new Vector3(1, 1, 1)), (selfView.localScale, phoneView.localScale));
        // The tint is 200 with the front camera; it reads 60 once the clinic shows the back
        // camera.
        Assert.Equal(200, Tint(phoneView.GetComponent<RawImage>().texture));

        // The switch is made during the call: the clinic's next frames show the back camera.
        phone.GetComponent<CameraGalraVo>().NextCamera();
        // The self view changes at once, with only the x flip left.
        Assert.Equal(new Vector3(-1, 1, 1), selfView.localScale);
        Wait(() => !clinic.GetMobileState().isFrontFacing);
        // The clinic's view changes only after the state reports the back camera.
        Assert.Equal(new Vector3(1, -1, 1), phoneView.localScale);
        Player.RunFrames(2);
        Assert.Equal(60, Tint(phoneView.GetComponent<RawImage>().texture));
        Assert.Empty(Player.Exceptions);
    }
}
