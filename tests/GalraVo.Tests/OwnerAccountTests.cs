/*
 * End-to-end tests of the owner app: a clinic signs up and sets its prices, then an owner joins
 * with the clinic's code and goes on to edit the profile, manage animals and photos, and book
 * consultations. Every network call is callback-based, and Result and Done turn it into a blocking
 * step by pumping frames through Wait until the callback fires. Each test must first run
 * ClinicThenOwnerApp and then SignUpAndIn, because the later steps read the signed-in owner from
 * the OwnerManager singleton. The UI pieces are built by hand from GameObjects, and the private
 * inspector fields are set through Wire. Assertions read the shared request log, the app's panels
 * and PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GalraVoExample;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using T = ConsultationType.TYPE;

/// <summary>The owner's account, animals and booking, in the owner app.</summary>
public class OwnerAccountTests : AppTest
{
    /// <summary>
    /// Shared password for the clinic and the owner; at 11 characters it passes the length rule
    /// that "court1" fails in the first test.
    /// </summary>
    const string Pw = "motdepasse1";
    /// <summary>
    /// Read from the singleton on every use, so it always reflects the OwnerManager alive at that
    /// moment.
    /// </summary>
    static OwnerManager Owner => OwnerManager.Instance;
    ErrorPanel Errors => manager.GetComponent<ErrorHandler>().errorPanel;
    /// <summary>
    /// Rethrows a request's error message, for requests the test expects to succeed, so a failure
    /// surfaces instead of leaving Wait without a callback.
    /// </summary>
    static readonly Action<RequestError> Fail = e => throw new Exception(e.err.Message);

    /// <summary>
    /// Passes start a callback that stores the value and raises done, then pumps until done; if
    /// start answers synchronously, Wait returns at once, and a second answer would overwrite the
    /// first.
    /// </summary>
    static R Result<R>(Action<Action<R>> start)
    {
        (R result, bool done) = (default, false);
        // The lambda captures the locals, so the assignment is visible to the Wait condition
        // below.
        start(r => (result, done) = (r, true));
        Wait(() => done);
        return result;
    }

    /// <summary>
    /// Adapts a no-value callback to Result&lt;bool&gt; by answering true; only the completion
    /// matters.
    /// </summary>
    static void Done(Action<Action> start) => Result<bool>(cb => start(() => cb(true)));

    /// <summary>A clinic (20 € HT consultations, "Vaccins" for prevention) signs up; the owner app starts.</summary>
    string ClinicThenOwnerApp()
    {
        Start(owner: false);
        // Returns the clinic user's id, which EditTarif needs to address the clinic.
        int clinicUser = SignInClinic();
        // The code is read before the reset below wipes the clinic session; the owner needs it to
        // join this clinic.
        string code = ClinicManager.Instance.GetClinicCode();
        // Sets the consultation price to 20 and the prevention label to "Vaccins"; the theory and
        // booking tests rely on both values.
        Result<JSONObject>(cb => GalraVoRequests.EditTarif(clinicUser, Json(("password", Pw), ("priceConsultation", "20"), ("labelPrevention", "Vaccins")), cb, Fail));
        // Resets the player and all saved preferences so the owner app starts without the clinic's
        // session or a stored ownerId.
        Player.Reset();
        PlayerPrefs.DeleteAll();
        Assert.Equal("FirstPanel", Start(owner: true));
        return code;
    }

    /// <summary>
    /// Civility "1" and "2" come out as "Monsieur" and "Madame" in GetOwnerName; the phone is
    /// stored with a "+33-" prefix.
    /// </summary>
    static JSONObject OwnerForm(string code, string password, string civility = "1", string phone = "+33-0612345678") => Json(("email", "jean@example.org"),
        ("password", password), ("firstname", "Jean"), ("lastname", "Dupont"), ("civility", civility), ("phone", phone), ("clinicCode", code));

    /// <summary>Signs up (after the form's check), signs in and loads the owner.</summary>
    int SignUpAndIn(string code, string civility = "1", string phone = "+33-0612345678")
    {
        JSONObject form = OwnerForm(code, Pw, civility, phone);
        // Local validation must pass first; the first test shows that a rejected form sends no
        // request.
        Assert.True(RequestsValidation.InscriptionOwner(form));
        Done(cb => OwnerRequests.Inscription(form, cb, Fail));
        JSONObject login = Result<JSONObject>(cb => OwnerRequests.Connexion(Json(("email", "jean@example.org"), ("password", Pw)), cb, Fail));
        // The owner id comes from the sign-in reply and is needed by LoadOwnerData, so loading
        // cannot come before sign-in.
        int userId = int.Parse(login["data"]["id"].ToString());
        Done(cb => Owner.LoadOwnerData(userId, cb, Fail));
        return userId;
    }

    [Fact]
    public void OwnerSignsUpWithTheClinicCodeSignsInAndAsksForAPasswordReset()
    {
        string code = ClinicThenOwnerApp();
        // "court1" is 6 characters, so validation fails locally and shows the length error.
        Assert.False(RequestsValidation.InscriptionOwner(OwnerForm(code, "court1")));
        Assert.Equal("Votre mot de passe doit faire plus de 8 caractères.", Errors.errorMessageTextObject.text);
        // Proves the validation runs before any POST to /api/owners is sent.
        Assert.DoesNotContain(requests, l => l.StartsWith("POST /api/owners"));

        int userId = SignUpAndIn(code);
        // Sign-in leaves the owner id in PlayerPrefs; the logout test checks that it is removed.
        Assert.Equal(userId, PlayerPrefs.GetInt("ownerId"));
        Assert.Equal("Clinique du Parc", Owner.GetClinicName());
        Assert.Equal("1.0.0", Result<string>(cb => OwnerRequests.GetVersion(cb, Fail)));
        // A password reset only has to complete; Fail would throw on an error reply.
        Done(cb => OwnerRequests.ResetPassword(Json(("email", "jean@example.org")), cb, Fail));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void OwnerLoadFailsWhenTheNetworkDropsBeforeThePrices()
    {
        int userId = SignUpAndIn(ClinicThenOwnerApp());
        // The network drops right after the profile arrives: the load reports a failure.
        server.Log += line => { if (line.StartsWith("GET /api/owners/")) Offline(); };
        bool failed = false;
        // The success callback does nothing; the test can only finish through the failure callback
        // setting failed.
        Owner.LoadOwnerData(userId, () => { }, e => failed = true);
        Wait(() => failed);
    }

    [Fact]
    public void LogoutEndsTheSessionAndShowsTheButtonsScreen()
    {
        SignUpAndIn(ClinicThenOwnerApp());
        var button = new GameObject("Logout");
        // The logout button's CustomButton points at the first panel, the screen logout should
        // return to.
        button.AddComponent<CustomButton>().panelPrefab = manager.firstPanel;
        manager.ShowScreen(manager.truePanel);
        // One second of frames lets the screen change settle before logging out.
        Player.RunSeconds(1f);
        button.AddComponent<LogoutOwner>().RequestLogout();
        Player.RunSeconds(1f);
        Assert.Equal("FirstPanel", Panel());
        // Logout must remove the stored owner id and destroy the OwnerManager singleton.
        Assert.False(PlayerPrefs.HasKey("ownerId"));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<OwnerManager>());
        Assert.Contains("POST /api/auth/logout -> 200", requests);
    }

    /// <summary>
    /// Creates a named child under parent and returns the component added to it.
    /// </summary>
    static C Add<C>(GameObject parent, string name) where C : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<C>();
    }

    static TMP_Text Text(GameObject parent, string name) => Add<TextMeshProUGUI>(parent, name);

    /// <summary>
    /// Each input field gets a TextMeshProUGUI on its own object as its text component.
    /// </summary>
    static TMP_InputField Field(Component form, string name)
    {
        var field = Add<TMP_InputField>(form.gameObject, name);
        field.textComponent = field.gameObject.AddComponent<TextMeshProUGUI>();
        return field;
    }

    /// <summary>The profile form with its three fields, opened.</summary>
    static EditInformations EditForm()
    {
        var form = new GameObject("EditInformations");
        // The object stays inactive while the component is added, so Unity defers its Awake and
        // OnEnable until the fields are wired below.
        form.SetActive(false);
        var edit = form.AddComponent<EditInformations>();
        foreach (string key in new[] { "lastname", "firstname", "phone" }) edit.inputsKeys[key] = Field(edit, key);
        // Activation runs the deferred callbacks with inputsKeys already filled; the frame after
        // it lets Start run.
        form.SetActive(true);
        Player.Frame();
        return edit;
    }

    [Fact]
    public void OwnerWithoutPhoneOpensTheProfileForm()
    {
        SignUpAndIn(ClinicThenOwnerApp(), phone: "");
        EditInformations edit = EditForm();
        // The form opens filled in, with an empty phone.
        Assert.Empty(Player.Exceptions);
        // The fields are filled from the loaded owner in order lastname, firstname, phone; an
        // owner who signed up with an empty phone gets an empty phone field.
        Assert.Equal(new[] { "Dupont", "Jean", "" }, new[] { "lastname", "firstname", "phone" }.Select(k => edit.inputsKeys[k].text));
    }

    [Fact]
    public void OwnerEditsProfileEmailAndPasswordAndCallsTheClinic()
    {
        SignUpAndIn(ClinicThenOwnerApp());
        GenericPopUp popUp = manager.genericPopUp;
        EditInformations edit = EditForm();
        // The field shows the phone without the "+33-" prefix, yet GetOwnerPhone returns it with
        // the prefix after saving, so the prefix is put back on save.
        Assert.Equal("0612345678", edit.inputsKeys["phone"].text);
        edit.inputsKeys["lastname"].text = "Durand";
        edit.PrepareRequest();
        Wait(() => popUp.gameObject.activeSelf);
        Assert.Equal("Vos modifications ont bien été enregistrées.", popUp.titleTextObject.text);
        // The name reads civility title, last name, first name, with the new last name.
        Assert.Equal("Monsieur Durand Jean", Owner.GetOwnerName());
        Assert.Equal("+33-0612345678", Owner.GetOwnerPhone());
        popUp.CloseModal();

        // The pop-up stays open on a wrong password.
        var email = new GameObject("EditEmail").AddComponent<EditEmailOwner>();
        (email.email, email.password) = (Field(email, "email"), Field(email, "password"));
        email.Display();
        (email.email.text, email.password.text) = ("jean.durand@example.org", "mauvais12");
        email.Confirm();
        Wait(() => Errors.gameObject.activeSelf);
        Assert.Equal("Le mot de passe saisi est incorrect.", Errors.errorMessageTextObject.text);
        // After a rejection the email pop-up stays open, so the owner can try again.
        Assert.True(email.gameObject.activeSelf);
        email.password.text = Pw;
        email.Confirm();
        // With the right password the change goes through and the pop-up closes.
        Wait(() => !email.gameObject.activeSelf);

        var pw = new GameObject("EditPassword").AddComponent<EditPasswordOwner>();
        (pw.oldPw, pw.newPw1, pw.newPw2) = (Field(pw, "old"), Field(pw, "new1"), Field(pw, "new2"));
        pw.Display();
        (pw.oldPw.text, pw.newPw1.text, pw.newPw2.text) = (Pw, "nouveau123", "nouveau124");
        pw.Confirm();
        // Checked right after Confirm without waiting, so the mismatch is caught locally and no
        // request is sent.
        Assert.Equal("Les mots de passe ne sont pas identiques", popUp.titleTextObject.text);
        pw.newPw2.text = "nouveau123";
        pw.Confirm();
        Wait(() => !pw.gameObject.activeSelf);
        // Signing in with the new email and password proves both changes reached the server; Fail
        // would throw otherwise.
        Result<JSONObject>(cb => OwnerRequests.Connexion(Json(("email", "jean.durand@example.org"), ("password", "nouveau123")), cb, Fail));

        new GameObject("Call").AddComponent<CallClinic>().OpenPhoneCall();
        Assert.Equal("tel://0102030405", Application.OpenedUrls.Last());
        Assert.Empty(Player.Exceptions);
    }

    [Theory]
    [InlineData("1", T.CONSLT, 20f, "", "Monsieur Dupont Jean")]
    [InlineData("2", T.PREVNT, 0f, "Vaccins", "Madame Dupont Jean")]
    public void OwnerManagerReadsNamePricesAndLabels(string civility, T type, float price, string label, string name)
    {
        SignUpAndIn(ClinicThenOwnerApp(), civility);
        Assert.Equal(name, Owner.GetOwnerName());
        // The price lookup and its float form must agree; prevention is 0 because only the
        // consultation price was set.
        Assert.Equal((price, price), (Owner.GetPrice(type.ToString()), Owner.GetPriceAsFloat(type.ToString())));
        // An unknown type such as "TCHAT" falls back to 0 and formats as "0.00€".
        Assert.Equal((0f, "0.00€"), (Owner.GetPrice("TCHAT"), Owner.GetPriceAsString("TCHAT")));
        // Only prevention got a custom label, so consultation returns null, compared here as "".
        Assert.Equal(label, Owner.GetCustomLabel(type) ?? "");
        Assert.True(Owner.HasClinic());
    }

    [Theory]
    [InlineData("{'id':5,'name':'Rex','species':'dog','weight':12.5,'birthDate':'2019-04-01','photo':''}", Animal.SPECIES.DOG, 12.5f, "2019-04-01")]
    [InlineData("{'id':6,'name':'Nemo','species':'FISH','birtDate':{'date':'2018-02-03 00:00:00'},'photo':''}", Animal.SPECIES.CAT, 0f, "2018-02-03")]
    public void AnimalIsReadFromTheServersReply(string json, Animal.SPECIES species, float weight, string birth)
    {
        // The data rows use single quotes to stay readable and are turned into JSON's double
        // quotes here.
        Animal a = Animal.FromJSONObject(new JSONObject(json.Replace('\'', '"')));
        // Row two shows "FISH" read as CAT, a missing weight read as 0, and a birth date given
        // under 'birtDate' as an object whose 'date' string keeps only its day.
        Assert.Equal((species, weight, DateTime.Parse(birth)), (a.species, a.weight, a.birthDate));
        // An empty photo leaves no texture.
        Assert.Null(a.photoTexture);
    }

    static ImageDisplayer Displayer(GameObject go)
    {
        var displayer = go.AddComponent<ImageDisplayer>();
        displayer.image = go.AddComponent<Image>();
        return displayer;
    }

    /// <summary>
    /// Builds a named prefab through Prefab.Build, lets build add children, then puts a CustomPanel
    /// on the root.
    /// </summary>
    static CustomPanel Screen(string name, Action<GameObject> build = null) =>
        Prefab.Build(name, go => build?.Invoke(go)).AddComponent<CustomPanel>();

    /// <summary>The animals screen: the icons and the button opening the edit screen.</summary>
    static CustomPanel AnimalsPanel(CustomPanel editPanel) => Screen("AnimalsPanel", go =>
    {
        var lister = Add<AnimalsLister>(go, "Lister");
        // The icon prefab carries its own displayer and selection marker, which the lister copies
        // for each animal.
        lister.prefab = Prefab.Build("AnimalIcon", icon =>
        {
            var ai = icon.AddComponent<AnimalIcon>();
            ai.displayer = Displayer(icon);
            ai.selectObject = new GameObject("Selected");
        }).GetComponent<AnimalIcon>();
        // LoadAnimalEdit needs the lister for the selected animal and the screen to open; the
        // booking screen passes null because it uses only the lister.
        var edit = go.AddComponent<LoadAnimalEdit>();
        (edit.lister, edit.panel) = (lister, editPanel);
    });

    [Fact]
    public void OwnerAddsTwoAnimalsWithAPhotoAndOpensOneForEdit()
    {
        SignUpAndIn(ClinicThenOwnerApp());
        var loader = new GameObject("PhotoPicker").AddComponent<AndroidImageLoader>();
        loader.displayer = Displayer(loader.gameObject);
        // The widths 40 and 50 make each animal's picture recognisable later by its texture width.
        foreach (var (name, species, width) in new[] { ("Rex", "DOG", 40), ("Mimi", "CAT", 50) })
        {
            string path = Path.Combine(dataDir, name + ".png");
            File.WriteAllBytes(path, new Texture2D(width, 30).EncodeToPNG());
            EasyMobile.Media.Gallery.QueuePick(path);
            loader.AskForImage();
            // The picked image loads over later frames; the width shows which file ended up in the
            // sprite.
            Wait(() => loader.displayer.image.sprite?.texture.width == width);
            // A freshly picked image marks the displayer dirty, and the loading modal must be
            // closed once it shows.
            Assert.True(loader.displayer.IsDirty);
            Assert.False(manager.loadingModal.activeSelf);
            // The resized texture is sent as the animal's photo in JSON form.
            string photo = loader.displayer.GetResizedTexture().GetPictureAsJson();
            Done(cb => OwnerRequests.AddAnimal(Json(("name", name), ("species", species), ("photo", photo)), cb, Fail));
        }
        // A picked file that is not an image keeps the last photo and clears the loading screen.
        string note = Path.Combine(dataDir, "note.txt");
        File.WriteAllText(note, "Rex");
        EasyMobile.Media.Gallery.QueuePick(note);
        loader.AskForImage();
        Player.RunSeconds(1f);
        Assert.False(manager.loadingModal.activeSelf);
        // Width 50 is still Mimi's picture, so a failed pick leaves the previous image in place.
        Assert.Equal(50, loader.displayer.image.sprite.texture.width);
        // Reloads the owner so the two new animals are in OwnerManager before the list screen
        // reads them.
        Done(Owner.ReloadOwner);

        // Each icon shows its species' picture until its photo arrives, then the photo (saved too).
        manager.ShowScreen(AnimalsPanel(Screen("AnimalEdit", go => go.AddComponent<TMP_Dropdown>().gameObject.AddComponent<GetAnimalsList>())));
        // The first child of panelsTransform is the screen now shown.
        AnimalIcon[] icons = manager.panelsTransform.GetChild(0).GetComponentsInChildren<AnimalIcon>();
        Assert.Equal(new[] { "Rex", "Mimi" }, icons.Select(i => i.animalData.name));
        // Before any photo arrives, each icon shows a sprite named after its species in lower
        // case.
        Assert.Equal(new[] { "dog", "cat" }, icons.Select(i => i.displayer.image.sprite.name));
        // Waits until every icon shows its animal's downloaded photo instead of the species
        // sprite.
        Wait(() => icons.All(i => i.displayer.image.sprite.texture == i.animalData.photoTexture));
        Assert.Equal(new[] { 40, 50 }, icons.Select(i => i.displayer.image.sprite.texture.width));
        // Each downloaded photo is also written to dataDir as <id>.png.
        Assert.True(File.Exists(Path.Combine(dataDir, icons[0].animalData.id + ".png")));

        // Selecting an icon makes that animal the one LoadAnimalEdit opens.
        icons[0].OnSelected();
        Player.RunSeconds(1f);
        Host.CurrentPanel(manager).GetComponent<LoadAnimalEdit>().RequestAnimalEdit();
        Player.RunSeconds(1f);
        Assert.Equal("AnimalEdit", Panel());
        var speciesList = Host.CurrentPanel(manager).GetComponent<GetAnimalsList>();
        // The stored code "DOG" selects the option labelled "Chien"; GetSpeciesCodeFromLabel turns
        // the label back into the code for the update.
        speciesList.SetOption(icons[0].animalData.species.ToString());
        Assert.Equal("Chien", speciesList.GetCurrentOption());
        JSONObject update = Json(("name", "Rex II"), ("species", Animal.GetSpeciesCodeFromLabel(speciesList.GetCurrentOption())));
        Done(cb => OwnerRequests.UpdateAnimal(icons[0].animalData.id, update, cb, Fail));
        Done(cb => OwnerRequests.DeleteAnimal(icons[1].animalData.id, cb, Fail));
        Done(Owner.ReloadOwner);
        // After the rename and the deletion, only "Rex II" remains.
        Assert.Equal("Rex II", Owner.GetAnimals().Single().name);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void PhotoCacheAnswersQueuedCallersOnceThenFromMemory()
    {
        int userId = SignUpAndIn(ClinicThenOwnerApp());
        Done(cb => OwnerRequests.AddAnimal(Json(("name", "Rex"), ("photo", new Texture2D(8, 8).GetPictureAsJson())), cb, Fail));
        int id = int.Parse(Result<JSONObject>(cb => OwnerRequests.GetOwner(userId, cb, Fail))["data"]["animals"].list[0]["id"].ToString());
        var answers = new List<(int caller, Texture2D tex)>();
        AnimalPicturesManager pictures = AnimalPicturesManager.Instance;
        // Both requests are queued before the single download finishes.
        foreach (int caller in new[] { 1, 2 }) pictures.RequestAnimalPicture(id, t => answers.Add((caller, t)));
        Player.RunSeconds(1f);
        // Both queued callers are answered once the download ends, in the order they asked.
        Assert.Equal(new[] { 1, 2 }, answers.Select(a => a.caller));
        pictures.RequestAnimalPicture(id, t => answers.Add((3, t)));
        // Checked without running any frame, so a third caller is answered at once from memory.
        Assert.Equal(3, answers.Count);
        Assert.All(answers, a => Assert.Same(answers[0].tex, a.tex));
        // All three callers receive one texture, fetched by a single GET.
        Assert.Single(requests, l => l.StartsWith($"GET /api/animals/{id}/photo"));
    }

    [Fact]
    public void PhotoAddedAfterAnEmptyDownloadComesWithTheNextRequest()
    {
        int userId = SignUpAndIn(ClinicThenOwnerApp());
        Done(cb => OwnerRequests.AddAnimal(Json(("name", "Rex")), cb, Fail));
        int id = int.Parse(Result<JSONObject>(cb => OwnerRequests.GetOwner(userId, cb, Fail))["data"]["animals"].list[0]["id"].ToString());
        AnimalPicturesManager pictures = AnimalPicturesManager.Instance;
        // An animal without a photo gets none; once its owner adds one, the next request brings it.
        Assert.Null(Result<Texture2D>(cb => pictures.RequestAnimalPicture(id, cb)));
        Done(cb => OwnerRequests.UpdateAnimal(id, Json(("photo", new Texture2D(8, 8).GetPictureAsJson())), cb, Fail));
        // After the photo is added, the next request downloads it again, so the earlier empty
        // answer was not kept.
        Assert.Equal(8, Result<Texture2D>(cb => pictures.RequestAnimalPicture(id, cb)).width);
    }

    /// <summary>The booking screen and the urgency and confirm screens it leads to.</summary>
    static CustomPanel BookingPanel() => Screen("Booking", go =>
    {
        var s = go.AddComponent<ScheduleConsultation>();
        s.typeLister = Add<RDVTypeLister>(go, "Types");
        foreach (T type in new[] { T.CONSLT, T.PREVNT, T.URGNCY })
        {
            var icon = Add<Icon>(s.typeLister.gameObject, type.ToString());
            (icon.consultType, icon.selectObject) = (type, new GameObject("Selected"));
            Wire(icon, "text", Text(icon.gameObject, "Label"));
            Wire(icon, "descriptionText", new GameObject("Description"));
        }
        // Only the lister of a fresh animals screen is used; it is moved under the booking screen.
        s.animalsLister = AnimalsPanel(null).GetComponentInChildren<AnimalsLister>();
        s.animalsLister.transform.SetParent(go.transform);
        s.typeLister.selectCallback = new UnityEngine.Events.UnityEvent();
        // Selecting a type calls UpdateView, which is what enables the next button.
        s.typeLister.selectCallback.AddListener(s.UpdateView);
        // All four summary texts share one object; only the confirm screen's texts are checked.
        s.animalTextObject = s.consultationTypeTextObject = s.clinicTextObject = s.priceTextObject = Text(go, "Summary");
        s.nextButton = Add<Button>(go, "Next");
        s.urgencyWarningScreen = Screen("UrgencyWarning");
        s.confirmScreen = Screen("Confirm", c =>
        {
            var confirm = c.AddComponent<ConfirmRendezVous>();
            c.AddComponent<GalraVoPayment>();
            confirm.consultOKPanel = Screen("ConsultOK");
            // The submit text is checked to tell a free request from a payment.
            confirm.button = Text(Add<Button>(c, "Submit").gameObject, "Text");
            (confirm.animalTextObject, confirm.consultationTypeTextObject, confirm.clinicTextObject, confirm.priceTextObject) =
                (Text(c, "Animal"), Text(c, "Type"), Text(c, "Clinic"), Text(c, "Price"));
        });
    });

    /// <summary>A private [SerializeField], as the inspector sets it.</summary>
    static void Wire(object o, string field, object v) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, v);

    /// <summary>Booking screen → type → next: the confirm (or urgency) screen.</summary>
    ConfirmRendezVous Book(CustomPanel booking, T type)
    {
        manager.ShowScreen(booking);
        Player.RunSeconds(1f);
        var schedule = Host.CurrentPanel(manager).GetComponent<ScheduleConsultation>();
        // The next button stays disabled until a consultation type is selected.
        Assert.False(schedule.nextButton.interactable);
        schedule.typeLister.Select(schedule.typeLister.GetComponentsInChildren<Icon>().Single(i => i.consultType == type));
        Assert.True(schedule.nextButton.interactable);
        // Moves on to the confirm screen, or to the urgency warning for URGNCY.
        schedule.CheckConsultationTypeAndPrepareRequest();
        Player.RunSeconds(1f);
        // The urgency screen has no ConfirmRendezVous, so the value is not used in that case.
        return Host.CurrentPanel(manager).GetComponent<ConfirmRendezVous>();
    }

    [Fact]
    public void OwnerBooksAFreeConsultationThenAPaidOneWhosePaymentFailsUntilPaid()
    {
        SignUpAndIn(ClinicThenOwnerApp());
        Done(cb => OwnerRequests.AddAnimal(Json(("name", "Rex"), ("species", "DOG")), cb, Fail));
        Done(Owner.ReloadOwner);
        CustomPanel booking = BookingPanel();
        Book(booking, T.URGNCY);
        // An urgency goes to the warning screen and books nothing.
        Assert.Equal("UrgencyWarning", Panel());

        ConfirmRendezVous confirm = Book(booking, T.PREVNT);
        Assert.Equal("<b>Type de consultation :</b> Vaccins.", confirm.consultationTypeTextObject.text);
        Assert.Equal("<b>Animal concerné :</b> Rex.", confirm.animalTextObject.text);
        // Prevention has no price, so the button sends the request directly without payment.
        Assert.Equal("<b>Tarif :</b> 0.00€.", confirm.priceTextObject.text);
        Assert.Equal("Envoyer ma demande de rendez-vous", confirm.button.text);
        confirm.SubmitConsultation();
        Wait(() => Panel() == "ConsultOK");

        confirm = Book(booking, T.CONSLT);
        // The 20 set for consultations shows as 24.00€, i.e. 20 × 1.2.
        Assert.Equal("<b>Tarif :</b> 24.00€.", confirm.priceTextObject.text);
        Assert.Equal("<b>Votre clinique :</b> Clinique du Parc.", confirm.clinicTextObject.text);
        Assert.Equal("Procéder au paiement", confirm.button.text);
        confirm.SubmitConsultation();
        Wait(() => manager.genericPopUp.gameObject.activeSelf);
        // Payment is refused with 402 until the server marks it as paid, and the app stays on the
        // confirm screen.
        Assert.Equal("Paiement échoué pour raison : 402 - Paiement refusé", manager.genericPopUp.titleTextObject.text);
        Assert.Equal("Confirm", Panel());
        manager.genericPopUp.CloseModal();

        // Once the server marks the payment as paid, the same confirm screen can submit again.
        server.MarkPaid();
        confirm.SubmitConsultation();
        Wait(() => Panel() == "ConsultOK");
        JSONObject future = Result<JSONObject>(cb => OwnerRequests.GetFutureConsultations(cb, Fail));
        // Only the prevention and the paid consultation are booked, in that order; the urgency
        // never was.
        Assert.Equal(new[] { "PREVNT", "CONSLT" }, future["data"].list.Select(c => c["type"].GetCleanString()));
        Assert.Empty(Player.Exceptions);
    }
}
