using System;
using System.Linq;
using GalraVoExample;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 15 to 19: the owner's account, animals and booking, in the owner app.</summary>
public class OwnerAccountTests : AppTest
{
    const string Pw = "motdepasse1";
    ErrorPanel Errors => manager.GetComponent<ErrorHandler>().errorPanel;

    /// <summary>A clinic (consultation 20 € HT, custom prevention label) signs up; then the owner app starts on its own.</summary>
    string ClinicThenOwnerApp()
    {
        Start(owner: false);
        int clinicUser = SignInClinic();
        string code = ClinicManager.Instance.GetClinicCode();
        bool priced = false;
        GalraVoRequests.EditTarif(clinicUser, Json(("password", "motdepasse1"), ("priceConsultation", "20"), ("labelPrevention", "Vaccins")),
            j => priced = true, e => throw new Exception(e.err.Message));
        Wait(() => priced);
        Player.Reset();
        PlayerPrefs.DeleteAll();
        Assert.Equal("FirstPanel", Start(owner: true));
        return code;
    }

    static JSONObject OwnerForm(string code, string password) => Json(("email", "jean@example.org"), ("password", password),
        ("firstname", "Jean"), ("lastname", "Dupont"), ("civility", "1"), ("phone", "+33-0612345678"), ("clinicCode", code));

    /// <summary>Signs up (after the form's check), signs in and loads the owner as the sign-in screen does.</summary>
    int SignUpAndIn(string code)
    {
        JSONObject form = OwnerForm(code, Pw);
        Assert.True(RequestsValidation.InscriptionOwner(form));
        bool signedUp = false;
        OwnerRequests.Inscription(form, () => signedUp = true, e => throw new Exception(e.err.Message));
        Wait(() => signedUp);
        JSONObject login = null;
        OwnerRequests.Connexion(Json(("email", "jean@example.org"), ("password", Pw)), j => login = j);
        Wait(() => login != null);
        int userId = int.Parse(login["data"]["id"].ToString());
        bool loaded = false;
        OwnerManager.Instance.LoadOwnerData(userId, () => loaded = true);
        Wait(() => loaded);
        return userId;
    }

    [Fact]
    public void OwnerSignsUpWithTheClinicCodeSignsInAndAsksForAPasswordReset()
    {
        string code = ClinicThenOwnerApp();

        // A short password is stopped before any request.
        Assert.False(RequestsValidation.InscriptionOwner(OwnerForm(code, "court1")));
        Assert.Equal("Votre mot de passe doit faire plus de 8 caractères.", Errors.errorMessageTextObject.text);
        Assert.DoesNotContain(requests, l => l.StartsWith("POST /api/owners"));

        int userId = SignUpAndIn(code);
        Assert.Equal(userId, PlayerPrefs.GetInt("ownerId"));
        Assert.Equal(userId, OwnerManager.Instance.GetOwnerID());
        Assert.Equal("Clinique du Parc", OwnerManager.Instance.GetClinicName());

        string version = null;
        OwnerRequests.GetVersion(v => version = v);
        Wait(() => version != null);
        Assert.Equal("1.0.0", version);

        bool reset = false;
        OwnerRequests.ResetPassword(Json(("email", "jean@example.org")), () => reset = true);
        Wait(() => reset);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void LogoutEndsTheSessionAndShowsTheButtonsScreen()
    {
        SignUpAndIn(ClinicThenOwnerApp());
        var button = new GameObject("Logout");
        button.AddComponent<CustomButton>().panelPrefab = manager.firstPanel;
        manager.ShowScreen(manager.truePanel);
        Player.RunSeconds(1f);

        button.AddComponent<LogoutOwner>().RequestLogout();
        Player.RunSeconds(1f);
        Assert.Equal("FirstPanel", Panel());
        Assert.False(PlayerPrefs.HasKey("ownerId"));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<OwnerManager>());
        Assert.Contains("POST /api/auth/logout -> 200", requests);
    }

    static TMP_InputField Field(GameObject form, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(form.transform);
        var field = go.AddComponent<TMP_InputField>();
        field.textComponent = go.AddComponent<TextMeshProUGUI>();
        return field;
    }

    [Fact]
    public void OwnerEditsProfileEmailAndPasswordAndCallsTheClinic()
    {
        SignUpAndIn(ClinicThenOwnerApp());
        GenericPopUp popUp = manager.genericPopUp;

        // The profile form as the screen holds it: fed from the owner, "+33-" stripped.
        var form = new GameObject("EditInformations");
        form.SetActive(false);
        var edit = form.AddComponent<EditInformations>();
        foreach (string key in new[] { "lastname", "firstname", "phone" }) edit.inputsKeys[key] = Field(form, key);
        form.SetActive(true);
        Player.Frame();
        Assert.Equal("0612345678", edit.inputsKeys["phone"].text);
        Assert.Equal("Dupont", edit.inputsKeys["lastname"].text);
        edit.inputsKeys["lastname"].text = "Durand";
        edit.PrepareRequest();
        Wait(() => popUp.gameObject.activeSelf);
        Assert.Equal("Vos modifications ont bien été enregistrées.", popUp.titleTextObject.text);
        Assert.Equal("Monsieur Durand Jean", OwnerManager.Instance.GetOwnerName());
        Assert.Equal("+33-0612345678", OwnerManager.Instance.GetOwnerPhone());
        popUp.CloseModal();

        // The email pop-up stays open on a wrong password, closes once it is right.
        var emailPopUp = new GameObject("EditEmail").AddComponent<EditEmailOwner>();
        emailPopUp.email = Field(emailPopUp.gameObject, "email");
        emailPopUp.password = Field(emailPopUp.gameObject, "password");
        emailPopUp.Display();
        emailPopUp.email.text = "jean.durand@example.org";
        emailPopUp.password.text = "mauvais12";
        emailPopUp.Confirm();
        Wait(() => Errors.gameObject.activeSelf);
        Assert.Equal("Le mot de passe saisi est incorrect.", Errors.errorMessageTextObject.text);
        Assert.True(emailPopUp.gameObject.activeSelf);
        emailPopUp.password.text = Pw;
        emailPopUp.Confirm();
        Wait(() => !emailPopUp.gameObject.activeSelf);

        // New passwords must match; then the change is made.
        var pwPopUp = new GameObject("EditPassword").AddComponent<EditPasswordOwner>();
        pwPopUp.oldPw = Field(pwPopUp.gameObject, "old");
        pwPopUp.newPw1 = Field(pwPopUp.gameObject, "new1");
        pwPopUp.newPw2 = Field(pwPopUp.gameObject, "new2");
        pwPopUp.Display();
        pwPopUp.oldPw.text = Pw;
        pwPopUp.newPw1.text = "nouveau123";
        pwPopUp.newPw2.text = "nouveau124";
        pwPopUp.Confirm();
        Assert.Equal("Les mots de passe ne sont pas identiques", popUp.titleTextObject.text);
        pwPopUp.newPw2.text = "nouveau123";
        pwPopUp.Confirm();
        Wait(() => !pwPopUp.gameObject.activeSelf);

        JSONObject login = null;
        OwnerRequests.Connexion(Json(("email", "jean.durand@example.org"), ("password", "nouveau123")), j => login = j);
        Wait(() => login != null);

        new GameObject("Call").AddComponent<CallClinic>().OpenPhoneCall();
        Assert.Equal("tel://0102030405", Application.OpenedUrls.Last());
        Assert.Empty(Player.Exceptions);
    }

    /// <summary>An internal OwnerRequests entry (Unity builds every script into one assembly; the tests are another).</summary>
    static void Internal(string name, params object[] args) =>
        typeof(OwnerRequests).GetMethod(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, args);

    /// <summary>A picture in the device gallery, width x 30 pixels.</summary>
    string GalleryPicture(string name, int width)
    {
        var tex = new Texture2D(width, 30);
        tex.SetPixels(Enumerable.Repeat(Color.red, width * 30).ToArray());
        string path = System.IO.Path.Combine(dataDir, name + ".png");
        System.IO.File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    static ImageDisplayer Displayer(GameObject go)
    {
        var displayer = go.AddComponent<ImageDisplayer>();
        displayer.image = go.AddComponent<Image>();
        return displayer;
    }

    /// <summary>The animals screen: the lister of icons and the button opening the edit screen.</summary>
    static CustomPanel AnimalsPanel(CustomPanel editPanel) => Prefab.Build("AnimalsPanel", go =>
    {
        var lister = new GameObject("Lister").AddComponent<AnimalsLister>();
        lister.transform.SetParent(go.transform);
        lister.prefab = Prefab.Build("AnimalIcon", icon =>
        {
            var ai = icon.AddComponent<AnimalIcon>();
            ai.displayer = Displayer(icon);
            ai.selectObject = new GameObject("Selected");
            ai.selectObject.transform.SetParent(icon.transform);
        }).GetComponent<AnimalIcon>();
        var edit = go.AddComponent<LoadAnimalEdit>();
        edit.lister = lister;
        edit.panel = editPanel;
    }).AddComponent<CustomPanel>();

    [Fact]
    public void OwnerAddsTwoAnimalsWithAPhotoAndOpensOneForEdit()
    {
        SignUpAndIn(ClinicThenOwnerApp());
        var loader = new GameObject("PhotoPicker").AddComponent<AndroidImageLoader>();
        loader.displayer = Displayer(loader.gameObject);
        foreach (var (name, species, width) in new[] { ("Rex", "DOG", 40), ("Mimi", "CAT", 50) })
        {
            EasyMobile.Media.Gallery.QueuePick(GalleryPicture(name, width));
            loader.AskForImage();
            Wait(() => loader.displayer.image.sprite?.texture.width == width);
            Assert.True(loader.displayer.IsDirty);
            Assert.False(manager.loadingModal.activeSelf);
            bool added = false;
            OwnerRequests.AddAnimal(Json(("name", name), ("species", species), ("photo", loader.displayer.GetResizedTexture().GetPictureAsJson())),
                () => added = true, e => throw new Exception(e.err.Message));
            Wait(() => added);
        }
        bool reloaded = false;
        OwnerManager.Instance.ReloadOwner(() => reloaded = true);
        Wait(() => reloaded);

        // Each icon shows its species' picture until its photo arrives, then the photo (saved too).
        CustomPanel editPanel = Prefab.Build("AnimalEdit", go =>
        {
            go.AddComponent<TMP_Dropdown>();
            go.AddComponent<GetAnimalsList>();
        }).AddComponent<CustomPanel>();
        manager.ShowScreen(AnimalsPanel(editPanel));
        AnimalIcon[] icons = manager.panelsTransform.GetChild(0).GetComponentsInChildren<AnimalIcon>();
        Assert.Equal(new[] { "Rex", "Mimi" }, icons.Select(i => i.animalData.name));
        Assert.Equal(new[] { "dog", "cat" }, icons.Select(i => i.displayer.image.sprite.name));
        Wait(() => icons.All(i => i.displayer.image.sprite.texture == i.animalData.photoTexture));
        Assert.Equal(new[] { 40, 50 }, icons.Select(i => i.displayer.image.sprite.texture.width));
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(dataDir, icons[0].animalData.id + ".png")));

        icons[0].OnSelected();
        Player.RunSeconds(1f);
        Host.CurrentPanel(manager).GetComponent<LoadAnimalEdit>().RequestAnimalEdit();
        Player.RunSeconds(1f);
        Assert.Equal("AnimalEdit", Panel());
        Animal rex = icons[0].animalData;
        var speciesList = Host.CurrentPanel(manager).GetComponent<GetAnimalsList>();
        speciesList.SetOption(rex.species.ToString());
        Assert.Equal("Chien", speciesList.GetCurrentOption());

        int done = 0;
        Action<RequestError> failed = e => throw new Exception(e.err.Message);
        Internal("UpdateAnimal", rex.id, Json(("name", "Rex II"), ("species", Animal.GetSpeciesCodeFromLabel(speciesList.GetCurrentOption()))), (Action)(() => done++), failed);
        Internal("DeleteAnimal", icons[1].animalData.id, (Action)(() => done++), failed);
        Wait(() => done == 2);
        OwnerManager.Instance.ReloadOwner(() => done++);
        Wait(() => done == 3);
        Assert.Equal("Rex II", OwnerManager.Instance.GetAnimals().Single().name);
        Assert.Empty(Player.Exceptions);
    }

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    static CustomPanel Screen(string name, Action<GameObject> build = null) =>
        Prefab.Build(name, go => build?.Invoke(go)).AddComponent<CustomPanel>();

    /// <summary>The booking screen: type icons, animals, summary texts, next button, urgency and confirm screens.</summary>
    static CustomPanel BookingPanel() => Screen("Booking", go =>
    {
        var s = go.AddComponent<ScheduleConsultation>();
        s.typeLister = Add<RDVTypeLister>(go, "Types");
        foreach (ConsultationType.TYPE type in new[] { ConsultationType.TYPE.CONSLT, ConsultationType.TYPE.PREVNT, ConsultationType.TYPE.URGNCY })
        {
            var icon = Add<Icon>(s.typeLister.gameObject, type.ToString());
            icon.consultType = type;
            icon.selectObject = new GameObject("Selected");
            typeof(Icon).GetField("text", Private).SetValue(icon, Add<TextMeshProUGUI>(icon.gameObject, "Label"));
            typeof(Icon).GetField("descriptionText", Private).SetValue(icon, new GameObject("Description"));
        }
        s.animalsLister = AnimalsPanel(null).GetComponentInChildren<AnimalsLister>();
        s.animalsLister.transform.SetParent(go.transform);
        s.typeLister.selectCallback = new UnityEngine.Events.UnityEvent();
        s.typeLister.selectCallback.AddListener(s.UpdateView);
        s.animalTextObject = Add<TextMeshProUGUI>(go, "Animal");
        s.consultationTypeTextObject = Add<TextMeshProUGUI>(go, "Type");
        s.clinicTextObject = Add<TextMeshProUGUI>(go, "Clinic");
        s.priceTextObject = Add<TextMeshProUGUI>(go, "Price");
        s.nextButton = Add<Button>(go, "Next");
        s.urgencyWarningScreen = Screen("UrgencyWarning");
        s.confirmScreen = Screen("Confirm", c =>
        {
            var confirm = c.AddComponent<ConfirmRendezVous>();
            c.AddComponent<GalraVoPayment>();
            confirm.consultOKPanel = Screen("ConsultOK");
            confirm.button = Add<TextMeshProUGUI>(Add<Button>(c, "Submit").gameObject, "Text");
            confirm.animalTextObject = Add<TextMeshProUGUI>(c, "Animal");
            confirm.consultationTypeTextObject = Add<TextMeshProUGUI>(c, "Type");
            confirm.clinicTextObject = Add<TextMeshProUGUI>(c, "Clinic");
            confirm.priceTextObject = Add<TextMeshProUGUI>(c, "Price");
        });
    });

    const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

    /// <summary>Shows the booking screen, picks the type and goes on; the confirm or urgency screen is shown.</summary>
    ScheduleConsultation Book(CustomPanel booking, ConsultationType.TYPE type)
    {
        manager.ShowScreen(booking);
        Player.RunSeconds(1f);
        var schedule = Host.CurrentPanel(manager).GetComponent<ScheduleConsultation>();
        Assert.False(schedule.nextButton.interactable);
        schedule.typeLister.Select(schedule.typeLister.GetComponentsInChildren<Icon>().Single(i => i.consultType == type));
        Assert.True(schedule.nextButton.interactable);
        schedule.CheckConsultationTypeAndPrepareRequest();
        Player.RunSeconds(1f);
        return schedule;
    }

    [Fact]
    public void OwnerBooksAFreeConsultationThenAPaidOneWhosePaymentFailsUntilPaid()
    {
        SignUpAndIn(ClinicThenOwnerApp());
        bool added = false;
        OwnerRequests.AddAnimal(Json(("name", "Rex"), ("species", "DOG")), () => added = true);
        Wait(() => added);
        OwnerManager.Instance.ReloadOwner(() => added = false);
        Wait(() => !added);
        CustomPanel booking = BookingPanel();

        Book(booking, ConsultationType.TYPE.URGNCY);
        Assert.Equal("UrgencyWarning", Panel());

        ScheduleConsultation schedule = Book(booking, ConsultationType.TYPE.PREVNT);
        var confirm = Host.CurrentPanel(manager).GetComponent<ConfirmRendezVous>();
        Assert.Equal("<b>Type de consultation :</b> Vaccins.", confirm.consultationTypeTextObject.text);
        Assert.Equal("<b>Animal concerné :</b> Rex.", confirm.animalTextObject.text);
        Assert.Equal("<b>Tarif :</b> 0.00€.", confirm.priceTextObject.text);
        Assert.Equal("Envoyer ma demande de rendez-vous", confirm.button.text);
        confirm.SubmitConsultation();
        Wait(() => Panel() == "ConsultOK");

        Book(booking, ConsultationType.TYPE.CONSLT);
        confirm = Host.CurrentPanel(manager).GetComponent<ConfirmRendezVous>();
        Assert.Equal("<b>Tarif :</b> 24.00€.", confirm.priceTextObject.text);
        Assert.Equal("<b>Votre clinique :</b> Clinique du Parc.", confirm.clinicTextObject.text);
        Assert.Equal("Procéder au paiement", confirm.button.text);
        confirm.SubmitConsultation();
        Wait(() => manager.genericPopUp.gameObject.activeSelf);
        Assert.Equal("Paiement échoué pour raison : 402 - Paiement refusé", manager.genericPopUp.titleTextObject.text);
        Assert.Equal("Confirm", Panel());
        manager.genericPopUp.CloseModal();

        server.MarkPaid();
        confirm.SubmitConsultation();
        Wait(() => Panel() == "ConsultOK");
        JSONObject future = null;
        OwnerRequests.GetFutureConsultations(j => future = j);
        Wait(() => future != null);
        Assert.Equal(new[] { "PREVNT", "CONSLT" }, future["data"].list.Select(c => c["type"].GetCleanString()));
        Assert.Empty(Player.Exceptions);
    }
}
