using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.Video;
using GalraVoExample;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs 9 and 10: the live consultation, its report and prescription.</summary>
public class LiveConsultationTests : AppTest
{
    const string Walk = "Limiter l'exercice pendant une semaine";

    /// <summary>Sets serialized fields as the inspector does (private ones of base classes too).</summary>
    static T Wire<T>(T c, params (string name, object value)[] fields)
    {
        foreach (var (name, value) in fields)
            for (Type t = c.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                { f.SetValue(c, value); break; }
        return c;
    }

    static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>Gives every TMP_Text field of the component a text child.</summary>
    static T Texts<T>(T c) where T : Component
    {
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(TMP_Text)))
            f.SetValue(c, Child(c.gameObject, f.Name).AddComponent<TextMeshProUGUI>());
        return c;
    }

    static DisplayedList List(GameObject parent, string name)
    {
        GameObject entry = Prefab.Build("Entry", e => { Child(e, "Remove").AddComponent<Button>(); Child(e, "Label").AddComponent<TextMeshProUGUI>(); e.AddComponent<SelectedEntry>(); });
        var list = Child(parent, name).AddComponent<DisplayedList>();
        list.expandedList = Child(list.gameObject, "Expanded");
        list.expansionStatusIndicator = Child(list.gameObject, "Indicator").AddComponent<TextMeshProUGUI>();
        list.templatePrefab = entry;
        return list;
    }

    static readonly VideoDataLibrary Library = Wire(ScriptableObject.CreateInstance<VideoDataLibrary>(), ("library", new[] { "cat", "dog-1", "dog-2" }
        .Select(c => new VideoData { title = c, clipPath = c + ".mp4", species = c == "cat" ? Animal.SPECIES.CAT : Animal.SPECIES.DOG }).ToList()));

    /// <summary>The live panel of the clinic (scene PC) or of the phone (scene Mobile).</summary>
    static GameObject LivePanel(bool phone) => Prefab.Build(phone ? "PhoneLivePanel" : "LivePanel", root =>
    {
        root.AddComponent<CustomPanel>();
        CallManager call = root.AddComponent<CallManager>();
        CallApp app = phone ? root.AddComponent<CallApp>() : root.AddComponent<GalraVoCallApp>();
        app.callManager = call;
        CameraGalraVo cam = root.AddComponent<CameraGalraVo>();
        CallStateHandler state = Wire(root.AddComponent<CallStateHandler>(), ("isMobile", phone), ("galraVoCam", cam), ("callApp", app), ("callManager", call));
        var hangUp = Texts(Child(root, "HangUp", false).AddComponent<HangUpPopUp>());
        Wire(hangUp, ("refreshButton", Child(hangUp.gameObject, "Refresh").AddComponent<Button>()), ("pauseObject", Child(hangUp.gameObject, "Pause", false)));

        var roaster = Child(root, "Pictures").AddComponent<PicturesRoaster>();
        roaster.picturesTransform = roaster.transform;
        roaster.picturePrefab = Prefab.Build("Picture", p => { var t = p.AddComponent<TakenPicture>(); t.rawImage = Child(p, "Raw").AddComponent<RawImage>(); t.contourImage = Child(p, "Contour").AddComponent<ProceduralImage>(); t.tick = Child(p, "Tick", false); t.zones = new int[4]; }).GetComponent<TakenPicture>();
        GameObject remote = Child(root, "Remote");
        remote.AddComponent<RawImage>();
        var shot = Wire(remote.AddComponent<ScreenshotTaker>(), ("stateHandler", state));
        shot.picturesRoaster = roaster;
        shot.local = !phone;
        shot.callApp = app;

        GameObject videos = Child(root, "Videos");
        var library = videos.AddComponent<VideoLibrary>();
        library.local = !phone;
        library.callApp = app;
        library.libraryData = Library;
        library.videoPlayer = Child(root, "Player", false).AddComponent<VideoPlayer>();
        library.videoPlayer.source = VideoSource.Url;
        library.button = Child(videos, "Play").AddComponent<Button>();
        library.button.onClick.AddListener(library.PlayCurrent);
        library.thumbnailTransform = Child(videos, "Thumbnails").transform;
        library.noVideoGameObject = Child(videos, "NoVideo");
        GameObject species = Child(videos, "Species");
        species.AddComponent<TMP_Dropdown>();
        library.animalsList = species.AddComponent<GetAnimalsList>();
        library.thumbnailPrefab = Prefab.Build("Thumbnail", p => { var t = p.AddComponent<VideoThumbnail>(); t.rawImage = p.AddComponent<RawImage>(); t.text = Child(p, "Title").AddComponent<TextMeshProUGUI>(); t.contourImage = Child(p, "Contour").AddComponent<ProceduralImage>(); t.obscur = Child(p, "Obscur"); }).GetComponent<VideoThumbnail>();
        Wire(app, ("screenshotTaker", shot), ("videoLibrary", library));
        root.AddComponent<LiveToolbar>().qualityObject = Child(root, "Quality", false);

        var report = root.AddComponent<CompteRenduManager>();
        report.roaster = roaster.transform;
        report.picturesRoaster = roaster;
        (report.motifs, report.diasgnostics, report.CAT, report.medicine) = (List(root, "Motifs"), List(root, "Hypotheses"), List(root, "CAT"), List(root, "Medicine"));
        report.examen = Child(root, "Examen").AddComponent<TMP_InputField>();
        report.recommandations = Child(root, "Recommandations").AddComponent<TMP_InputField>();
        (report.namesCATChien, report.videosCATChien, report.namesCATChat, report.videosCATChat) = (new() { Walk }, new() { "walk.mp4" }, new(), new());
        var search = Child(root, "CATSearch", false).AddComponent<CATAutocomplete>();
        (search.chatTextAsset, search.chienTextAsset, search.displayedList) = (Resources.Load<TextAsset>("chat"), Resources.Load<TextAsset>("chien"), report.CAT);
        search.inputField = Child(search.gameObject, "Field").AddComponent<TMP_InputField>();
        search.suggestionsTransform = Child(search.gameObject, "Suggestions").transform;
        search.suggestionPrefab = Prefab.Build("Suggestion", p => Child(p, "Text").AddComponent<TextMeshProUGUI>()).AddComponent<Button>();

        var end = Texts(Child(root, "EndCall", false).AddComponent<FindCompteRenduManager>());
        end.field = Child(end.gameObject, "Field").AddComponent<TMP_InputField>();
        end.field.onValueChanged.AddListener(end.TextFieldChanged);
        end.slider = Child(end.gameObject, "Slider").AddComponent<Slider>();
        (end.slider.maxValue, end.slider.wholeNumbers) = (20, true);
        end.slider.onValueChanged.AddListener(end.SliderChanged);
        Wire(call, ("callApp", app), ("hangUpPopUp", hangUp), ("endCallView", end.gameObject));
    });

    JSONObject Req(Action<Action<JSONObject>, Action<RequestError>> call)
    {
        JSONObject reply = null;
        string error = null;
        bool done = false;
        call(j => (reply, done) = (j, true), e => (error, done) = (e.err.Message, true));
        Wait(() => done);
        Assert.True(error == null, error + string.Join("\n", requests));
        return reply;
    }

    static int Id(JSONObject j) => int.Parse(j["data"]["id"].ToString());

    /// <summary>A signed-in clinic with a vet; its owner's dog with a consultation the owner asked for and the clinic scheduled now.</summary>
    Consultation Book(string price)
    {
        int clinicUser = SignInClinic();
        string code = ClinicManager.Instance.GetClinicField("clinicCode");
        Req((ok, ko) => GalraVoRequests.EditTarif(clinicUser, Json(("password", "motdepasse1"), ("priceConsultation", price)), ok, ko));
        int vet = Id(Req((ok, ko) => GalraVoRequests.AddVet(Json(("firstname", "Anne"), ("lastname", "Martin")), ok, ko)));
        var owner = Json(("email", "jean@example.org"), ("password", "motdepasse1"));
        Req((ok, ko) => OwnerRequests.Inscription(Json(("email", "jean@example.org"), ("password", "motdepasse1"), ("firstname", "Jean"), ("lastname", "Dupont"), ("phone", "+33-612345678"), ("clinicCode", code)), () => ok(null), ko));
        int ownerUser = Id(Req((ok, ko) => OwnerRequests.Connexion(owner, ok, ko)));
        Req((ok, ko) => OwnerRequests.AddAnimal(Json(("name", "Rex"), ("species", "DOG"), ("breed", "Beagle"), ("sex", "1"), ("birthDate", "2020-05-01")), () => ok(null), ko));
        string animal = Req((ok, ko) => OwnerRequests.GetOwner(ownerUser, ok, ko))["data"]["animals"].list[0]["id"].ToString();
        int id = Id(Req((ok, ko) => OwnerRequests.ScheduleConsultation(Json(("type", "CONSLT"), ("animalId", animal)), ok, ko)));
        if (price != "0")
        {
            // The owner pays on the billing page, which answers paid for this consultation only.
            server.MarkPaid(id);
            var href = Req((ok, ko) => OwnerRequests.GetRequest($"consultations/{id}/newPayment", ok, ko))["data"]["href"];
            new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(JSONUtilities.GetCleanString(href)).Wait();
        }
        Req((ok, ko) => GalraVoRequests.Connexion(Json(("email", "clinique@example.org"), ("password", "motdepasse1")), ok, ko));
        var data = Req((ok, ko) => GalraVoRequests.AssignConsultation(id, Json(("vetId", vet.ToString()), ("scheduldedAt", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"))), ok, ko));
        return Consultation.FromJSONbject(data["data"], id);
    }

    /// <summary>The consultation's card: its button connects, then opens the live panel.</summary>
    static Button Card(Consultation consultation, GameObject livePanel)
    {
        var go = new GameObject("Card");
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        var connect = go.AddComponent<Connect>();
        (connect.consultCard = go.AddComponent<RDVCard>()).FeedConsultation(consultation);
        var start = go.AddComponent<StartConsultCustomButton>();
        (start.panelPrefab, start.bypass) = (livePanel.GetComponent<CustomPanel>(), true);
        connect.success = new UnityEvent();
        connect.success.AddListener(start.LoadScreen);
        button.onClick.AddListener(connect.PrepareRequest);
        return button;
    }

    CallManager OpenLive(Consultation consultation)
    {
        Card(consultation, LivePanel(false)).Click();
        Wait(() => Panel() == "LivePanel");
        return Host.CurrentPanel(manager).GetComponent<CallManager>();
    }

    [Fact]
    public void ClinicCallsThePhoneThatSeesItsScreenshotsAndVideos()
    {
        Start(owner: false);
        Consultation consultation = Book("0");
        CallManager clinic = OpenLive(consultation);
        Assert.Contains(requests, l => l.StartsWith($"PATCH /api/live/connect/{consultation.id}"));
        CallManager phone = Object.Instantiate(LivePanel(true)).GetComponent<CallManager>();
        phone.ReceivedPayload(consultation);
        bool started = false;
        clinic.callStarted += () => started = true;
        Wait(() => started);
        Assert.Contains(requests, l => l.StartsWith($"PATCH /api/live/call/{consultation.id}"));
        Assert.NotEqual(DateTime.MinValue, clinic.startCallTime);

        // States cross every 0.1 s: the phone learns that the clinic shows its display.
        Player.RunSeconds(0.3f);
        Assert.True(phone.GetComponent<CallStateHandler>().GetPCState().isShowing);
        Assert.True(clinic.GetComponent<CallStateHandler>().GetMobileState().isFrontFacing);

        clinic.GetComponentInChildren<ScreenshotTaker>().GetComponent<RawImage>().texture = new Texture2D(4, 2);
        phone.GetComponentInChildren<ScreenshotTaker>().GetComponent<RawImage>().texture = new Texture2D(4, 2);
        clinic.GetComponentInChildren<ScreenshotTaker>().Screenshot();
        Player.RunFrames(2);
        Assert.Single(clinic.GetComponentsInChildren<TakenPicture>());
        Assert.Single(phone.GetComponentInChildren<PicturesRoaster>().GetPictures());
        Assert.True(File.Exists(Path.Combine(dataDir, consultation.id + "-0.png")));

        // The clinic picks the second dog video; the phone plays it too.
        VideoLibrary library = clinic.GetComponentInChildren<VideoLibrary>();
        ExecuteEvents.Click(library.thumbnailTransform.GetChild(1).gameObject);
        library.button.Click();
        Player.RunFrames(2);
        VideoPlayer phonePlayer = phone.GetComponentInChildren<VideoLibrary>().videoPlayer;
        Assert.True(phonePlayer.isPlaying);
        Assert.EndsWith("/dog-2.mp4", phonePlayer.url);

        ((GalraVoCallApp)clinic.GetComponent<CallApp>()).SendPointer(Vector2.zero);
        LiveToolbar toolbar = clinic.GetComponent<LiveToolbar>();
        toolbar.ToggleQuality();
        Assert.True(toolbar.qualityObject.activeSelf);

        // The clinic hangs up; the phone may join again after 15 s.
        clinic.HangUp();
        Wait(() => clinic.hangUpCallTime != DateTime.MinValue);
        Assert.Contains(requests, l => l.StartsWith($"PATCH /api/live/hangup/{consultation.id}"));
        HangUpPopUp popUp = phone.GetComponentInChildren<HangUpPopUp>(true);
        Player.RunFrames(2);
        Assert.True(popUp.gameObject.activeSelf);
        Player.RunSeconds(15.5f);
        Assert.Equal("Vous pouvez actualiser l'appel.", popUp.GetComponentsInChildren<TMP_Text>().First(t => t.name == "message").text);
        Assert.Empty(Player.Exceptions);
    }
}
