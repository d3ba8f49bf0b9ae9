/*
 * Builds the clinic's dashboard in code and drives it against the test server: the clients list,
 * the booking form, the chat creator and the two columns of appointments. Clinic and Owner set up
 * server data through the real request classes and wait for the last reply. Owner signs the clinic
 * in again at its end, so later requests go out as the clinic. Dashboard then builds the scene
 * inactive and fills its serialized fields, using Wire to create children for any field left
 * empty. The last two theories check how Consultation reads its status and payment state from raw
 * JSON, without a scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The clinic's clients list and its consultations.</summary>
public class ClinicConsultationTests : AppTest
{
    /// <summary>
    /// One password for the clinic and every owner; EditTarif also sends it, so it must match the
    /// clinic's sign-in password.
    /// </summary>
    const string Pw = "motdepasse1";
    /// <summary>
    /// Reaches public and private instance fields alike, as the inspector does for [SerializeField]
    /// fields.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    ClientsManager clients;
    ClinicConsultationLister lister;
    CreateConsultation create;
    CreateChat chat;
    Transform pages;
    DashboardButton[] tabs;

    /// <summary>
    /// Error callback for setup requests that must succeed: it throws with the failing request's
    /// message.
    /// </summary>
    static void Fail(RequestError e) => throw new Exception(e.err.Message);
    /// <summary>
    /// Reads a private serialized field by name; the name must match the declared field exactly or
    /// GetField returns null and the call throws.
    /// </summary>
    static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, Any).GetValue(o);
    static void Set(object o, string field, object value) => o.GetType().GetField(field, Any).SetValue(o, value);

    /// <summary>
    /// New named child of the component's object; it is created inactive when active is false, so
    /// its Awake and OnEnable wait until it is shown.
    /// </summary>
    static GameObject Go(string name, Component parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.SetActive(active);
        return go;
    }

    /// <summary>As the inspector: each empty field (public or [SerializeField]) of the project's component gets a child
    /// holding what it names; the project's own components there start hidden and are wired in turn.</summary>
    static T Wire<T>(T c) where T : Component
    {
        // Walks the component's class and its base classes while they belong to the project's
        // assembly, so engine base classes such as MonoBehaviour are never scanned.
        for (Type t = c.GetType(); t.Assembly == typeof(ClientsManager).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(Any | BindingFlags.DeclaredOnly))
            {
                // TMP_Text is abstract and AddComponent needs a concrete type, so a TMP_Text field
                // gets a TextMeshProUGUI.
                Type type = f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType;
                // Skips private fields without [SerializeField], fields a caller has already set,
                // and fields that are neither a GameObject nor a Component; pre-set fields are how
                // a caller keeps its own objects.
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null
                    || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) continue;
                // A project component gets an inactive child, so its own Awake and OnEnable wait
                // until the UI opens it; engine components start active.
                bool own = type.Assembly == t.Assembly;
                GameObject go = Go(f.Name, c, !own);
                // A Transform cannot be added with AddComponent, so a Transform field takes the
                // child's own transform.
                object v = type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : go.AddComponent(type);
                // Fills the new project component's fields in the same way before it is stored, so
                // nested panels arrive fully built.
                if (own) Wire((Component)v);
                f.SetValue(c, v);
            }
        return c;
    }

    /// <summary>The clinic's dashboard: tabs "Clients" (ClientsManager) and "RDV" (the lister's two columns),
    /// the booking form and the chat creator.</summary>
    void Dashboard()
    {
        // The root stays inactive while it is built, so no component starts before its fields are
        // set; it is activated only at the end.
        var root = new GameObject("Dashboard");
        root.SetActive(false);
        var menu = root.AddComponent<DashboardMenu>();
        var buttons = Go("Buttons", root.transform).transform;
        // The lister's two columns and ClientsManager sit under these pages; the clients page is
        // child 0 and the RDV page child 1.
        pages = menu.dashboardContent = Go("Content", root.transform).transform;
        tabs = new[] { "Clients", "RDV" }.Select(n =>
        {
            // Only the clients page starts visible; the booking test later checks that the pages
            // swap to RDV.
            Go(n, pages, n == "Clients");
            var b = Go(n, buttons);
            b.AddComponent<Button>();
            return Wire(b.AddComponent<DashboardButton>());
        }).ToArray();
        // One row prefab serves both the clients list and the chat creator's list.
        var row = Prefab.Build("RowContact", g => { g.AddComponent<Image>(); Wire(g.AddComponent<RowContact>()); }).GetComponent<RowContact>();

        // The booking form gets its menu, its RDV tab button and four icons, one per consultation
        // type from 0 to 3, before Wire runs, so Wire leaves these fields alone.
        create = Go("CreateConsultation", root.transform, false).AddComponent<CreateConsultation>();
        Set(create, "menu", menu);
        Set(create, "rdvButton", tabs[1]);
        Set(create, "consultIcons", Enumerable.Range(0, 4).Select(i =>
        {
            var icon = Go("Icon", create).AddComponent<ConsultIcon>();
            icon.consultType = (ConsultationType.TYPE)i;
            return Wire(icon);
        }).ToList());
        Wire(create);
        // ClientsManager sits on the clients page itself, so switching tabs shows and hides it.
        clients = pages.GetChild(0).gameObject.AddComponent<ClientsManager>();
        clients.rowContactPrefab = row;
        clients.createConsultation = create;
        // The last-name filter field goes straight into the fields dictionary, which Wire does not
        // fill.
        clients.fields["lastname"] = Go("Nom", clients).AddComponent<TMP_InputField>();
        chat = Go("CreateChat", clients, false).AddComponent<CreateChat>();
        chat.rowContactPrefab = row;
        // The chat creator is built and set before ClientsManager is wired, so Wire does not
        // replace it with an empty one.
        Set(clients, "chatCreator", Wire(chat));
        Wire(clients);

        lister = root.AddComponent<ClinicConsultationLister>();
        // The same card prefab serves the planned and the requested columns.
        lister.futureRDVPrefab = lister.RDVrequestPrefab = Prefab.Build("RDVCard", g => Wire(g.AddComponent<RDVCard>())).GetComponent<RDVCard>();
        lister.futureRDVTransform = Go("Planned", pages.GetChild(1)).transform;
        lister.RDVrequestTransform = Go("Requests", pages.GetChild(1)).transform;
        var assign = Wire(lister).assignConsultation;
        // Both contact texts start as the bare format {0}; the request test reads the contact name
        // back as last name then first name.
        assign.contactNameTextObject.text = assign.contactPhoneTextObject.text = "{0}";
        // The dropdown index equals the hour, 0 to 23, so hours.value = 10 means 10h.
        foreach (var d in new[] { create.hours, assign.hours })
            d.options = Enumerable.Range(0, 24).Select(h => new TMP_Dropdown.OptionData(h.ToString())).ToList();
        // Minute index 0 to 3 maps to 00, 15, 30, 45: minutes.value = 2 gives :30, and with
        // hours.value = 10 the booking reads 10:30.
        foreach (var d in new[] { create.minutes, assign.minutes })
            d.options = new[] { "00", "15", "30", "45" }.Select(m => new TMP_Dropdown.OptionData(m)).ToList();
        // Activating the root starts every component together; the frame that follows lets their
        // Start methods run.
        root.SetActive(true);
        Player.Frame();
    }

    /// <summary>The clinic signed in, its consultation at 20 € HT, one vet.</summary>
    void Clinic()
    {
        // Clinic app, not the owner app; SignInClinic returns the clinic user's id, which
        // EditTarif needs.
        Start(owner: false);
        int user = SignInClinic();
        bool done = false;
        // EditTarif has no success callback; requests run one at a time, so waiting on AddVet's
        // reply also covers this one.
        GalraVoRequests.EditTarif(user, Json(("password", Pw), ("priceConsultation", "20")), null, Fail);
        // The clinic is reloaded after the vet is added, so the clinic manager holds the new vet
        // and price before the dashboard reads them.
        GalraVoRequests.AddVet(Json(("firstname", "Marie"), ("lastname", "Curie")), _ => ClinicManager.Instance.ReloadClinic(() => done = true), Fail);
        Wait(() => done);
    }

    /// <summary>An owner joins the clinic by its code and adds animals through the owner app's requests; the last
    /// animal may ask for a consultation. The clinic then signs in again.</summary>
    void Owner(string lastname, bool request, params string[] animals)
    {
        // Each last name gives its own email, so several owners can sign up in one test.
        string email = lastname.ToLower() + "@example.org";
        bool done = false;
        // Civility "1" is shown later as "Monsieur"; the clinic code links the new owner to the
        // signed-in clinic.
        OwnerRequests.Inscription(Json(("email", email), ("password", Pw), ("firstname", "Jean"), ("lastname", lastname),
            ("civility", "1"), ("phone", "0601020304"), ("clinicCode", ClinicManager.Instance.GetClinicCode())), null, Fail);
        OwnerRequests.Connexion(Json(("email", email), ("password", Pw)), login =>
        {
            foreach (string a in animals) OwnerRequests.AddAnimal(Json(("name", a), ("species", "DOG")), null, Fail);
            // The owner's id comes from the login reply; GetOwner then lists the animals just
            // added, and the request uses the last one.
            OwnerRequests.GetOwner(int.Parse(login["data"]["id"].ToString()), me =>
            {
                if (request) OwnerRequests.ScheduleConsultation(Json(("type", "POSTOP"), ("animalId", me["data"]["animals"].list.Last()["id"].ToString())), null, Fail);
                // Signing the clinic in again makes its token the current one again, in place of
                // the owner's token from the login above.
                GalraVoRequests.Connexion(Json(("email", "clinique@example.org"), ("password", Pw)), _ => done = true, Fail);
            }, Fail);
        }, Fail);
        Wait(() => done);
    }

    /// <summary>
    /// Includes inactive cards? No: GetComponentsInChildren without true returns only active cards,
    /// in hierarchy order.
    /// </summary>
    RDVCard[] Cards(Transform column) => column.GetComponentsInChildren<RDVCard>();

    [Fact]
    public void ClientsListIsFilteredByLastNameAndASelectedAnimalOpensTheBookingAndTheChat()
    {
        Clinic();
        Owner("Dupont", false, "Rex", "Mia");
        Owner("Martin", false, "Tom");
        Dashboard();
        // Three rows, one per animal: two for the first owner and one for the second.
        Wait(() => clients.listTransform.childCount == 3);

        clients.fields["lastname"].text = "Dupont";
        // Filtering asks the server again with the last name as a query parameter, as the next
        // assertion checks in the request log.
        clients.Filter();
        Wait(() => clients.listTransform.childCount == 2);
        Assert.Contains(requests, l => l.StartsWith("GET /api/clients?lastname=Dupont "));
        RowContact[] rows = clients.listTransform.GetComponentsInChildren<RowContact>();
        Assert.Equal(new[] { "Rex", "Mia" }, rows.Select(r => r.animalTextObject.text));
        // Row text is civility, last name, then first name.
        Assert.Equal("Monsieur Dupont Jean", rows[1].nomTextObject.text);
        // The booking button stays disabled until a row is selected.
        Assert.False(clients.createConsultButton.interactable);

        rows[1].OnSelected();
        Assert.True(clients.createConsultButton.interactable);
        clients.CreateConsultation();
        Assert.True(create.gameObject.activeSelf);
        Assert.Equal("Mia", Get<TMP_Text>(create, "animalName").text);
        Assert.Equal("Monsieur Dupont Jean", create.contactNameTextObject.text);
        var icons = Get<List<ConsultIcon>>(create, "consultIcons");
        // 20 € HT shows as 24 € TTC (20 × 1.2) on the first icon; the second type is billed 0 €.
        Assert.Equal(new[] { "Tarif : 24€", "Tarif : 0€" }, icons.Take(2).Select(i => i.tarifText.text));
        // Confirmation stays disabled until a consultation type is picked.
        Assert.False(Get<Button>(create, "confirmButton").interactable);

        // The chat creator opens on the same animal, filtered down to its row and selected.
        clients.CreateChatForClient();
        // The chat creator fills its sort fields from the selected row; the half second lets its
        // filtered list settle before it is counted.
        Wait(() => chat.animalSortField.text == "Mia");
        Player.RunSeconds(0.5f);
        Assert.Equal("Dupont", chat.clientSortField.text);
        Assert.Equal(1, chat.listTransform.childCount);
        chat.priceField.text = "10";
        chat.durationField.text = "7";
        // The create button is enabled only after a price and a duration are typed and the check
        // has run.
        chat.CheckValidButton();
        Assert.True(chat.createChatButton.interactable);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void ClinicBooksAConsultationForAClientsAnimal()
    {
        Clinic();
        Owner("Dupont", false, "Rex");
        Dashboard();
        Wait(() => clients.listTransform.childCount == 1);
        clients.listTransform.GetComponentInChildren<RowContact>().OnSelected();
        clients.CreateConsultation();
        // Choosing the first type enables confirmation straight away.
        Get<List<ConsultIcon>>(create, "consultIcons")[0].OnSelected();
        Assert.True(Get<Button>(create, "confirmButton").interactable);
        DateTime day = DateTime.Today.AddDays(1);
        // Tomorrow, so the booked date is always in the future.
        create.calendar.SelectDay(day.Year, day.Month, day.Day);
        create.hours.value = 10;
        create.minutes.value = 2;
        create.CreateConsult();

        var popUp = Get<CreateConsultPopUp>(create, "confirmPopUp");
        // The pop-up opens only after the server answers; the form closes and the dashboard
        // switches to the RDV tab.
        Wait(() => popUp.gameObject.activeSelf);
        Assert.Equal(new[] { "Consultation", day.ToString("dd/MM/yyyy") + " - 10:30", "24€" },
            new[] { "typeText", "dateText", "priceText" }.Select(f => Get<TMP_Text>(popUp, f).text));
        Assert.True(Get<GameObject>(popUp, "clientWillPay").activeSelf);
        Assert.False(create.gameObject.activeSelf);
        Assert.False(pages.GetChild(0).gameObject.activeSelf);
        Assert.True(pages.GetChild(1).gameObject.activeSelf);

        // The planned column fills on its own after the booking, with the price shown to two
        // decimals.
        Wait(() => lister.futureRDVTransform.childCount == 1);
        RDVCard card = Cards(lister.futureRDVTransform)[0];
        Assert.Equal(new[] { day.ToString("dd/MM/yyyy") + " 10:30", "Rex", "Dr Marie Curie", "24.00€" },
            new[] { card.dateTextObject, card.animalTextObject, card.vetTextObject, card.priceTextObject }.Select(t => t.text));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void ClinicAssignsAnOwnersRequestToAVetAndADateThenCancelsIt()
    {
        Clinic();
        Owner("Martin", true, "Tom");
        Owner("Dupont", true, "Rex");
        Dashboard();
        // Opens the RDV tab; thirty seconds of play let the consultations poll bring in both
        // requests.
        tabs[1].Callback();
        Player.RunSeconds(30);
        Wait(() => lister.RDVrequestTransform.childCount == 2);
        Assert.Equal(0, lister.futureRDVTransform.childCount);
        AssignConsultation assign = lister.assignConsultation;
        RDVCard[] asked = Cards(lister.RDVrequestTransform);
        // Each request card opens the assign form on its own owner; after the loop the form holds
        // the last card, asked[1], which is the one assigned.
        foreach (RDVCard r in asked)
        {
            Assert.Equal("À planifier", r.dateTextObject.text);
            r.RequestScreen();
            Assert.True(assign.gameObject.activeSelf);
            Assert.Equal(r.consultationData.owner.lastname + " Jean", assign.contactNameTextObject.text);
        }
        DateTime day = DateTime.Today.AddDays(2);
        assign.calendar.SelectDay(day.Year, day.Month, day.Day);
        // Index 9 is 9h and index 1 is :15, so the card reads 09:15.
        assign.hours.value = 9;
        assign.minutes.value = 1;
        assign.AssignConsult();
        // The form closes at once; the cards move between columns only when the server's reply
        // arrives.
        Assert.False(assign.gameObject.activeSelf);
        Wait(() => lister.RDVrequestTransform.childCount == 1 && lister.futureRDVTransform.childCount == 1);
        RDVCard card = Cards(lister.futureRDVTransform)[0];
        Assert.Equal(asked[1].consultationData.id, card.consultationData.id);
        Assert.Equal(day.ToString("dd/MM/yyyy") + " 09:15", card.dateTextObject.text);
        Assert.Equal("Dr Marie Curie", card.vetTextObject.text);

        card.CancelAppointment();
        Assert.Equal("Confirmer l'annulation de la consultation ?", manager.genericPopUp.titleTextObject.text);
        // Cancelling asks for confirmation first; only ValidModal sends the DELETE.
        manager.genericPopUp.ValidModal();
        Wait(() => lister.futureRDVTransform.childCount == 0);
        Assert.Contains(requests, l => l.StartsWith($"DELETE /api/consultations/{card.consultationData.id} -> 200"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void ConsultationsManagerTellsSubscribersOnlyWhenTheListChanges()
    {
        Clinic();
        Owner("Dupont", true, "Rex");
        var told = new List<int>();
        // Subscribing calls back at once with the current list, empty here since no poll has run
        // yet.
        ClinicManager.Instance.consultationsManager.SubscribeAndTriggerFutureConsultationsCallback(l => told.Add(l.Count));

        Assert.Equal(new[] { 0 }, told);
        // After one poll interval the owner's request appears; a second poll finds the same list
        // and calls no one.
        Player.RunSeconds(31);
        Assert.Equal(new[] { 0, 1 }, told);
        Player.RunSeconds(31);
        Assert.Equal(new[] { 0, 1 }, told);

        // A poll lost for want of network does not stop the next ones.
        Offline();
        Player.RunSeconds(31);
        Online();
        Owner("Martin", true, "Tom");
        Player.RunSeconds(31);
        Assert.Equal(new[] { 0, 1, 2 }, told);
    }

    /// <summary>
    /// Builds a consultation's JSON with the same timestamp on each listed step, plus a price and
    /// the requestedByClinic flag; an empty list gives no dates at all.
    /// </summary>
    static Consultation Parse(string dates, string price = "0", string byClinic = "0") =>
        Consultation.FromJSONObject(new JSONObject("{" + string.Concat(dates.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(d => $"\"{d}\":\"2030-05-06T10:00:00+02:00\",")) + $"\"price\":\"{price}\",\"requestedByClinic\":{byClinic}}}"), 1);

    /// <summary>
    /// Each row adds the next step, and the status follows the furthest step that has a date.
    /// </summary>
    [Theory]
    [InlineData("", Consultation.STATUS.REQUESTED)]
    [InlineData("scheduldedAt", Consultation.STATUS.SCHEDULED)]
    [InlineData("scheduldedAt,startedAt", Consultation.STATUS.STARTED)]
    [InlineData("scheduldedAt,startedAt,hungUpAt", Consultation.STATUS.HANGED)]
    [InlineData("scheduldedAt,startedAt,hungUpAt,finishedAt", Consultation.STATUS.FINISHED)]
    public void StatusIsTheLatestStepWithADate(string dates, Consultation.STATUS status) =>
        Assert.Equal(status, Parse(dates).status);

    /// <summary>
    /// A price of 0 is FREE; a priced booking made by the clinic is PENDING until paymentPaidAt is
    /// set; a priced one made by the owner counts as PAID.
    /// </summary>
    [Theory]
    [InlineData("0", "1", "", Consultation.PAYMENT_STATUS.FREE)]
    [InlineData("20", "1", "", Consultation.PAYMENT_STATUS.PENDING)]
    [InlineData("20", "1", "paymentPaidAt", Consultation.PAYMENT_STATUS.PAID)]
    [InlineData("20", "0", "", Consultation.PAYMENT_STATUS.PAID)]
    public void PaymentIsPendingOnlyForAPricedBookingOfTheClinicNotYetPaid(string price, string byClinic, string paid, Consultation.PAYMENT_STATUS status) =>
        Assert.Equal(status, Parse(paid, price, byClinic).GetPaymentStatus());
}
