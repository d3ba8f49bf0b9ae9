/*
 * Runs a live consultation from end to end between two copies of the live panel, one built for the
 * clinic's PC and one for the phone. Book sets up a paid consultation scheduled now, using the
 * owner and clinic requests in turn. OpenLive clicks an appointment card to open the clinic's
 * panel, and Join makes a phone panel receive the consultation until the call starts. Finish then
 * hangs up, applies a discount and reads the stored consultation back. The offline tests build one
 * PC panel with a consultation of id 2, which needs no server, to check state strings, screenshot
 * orientation and report drafts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using GalraVoExample;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The live consultation, its report and prescription.</summary>
public class LiveConsultationTests : AppTest
{
    /// <summary>
    /// The CAT name tied to walk.mp4 in the dog lists; the autocomplete suggestion for "exercice"
    /// is expected to be this entry.
    /// </summary>
    const string Walk = "Limiter l'exercice pendant une semaine";
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // Sets serialized fields as the inspector does.
    static T Wire<T>(T c, params (string name, object value)[] fields)
    {
        // Each name is looked up from the runtime type down its base types, and the first class
        // that declares it takes the value; an unknown name is skipped.
        foreach (var (name, value) in fields)
            for (var t = c.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, Fields) is FieldInfo f) { f.SetValue(c, value); break; }
        return c;
    }

    static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(GameObject parent, string name, bool active = true) where T : Component => Child(parent, name, active).AddComponent<T>();

    // A text child for every TMP_Text field, named after it.
    static T Texts<T>(T c) where T : Component
    {
        // Only fields declared on T itself get a text child; each child is named after its field,
        // which is how Text later finds it.
        foreach (var f in typeof(T).GetFields(Fields).Where(f => f.FieldType == typeof(TMP_Text)))
            f.SetValue(c, Label(c.gameObject, f.Name));
        return c;
    }

    /// <summary>
    /// Finds the single text named after the field, inactive children left out; Single throws if
    /// none or several match.
    /// </summary>
    static string Text(Component c, string name) => c.GetComponentsInChildren<TMP_Text>().Single(t => t.name == name).text;

    static TMP_Text Label(GameObject parent, string name) => Add<TextMeshProUGUI>(parent, name);

    static DisplayedList List(GameObject parent, string name)
    {
        // A displayed list whose entry template has a remove child, a label and a SelectedEntry.
        var list = Add<DisplayedList>(parent, name);
        list.expandedList = Child(list.gameObject, "Expanded");
        list.expansionStatusIndicator = Label(list.gameObject, "Indicator");
        list.templatePrefab = Prefab.Build("Entry", e => { Child(e, "Remove"); Label(e, "Label"); e.AddComponent<SelectedEntry>(); });
        return list;
    }

    /// <summary>
    /// Three clips: cat.mp4 is a cat video, dog1.mp4 and dog2.mp4 are dog videos.
    /// </summary>
    static readonly VideoDataLibrary Library = Wire(ScriptableObject.CreateInstance<VideoDataLibrary>(), ("library", new[] { "cat", "dog1", "dog2" }
        .Select(c => new VideoData { clipPath = c + ".mp4", species = c == "cat" ? Animal.SPECIES.CAT : Animal.SPECIES.DOG }).ToList()));

    // The live panel of the clinic (PC) or the phone (Mobile).
    static GameObject LivePanel(bool phone) => Prefab.Build("LivePanel", root =>
    {
        // Built once per call as a prefab; the tests instantiate it or let
        // StartConsultCustomButton open it.
        root.AddComponent<CustomPanel>();
        var call = root.AddComponent<CallManager>();
        // The phone uses the base CallApp and its own camera; the PC uses GalraVoCallApp and has
        // no camera.
        CallApp app = phone ? root.AddComponent<CallApp>() : root.AddComponent<GalraVoCallApp>();
        app.callManager = call;
        var camera = phone ? root.AddComponent<CameraGalraVo>() : null;
        var state = Wire(root.AddComponent<CallStateHandler>(), ("isMobile", phone), ("galraVoCam", camera), ("callApp", app), ("callManager", call));
        var hangUp = Texts(Add<HangUpPopUp>(root, "HangUp", false));
        Wire(hangUp, ("refreshButton", Add<Button>(hangUp.gameObject, "Refresh")));

        var roaster = Add<PicturesRoaster>(root, "Pictures");
        roaster.picturesTransform = roaster.transform;
        // Each taken picture has a raw image, a hidden tick and four zone values.
        roaster.picturePrefab = Prefab.Build("Picture", p => { var t = p.AddComponent<TakenPicture>(); (t.rawImage, t.tick, t.zones) = (p.AddComponent<RawImage>(), Child(p, "Tick", false), new int[4]); }).GetComponent<TakenPicture>();
        var remote = Add<RawImage>(root, "Remote");
        // Screenshots are taken from the remote view, so the PC captures what the phone sends.
        var shot = Wire(remote.gameObject.AddComponent<ScreenshotTaker>(), ("stateHandler", state));
        (shot.picturesRoaster, shot.local, shot.callApp) = (roaster, !phone, app);

        var lib = Add<VideoLibrary>(root, "Videos");
        (lib.local, lib.callApp, lib.libraryData) = (!phone, app, Library);
        // The player starts inactive and plays from a URL, whose end the video test checks.
        lib.videoPlayer = Add<VideoPlayer>(root, "Player", false);
        lib.videoPlayer.source = VideoSource.Url;
        lib.button = Add<Button>(lib.gameObject, "Play");
        lib.button.onClick.AddListener(lib.PlayCurrent);
        lib.thumbnailTransform = Child(lib.gameObject, "Thumbnails").transform;
        lib.noVideoGameObject = Child(lib.gameObject, "NoVideo");
        lib.animalsList = Add<TMP_Dropdown>(lib.gameObject, "Species").gameObject.AddComponent<GetAnimalsList>();
        lib.thumbnailPrefab = Prefab.Build("Thumbnail", p => { var t = p.AddComponent<VideoThumbnail>(); (t.rawImage, t.text, t.contourImage, t.obscur) = (p.AddComponent<RawImage>(), Label(p, "Title"), Add<ProceduralImage>(p, "Contour"), Child(p, "Obscur")); }).GetComponent<VideoThumbnail>();
        Wire(app, ("screenshotTaker", shot), ("videoLibrary", lib), ("localCamera", camera), ("localView", Add<RawImage>(root, "Self")), ("remoteView", remote));
        root.AddComponent<LiveToolbar>().qualityObject = Child(root, "Quality", false);

        // The report keeps its pictures under the roaster and its four lists of motives,
        // hypotheses, CAT and medicine; the dog CAT list maps each name to the video at the same
        // index.
        var crm = root.AddComponent<CompteRenduManager>();
        (crm.roaster, crm.picturesRoaster) = (roaster.transform, roaster);
        (crm.motifs, crm.diasgnostics, crm.CAT, crm.medicine) = (List(root, "Motifs"), List(root, "Hypotheses"), List(root, "CAT"), List(root, "Medicine"));
        (crm.examen, crm.recommandations) = (Add<TMP_InputField>(root, "Examen"), Add<TMP_InputField>(root, "Recommandations"));
        (crm.namesCATChien, crm.videosCATChien, crm.namesCATChat, crm.videosCATChat) = (new() { Walk }, new() { "walk.mp4" }, new(), new());
        var search = Add<CATAutocomplete>(root, "CATSearch", false);
        (search.chatTextAsset, search.chienTextAsset, search.displayedList) = (Resources.Load<TextAsset>("chat"), Resources.Load<TextAsset>("chien"), crm.CAT);
        (search.inputField, search.suggestionsTransform) = (Add<TMP_InputField>(search.gameObject, "Field"), Child(search.gameObject, "Suggestions").transform);
        // The suggestion prefab is a label with a button, which the report test clicks.
        search.suggestionPrefab = Prefab.Build("Suggestion", p => Label(p, "Text")).AddComponent<Button>();

        // The end-of-call view starts hidden; the text field and the slider both set the discount
        // through their listeners.
        var end = Texts(Add<FindCompteRenduManager>(root, "EndCall", false));
        (end.field, end.slider) = (Add<TMP_InputField>(end.gameObject, "Field"), Add<Slider>(end.gameObject, "Slider"));
        end.field.onValueChanged.AddListener(end.TextFieldChanged);
        (end.slider.maxValue, end.slider.wholeNumbers) = (20, true);
        end.slider.onValueChanged.AddListener(end.SliderChanged);
        // CallManager gets the hang-up pop-up and the end-of-call view it shows after the call.
        Wire(call, ("callApp", app), ("hangUpPopUp", hangUp), ("endCallView", end.gameObject));
    });

    // The main panel's end-of-consultation pop-up.
    static void EndPopUp(InterfaceManager m) =>
        m.truePanel.gameObject.AddComponent<AddFirstVet>().endPopUp = Texts(Add<EndConsultPopUp>(m.truePanel.gameObject, "EndConsult", false));

    /// <summary>
    /// Makes a callback request synchronous: it waits for either callback, asserts there was no
    /// error and returns the reply, which is null for calls that answer with ok(null).
    /// </summary>
    JSONObject Req(Action<Action<JSONObject>, Action<RequestError>> call)
    {
        (JSONObject reply, string error, bool done) = (null, null, false);
        call(j => (reply, done) = (j, true), e => (error, done) = (e.err.Message, true));
        Wait(() => done);
        Assert.Null(error);
        return reply;
    }

    static int Id(JSONObject j) => int.Parse(j["data"]["id"].ToString());

    // The clinic app; a client's dog with a consultation asked for, paid, scheduled now.
    Consultation Book()
    {
        // Clinic app with the end pop-up; its clinic code lets the owner sign up under it.
        Start(owner: false, EndPopUp);
        int clinicUser = SignInClinic();
        string code = ClinicManager.Instance.GetClinicField("clinicCode");
        Req((ok, ko) => GalraVoRequests.EditTarif(clinicUser, Json(("password", "motdepasse1"), ("priceConsultation", "20")), ok, ko));
        int vet = Id(Req((ok, ko) => GalraVoRequests.AddVet(Json(("firstname", "Anne"), ("lastname", "Martin")), ok, ko)));
        var owner = Json(("email", "jean@example.org"), ("password", "motdepasse1"), ("firstname", "Jean"), ("lastname", "Dupont"), ("clinicCode", code));
        Req((ok, ko) => OwnerRequests.Inscription(owner, () => ok(null), ko));
        int ownerUser = Id(Req((ok, ko) => OwnerRequests.Connexion(owner, ok, ko)));
        Req((ok, ko) => OwnerRequests.AddAnimal(Json(("name", "Rex"), ("species", "DOG")), () => ok(null), ko));
        string animal = Req((ok, ko) => OwnerRequests.GetOwner(ownerUser, ok, ko))["data"]["animals"].list[0]["id"].ToString();
        // A consultation asked by the owner for the new dog; its id comes from the reply.
        int id = Id(Req((ok, ko) => OwnerRequests.ScheduleConsultation(Json(("type", "CONSLT"), ("animalId", animal)), ok, ko)));
        // The test server marks the consultation paid; fetching the payment link without following
        // redirects stands in for the owner's visit to the payment page.
        server.MarkPaid(id);
        var href = Req((ok, ko) => OwnerRequests.GetRequest($"consultations/{id}/newPayment", ok, ko))["data"]["href"];
        new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(href.GetCleanString()).Wait();
        // The clinic signs in again, so the assign request goes out as the clinic and not as the
        // owner.
        Req((ok, ko) => GalraVoRequests.Connexion(Json(("email", "clinique@example.org"), ("password", "motdepasse1")), ok, ko));
        // Scheduled for the current time with the new vet; the reply's data is what the card is
        // fed with.
        var data = Req((ok, ko) => GalraVoRequests.AssignConsultation(id, Json(("vetId", vet.ToString()), ("scheduldedAt", DateTime.Now.ToString("s"))), ok, ko));
        return Consultation.FromJSONObject(data["data"], id);
    }

    // The card's button connects, then opens the live panel.
    CallManager OpenLive(Consultation consultation)
    {
        // A card whose button runs Connect; its success event opens the live panel, with the
        // appointment check bypassed.
        var card = new GameObject("Card");
        var connect = card.AddComponent<Connect>();
        (connect.consultCard = card.AddComponent<RDVCard>()).FeedConsultation(consultation);
        var start = card.AddComponent<StartConsultCustomButton>();
        var live = LivePanel(false);
        // Finishing the report returns to the app's main panel.
        Wire(live.GetComponent<CompteRenduManager>(), ("dashboard", manager.truePanel));
        (start.panelPrefab, start.bypass, connect.success) = (live.GetComponent<CustomPanel>(), true, new UnityEvent());
        connect.success.AddListener(start.LoadScreen);
        card.AddComponent<Button>().onClick.AddListener(connect.PrepareRequest);
        card.GetComponent<Button>().Click();
        Wait(() => Panel() == "LivePanel");
        // The live panel is the current one once it opens, so its CallManager is read from there.
        return Host.CurrentPanel(manager).GetComponent<CallManager>();
    }

    // The phone joins; the clinic's call starts.
    CallManager Join(CallManager clinic)
    {
        bool started = false;
        clinic.callStarted += () => started = true;
        // The phone panel is a separate copy that joins by receiving the clinic's consultation as
        // its payload.
        var phone = Object.Instantiate(LivePanel(true)).GetComponent<CallManager>();
        phone.ReceivedPayload(clinic.consultation);
        Wait(() => started);
        return phone;
    }

    // Hangs up, sets the discount, finishes; returns the server's consultation.
    JSONObject Finish(CallManager clinic, Action<FindCompteRenduManager> discount)
    {
        // The hang-up is done once hangUpCallTime leaves DateTime.MinValue; the discount is set
        // only after that, in the end-of-call view.
        clinic.HangUp();
        Wait(() => clinic.hangUpCallTime != DateTime.MinValue);
        discount(clinic.GetComponentInChildren<FindCompteRenduManager>());
        clinic.GetComponent<CompteRenduManager>().FinishCall();
        Wait(() => Panel() == "MainPanel");
        // The stored consultation is read back from the owner's consultations list, keyed by its
        // id.
        return Req((ok, ko) => OwnerRequests.GetRequest("consultations", ok, ko))["data"][clinic.consultation.id.ToString()];
    }

    string Data(string file) => Path.Combine(dataDir, file);

    static CallManager OfflineLivePanel()
    {
        var clinic = Object.Instantiate(LivePanel(false)).GetComponent<CallManager>();
        // Id 2 names the files this panel writes, such as 2report.sav; the animal is empty.
        clinic.consultation = new Consultation { id = 2, animal = new Animal() };
        Player.Frame();
        return clinic;
    }

    [Fact]
    public void ClinicCallsThePhoneThatSeesItsScreenshotsAndVideos()
    {
        var k = Book();
        var clinic = OpenLive(k);
        var phone = Join(clinic);

        // Within 0.3 s the phone has received the PC's state and reads it as showing.
        Player.RunSeconds(0.3f);
        Assert.True(phone.GetComponent<CallStateHandler>().GetPCState().isShowing);

        // The clinic sees the phone's front camera; a shot of it is turned upright.
        var seen = clinic.GetComponentInChildren<ScreenshotTaker>().GetComponent<RawImage>().texture;
        // The phone's camera frame arrives as 640×480 with a red tint of 200 (Tint is read by the
        // test helpers).
        Assert.Equal((640, 480, 200), (seen.width, seen.height, Tint(seen)));
        clinic.GetComponentInChildren<ScreenshotTaker>().Screenshot();
        Player.RunFrames(2);
        Assert.Single(clinic.GetComponentsInChildren<TakenPicture>());
        var shot = clinic.GetComponentInChildren<PicturesRoaster>().GetPictures()[0];
        // The screenshot is turned upright to 480×640 and reaches the phone's roaster too; it is
        // saved under the consultation's id and its index, 0.
        Assert.Equal((480, 640, 200), (shot.width, shot.height, Tint(shot)));
        Assert.Single(phone.GetComponentInChildren<PicturesRoaster>().GetPictures());
        Assert.True(File.Exists(Data(k.id + "-0.png")));

        var library = clinic.GetComponentInChildren<VideoLibrary>();
        // Clicking the second thumbnail, playing it and sending a pointer make the phone play
        // dog2.mp4.
        ExecuteEvents.Click(library.thumbnailTransform.GetChild(1).gameObject);
        library.button.Click();
        ((GalraVoCallApp)clinic.GetComponent<CallApp>()).SendPointer(Vector2.zero);
        Player.RunFrames(2);
        var player = phone.GetComponentInChildren<VideoPlayer>();
        Assert.True(player.isPlaying);
        Assert.EndsWith("/dog2.mp4", player.url);

        var toolbar = clinic.GetComponent<LiveToolbar>();
        toolbar.ToggleQuality();
        Assert.True(toolbar.qualityObject.activeSelf);

        // The phone may rejoin 15 s after the hang-up.
        clinic.HangUp();
        Wait(() => clinic.hangUpCallTime != DateTime.MinValue);
        // Connecting, starting and hanging up each sent their own PATCH under /api/live/ for this
        // consultation.
        Assert.All(new[] { "connect", "call", "hangup" }, s => Assert.Contains(requests, l => l.StartsWith($"PATCH /api/live/{s}/{k.id} -> 200")));
        // Past 15 seconds after the hang-up, the phone's pop-up offers to refresh the call.
        Player.RunSeconds(15.5f);
        Assert.Equal("Vous pouvez actualiser l'appel.", Text(phone.GetComponentInChildren<HangUpPopUp>(), "message"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void ReportIsAutosavedRestoredPreviewedAndFinished()
    {
        var k = Book();
        var report = OpenLive(k).GetComponent<CompteRenduManager>();
        report.motifs.AddEntry("Boiterie");
        report.examen.text = "Patte avant\ndroite";
        var search = report.GetComponentInChildren<CATAutocomplete>(true);
        search.gameObject.SetActive(true);
        search.inputField.text = "exercice";
        search.suggestionsTransform.GetChild(0).GetComponent<Button>().Click();
        report.medicine.AddEntry("Metacam\nmatin");
        report.recommandations.text = "Repos";
        // Within 10.5 s the draft is saved as {id}report.sav; the CAT entry is stored as its name
        // and its video joined by "|".
        Player.RunSeconds(10.5f);
        string draft = Data(k.id + "report.sav");
        Assert.Equal(Walk + "|walk.mp4", JObject.Parse(File.ReadAllText(draft))["reportTakeActions"].ToString());

        // A restart reopens the same consultation and restores every field from the draft, with
        // line breaks read back as CRLF.
        Restart(owner: false, EndPopUp);
        var clinic = OpenLive(k);
        report = clinic.GetComponent<CompteRenduManager>();
        Assert.Equal(new[] { "Boiterie", "Patte avant\r\ndroite", Walk, "Metacam\r\nmatin", "Repos" },
            new[] { report.motifs.entries[0].label, report.examen.text, report.CAT.entries[0].label, report.medicine.entries[0].label, report.recommandations.text });

        Join(clinic);
        report.PreviewCR();
        report.PreviewOrdonnance();
        Wait(() => File.Exists(Data("report.pdf")) && File.Exists(Data("prescription.pdf")));
        // PDF text operators hold each line with a leading indent, as the Tj strings show.
        Assert.Contains("(  Repos) Tj", File.ReadAllText(Data("prescription.pdf")));

        // The one-second wait makes the call last at least a second, so the pop-up reads between 1
        // and 3 seconds.
        System.Threading.Thread.Sleep(1000);
        var stored = Finish(clinic, end => end.slider.value = 3);
        // With the 24 € TTC price, a 15 % discount is 360 cents and the amount is 24 − 3.60 =
        // 20.4; the draft is removed once the report is finished.
        Assert.Equal(("360", "20.4"), (stored["discount"].ToString(), stored["paymentAmount"].ToString()));
        Assert.False(File.Exists(draft));
        var popUp = Host.CurrentPanel(manager).GetComponentInChildren<EndConsultPopUp>();
        Assert.Equal("20.4€", Text(popUp, "priceTextObject"));
        Assert.Matches(@"^0min [1-3]sec$", Text(popUp, "durationTextObject"));
        byte[] pdf = null;
        GalraVoRequests.GetReport(k.id, r => pdf = r.Data);
        Wait(() => pdf != null);
        Assert.Contains("(  Boiterie) Tj", Encoding.Latin1.GetString(pdf));
        Assert.Empty(Player.Exceptions);
    }

    /// <summary>
    /// A typed percent of the 24 € TTC price, sent in cents: 10 % is 240 and leaves 21.6, 12.5 % is
    /// 300 and leaves 21.
    /// </summary>
    [Theory]
    [InlineData("10", "240", "21.6")]
    [InlineData("12.5", "300", "21")]
    public void TheDiscountIsSentInCents(string percent, string cents, string amount)
    {
        var clinic = OpenLive(Book());
        Join(clinic);
        var stored = Finish(clinic, end => end.field.text = percent);
        Assert.Equal((cents, amount), (stored["discount"].ToString(), stored["paymentAmount"].ToString()));
    }

    [Theory]
    [InlineData(false, "False:False:False:False", "True:True:False:True")]
    [InlineData(true, "True:False:True:False", "False:False:False:True")]
    public void EachSideSendsItsStateAndKeepsTheOthers(bool phone, string own, string received)
    {
        // The state string is four booleans: mobile, Android, front-facing and showing; the
        // phone's own state starts with True.
        var handler = Object.Instantiate(LivePanel(phone)).GetComponent<CallStateHandler>();
        Assert.Equal(own, handler.SerializeState());
        // A state whose first flag differs from this side's own is stored as the other side's
        // state.
        handler.ReceiveStateAsString(received);
        var other = handler.GetOtherState();
        Assert.Equal(received, $"{!phone}:{other.isAndroid}:{other.isFrontFacing}:{other.isShowing}");
        // A state sent by the same kind of side leaves the other state in place, keeping the same
        // object.
        handler.ReceiveStateAsString(own);
        Assert.Same(other, handler.GetOtherState());
    }

    // A shot of the phone's camera is turned, then mirrored unless front-facing.
    [Theory]
    [InlineData(3, "True:True:True:True", 1, 0)]
    [InlineData(3, "True:True:False:True", 1, 2)]
    [InlineData(3, "True:False:True:True", 0, 2)]
    [InlineData(2, "True:True:False:True", 0, 2)]
    public void ScreenshotsAreTurnedAndMirrored(int width, string phoneState, int x, int y)
    {
        var clinic = OfflineLivePanel();
        clinic.GetComponent<CallStateHandler>().ReceiveStateAsString(phoneState);
        // A width of 3 gives a 3×2 landscape frame and a width of 2 gives a 2×3 upright one; the
        // red pixel starts at the origin.
        var frame = new Texture2D(width, 5 - width);
        frame.SetPixel(0, 0, Color.red);
        clinic.GetComponentInChildren<RawImage>().texture = frame;
        clinic.GetComponentInChildren<ScreenshotTaker>().Screenshot();
        var shot = clinic.GetComponentInChildren<PicturesRoaster>().GetPictures()[0];
        // Every shot comes out 2×3: the landscape frame is turned, and a back-facing camera then
        // moves the red pixel from (1,0) to (1,2).
        Assert.Equal((2, 3), (shot.width, shot.height));
        Assert.Equal(Color.red, shot.GetPixel(x, y));
    }

    // The report of a call without a consultation opens and bills nothing.
    [Fact]
    public void ReportWithoutAConsultationBillsNothing()
    {
        // A panel with no consultation set still opens its end view and bills 0 €.
        var end = Object.Instantiate(LivePanel(false)).GetComponentInChildren<FindCompteRenduManager>(true);
        end.gameObject.SetActive(true);
        Assert.Equal("Montant facturé : 0€", Text(end, "factureTextObject"));
        Assert.Empty(Player.Exceptions);
    }

    // The draft is JSON of the cleaned text: trimmed, control characters out, CRLF line breaks.
    [Theory]
    [InlineData(" Fièvre\n\tToux\u0001 ", "Fièvre\r\nToux")]
    [InlineData("Patte \"avant\" C:\\", "Patte \"avant\" C:\\")]
    public void DraftsHoldTheEscapedReport(string typed, string saved)
    {
        var report = OfflineLivePanel().GetComponent<CompteRenduManager>();
        report.examen.text = typed;
        report.SaveDocuments();
        Assert.Equal(saved, JObject.Parse(File.ReadAllText(Data("2report.sav")))["reportExamination"].ToString());
    }
}
