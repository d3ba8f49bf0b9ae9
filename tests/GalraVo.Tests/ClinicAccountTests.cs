/*
 * Tests the clinic app's account flows against the test server: sign-up and sign-in, logout,
 * editing details, vets, prices, custom consultation labels and form validation. ClinicTest builds
 * scene objects in code the way the inspector would, setting private serialized fields by
 * reflection with Wire and giving TMP labels and input fields their child objects, so components
 * run without a scene. Each test calls Start(owner: false) first, then drives components through
 * their public methods and blocks on callbacks or UI state with Wait. Errors are checked on the
 * manager's ErrorHandler panel, and confirmations on the generic pop-up's title.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>Scene objects for the clinic tests, wired as the inspector wires them.</summary>
public abstract class ClinicTest : AppTest
{
    /// <summary>
    /// Shared credentials: SignUpAndIn signs in with these, so any sign-up data a test passes must
    /// keep the same email and password.
    /// </summary>
    protected const string Email = "clinique@example.org", Password = "motdepasse1";

    /// <summary>Sets a [SerializeField] private field, as the inspector does.</summary>
    protected static T Wire<T>(T o, string field, object value)
    {
        // GetField with Instance and NonPublic finds private fields declared on the object's
        // runtime type, not private fields of its base classes; an unknown name returns null and
        // SetValue then throws. Returning o lets calls nest, as in ValidatorForm.
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
        return o;
    }

    protected static TMP_Text Label(Transform parent, string name = "Text")
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // TextMeshProUGUI is the UI subclass of TMP_Text, so the label fits every TMP_Text field
        // the components expose.
        return go.AddComponent<TextMeshProUGUI>();
    }

    protected static TMP_InputField Field(Transform parent)
    {
        var go = new GameObject("Input");
        go.transform.SetParent(parent, false);
        var field = go.AddComponent<TMP_InputField>();
        // The input field writes its text into textComponent, so each field gets its own label
        // child to render into.
        field.textComponent = Label(go.transform);
        return field;
    }

    /// <summary>
    /// Defaults make a complete sign-up; the phone carries the "+33-" prefix, which the edit form
    /// later shows stripped.
    /// </summary>
    protected static JSONObject SignUpData(string password = Password, string iban = "FR76 3000 6000 0112 3456 7890 189", string bic = "BNPAFRPP") =>
        Json(("email", Email), ("password", password), ("name", "Clinique du Parc"), ("phone", "+33-0102030405"),
            ("bankAccountIBAN", iban), ("bankAccountBIC", bic));

    /// <summary>An optional email field and a mandatory password field.</summary>
    protected static ButtonValidator ValidatorForm(UnityAction onValid = null)
    {
        var form = new GameObject("Form");
        // The event is created even without a listener, so ButtonValidator always has a callback
        // to invoke.
        var validated = new UnityEvent();
        if (onValid != null) validated.AddListener(onValid);
        // Email comes first and is optional; the password is mandatory, so an empty password alone
        // blocks validation.
        var validators = new List<InputValidator> { AddValidator<EmailFieldValidator>(form, false), AddValidator<PasswordFieldValidator>(form, true) };
        // The inner Wire sets validators, the outer one validateCallback, both on the same
        // ButtonValidator.
        return Wire(Wire(form.AddComponent<ButtonValidator>(), "validators", validators), "validateCallback", validated);
    }

    static T AddValidator<T>(GameObject form, bool mandatory) where T : FieldValidator
    {
        // Each validator lives on its own child, so GetComponentInChildren<T> in Type and Warns
        // reaches only that validator's input field and warning label.
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(form.transform, false);
        // The field is not kept here; Type finds it again through the validator's children.
        Field(go.transform);
        T v = go.AddComponent<T>();
        (v.isMandatory, v.error, v.warningTextObject) = (mandatory, "Champ non valide", Label(go.transform));
        return v;
    }

    /// <summary>
    /// Setting text goes through the input field's text property, so value-change listeners run;
    /// the test at the end relies on the email warning clearing on typing alone.
    /// </summary>
    protected static void Type<T>(ButtonValidator form, string text) where T : FieldValidator =>
        form.GetComponentInChildren<T>().GetComponentInChildren<TMP_InputField>().text = text;

    protected static bool Warns<T>(ButtonValidator form) where T : FieldValidator =>
        form.GetComponentInChildren<T>().warningTextObject.gameObject.activeSelf;

    /// <summary>
    /// Only the first title label is compared; a null detail means the message label must be hidden
    /// rather than empty.
    /// </summary>
    protected void AssertError(string title, string code, string detail)
    {
        // The panel is reached through the manager's ErrorHandler, the same object that
        // manager.ShowError feeds.
        ErrorPanel panel = manager.GetComponent<ErrorHandler>().errorPanel;
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal(title, panel.errorTitlesTextObjects[0].text);
        Assert.Equal(code, panel.errorCodeTextObject.text);
        Assert.Equal(detail != null, panel.errorMessageTextObject.gameObject.activeSelf);
        if (detail != null) Assert.Equal(detail, panel.errorMessageTextObject.text);
    }
}

/// <summary>The clinic's account, vets, prices and error messages, in the clinic app.</summary>
public class ClinicAccountTests : ClinicTest
{
    /// <summary>
    /// The panel starts hidden; components that need a password confirmation show it, and the price
    /// test checks that invalid input never does.
    /// </summary>
    static ConfirmPassword ConfirmPanel()
    {
        var c = new GameObject("ConfirmPassword").AddComponent<ConfirmPassword>();
        (c.pw1, c.pw2) = (Field(c.transform), Field(c.transform));
        c.gameObject.SetActive(false);
        return c;
    }

    /// <summary>
    /// pw2 defaults to Password, so a one-argument call types matching passwords.
    /// </summary>
    static void Confirm(ConfirmPassword c, string pw1, string pw2 = Password)
    {
        (c.pw1.text, c.pw2.text) = (pw1, pw2);
        c.Confirm();
    }

    /// <summary>
    /// Validates the data locally, signs up, signs in with the shared credentials, then loads the
    /// clinic into ClinicManager; each Wait holds the next step until the previous callback has
    /// run, so the load always sees the new session. Returns the id read from data.id of the login
    /// response.
    /// </summary>
    int SignUpAndIn(JSONObject data)
    {
        Assert.True(RequestsValidation.Inscription(data));
        bool done = false;
        GalraVoRequests.Inscription(data, () => done = true, manager.ShowError);
        Wait(() => done);
        JSONObject login = null;
        GalraVoRequests.Connexion(Json(("email", Email), ("password", Password)), j => login = j, manager.ShowError);
        Wait(() => login != null);
        int id = int.Parse(login["data"]["id"].ToString());
        done = false;
        ClinicManager.Instance.LoadClinicData(id, () => done = true);
        Wait(() => done);
        return id;
    }

    /// <summary>
    /// Null while the pop-up is hidden, so a test can wait for the next modal by waiting for a
    /// non-null title.
    /// </summary>
    string Modal() => manager.genericPopUp.gameObject.activeSelf ? manager.genericPopUp.titleTextObject.text : null;

    [Fact]
    public void ClinicSignsUpSignsInAndResetsItsPassword()
    {
        Start(owner: false);
        JSONObject partners = null;
        GalraVoRequests.GetPartners(j => partners = j);
        Wait(() => partners != null);
        // The partners list is fetched before sign-in; only the first entry's code is checked.
        Assert.Equal("DRVETO", partners["data"].list[0]["code"].GetCleanString());

        // Sign-in stores the clinic id in PlayerPrefs under "clinicId", and it matches the login
        // response.
        Assert.Equal(SignUpAndIn(SignUpData()), PlayerPrefs.GetInt("clinicId"));

        RequestError error = null;
        // No success callback is given; the error callback keeps the error and also shows it, so
        // the 401 status appears as code "401" on the panel.
        GalraVoRequests.Connexion(Json(("email", Email), ("password", "mauvais123")), null, e => { error = e; manager.ShowError(e); });
        Wait(() => error != null);
        AssertError("Connexion impossible", "401", "Votre adresse email ou votre mot de passe est incorrect.");

        bool reset = false;
        GalraVoRequests.ResetPassword(Json(("email", Email)), () => reset = true, manager.ShowError);
        Wait(() => reset);
    }

    [Fact]
    public void LogoutEndsTheSessionAndShowsTheButtonsScreen()
    {
        Start(owner: false);
        int userId = SignInClinic();
        // Restarting with a stored session opens on MainPanel instead of the first screen.
        Assert.Equal("MainPanel", Restart(owner: false));
        // Kept to check after logout; Unity's overloaded == makes a destroyed component compare
        // equal to null.
        ClinicManager signedIn = ClinicManager.Instance;

        var go = new GameObject("LogoutButton");
        CustomButton screen = go.AddComponent<CustomButton>();
        (screen.panelPrefab, screen.bypass) = (manager.firstPanel, true);
        go.AddComponent<Button>().onClick.AddListener(go.AddComponent<Logout>().RequestLogout);
        Assert.True(go.GetComponent<Button>().Click());
        Wait(() => Panel() == "FirstPanel");

        Assert.False(PlayerPrefs.HasKey("clinicId"));
        // The signed-in ClinicManager is destroyed by the logout.
        Assert.True(signedIn == null);
        RequestError error = null;
        // The old user id is refused with 401 once the session has ended.
        GalraVoRequests.GetVets(userId, null, e => error = e);
        Wait(() => error != null);
        Assert.Equal(401, error.err.StatusCode);
    }

    static EditClinic EditForm()
    {
        var go = new GameObject("EditClinic");
        go.SetActive(false);
        EditClinic edit = go.AddComponent<EditClinic>();
        edit.inputsKeys = new Dictionary<string, TMP_InputField> { ["name"] = Field(go.transform), ["phone"] = Field(go.transform) };
        edit.passwordConfirm = ConfirmPanel();
        go.SetActive(true);
        return edit;
    }

    [Fact]
    public void ClinicWithoutPhoneOpensItsDetailsFormWithAnEmptyPhone()
    {
        Start(owner: false);
        // Sign-up without phone or bank fields; the form must still open without throwing.
        SignUpAndIn(Json(("email", Email), ("password", Password), ("name", "Clinique du Parc")));
        // The form opens filled, with an empty phone.
        EditClinic edit = EditForm();
        // No exception was logged while the form filled itself.
        Assert.Empty(Player.Exceptions);
        Assert.Equal("Clinique du Parc", edit.inputsKeys["name"].text);
        Assert.Equal("", edit.inputsKeys["phone"].text);
    }

    [Fact]
    public void ClinicEditsItsNameAndPhoneBehindThePasswordConfirmation()
    {
        Start(owner: false);
        SignUpAndIn(SignUpData());
        var names = new GameObject("Names").AddComponent<NameDisplayer>();
        (names.nameTextObject, names.clinicCodeTextObject) = (Label(names.transform), Label(names.transform));
        // One frame lets NameDisplayer fill its labels from the loaded clinic.
        Player.Frame();
        Assert.Equal("Bonjour Clinique du Parc.", names.nameTextObject.text);
        // The code label prefixes the clinic code with "LV".
        Assert.Equal("Code clinique : LV" + ClinicManager.Instance.GetClinicCode(), names.clinicCodeTextObject.text);

        EditClinic edit = EditForm();
        // The stored phone starts with "+33-"; the form shows the number without it, and saving
        // adds it back, as checked after the confirmation.
        Assert.Equal("0102030405", edit.inputsKeys["phone"].text);

        (edit.inputsKeys["name"].text, edit.inputsKeys["phone"].text) = ("Clinique des Lilas", "0611223344");
        // PrepareRequest does not send yet; the change waits behind the password confirmation.
        edit.PrepareRequest();
        Confirm(edit.passwordConfirm, Password, "autre1234");
        Assert.Equal("Les mots de passe ne sont pas identiques", Modal());
        // With mismatched passwords no PATCH request is logged; requests holds one line per
        // request starting with its method.
        Assert.DoesNotContain(requests, l => l.StartsWith("PATCH"));
        // Closing the modal makes Modal() null again, so the next Wait sees only the success
        // message.
        manager.genericPopUp.CloseModal();

        Confirm(edit.passwordConfirm, Password);
        Wait(() => Modal() != null);
        Assert.Equal("Vos modifications ont bien été enregistrées.", Modal());
        Assert.Equal("+33-0611223344", ClinicManager.Instance.GetClinicField("phone"));
        Assert.Equal("Bonjour Clinique des Lilas.", names.nameTextObject.text);

        var pw = new GameObject("EditPassword").AddComponent<EditPassword>();
        (pw.oldPw, pw.newPw1, pw.newPw2) = (Field(pw.transform), Field(pw.transform), Field(pw.transform));
        // EditPassword opens the panel assigned here; after a correct old password and matching
        // new ones the panel hides itself.
        edit.passwordEdit = pw;
        edit.EditPassword();
        (pw.oldPw.text, pw.newPw1.text, pw.newPw2.text) = (Password, "nouveau2024", "nouveau2024");
        pw.Confirm();
        Wait(() => !pw.gameObject.activeSelf);
    }

    static T VetForm<T>(Transform parent) where T : BaseRequestInterface
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent, false);
        T form = go.AddComponent<T>();
        // Add and edit forms share the same three keys; each key gets its own input field child.
        form.inputsKeys = new[] { "firstname", "lastname", "councilNumber" }.ToDictionary(k => k, k => Field(go.transform));
        // The success event is created here because the tests count saves on it.
        form.success = new UnityEvent();
        return form;
    }

    [Fact]
    public void ClinicAddsTwoVetsThenEditsAndDeletesOne()
    {
        Start(owner: false);
        SignInClinic();
        var popUp = new GameObject("VetPopUp").AddComponent<VetPopUp>();
        (popUp.addForm, popUp.editForm) = (VetForm<AddVeterinaire>(popUp.transform), VetForm<EditVeterinaire>(popUp.transform));
        popUp.gameObject.SetActive(false);
        int saved = 0;
        popUp.addForm.success.AddListener(() => saved++);
        popUp.editForm.success.AddListener(() => saved++);

        // count is the total number of saves expected after each add, so the second add starts
        // only once the first is stored.
        foreach (var (first, last, count) in new[] { ("Anne", "Martin", 1), ("Paul", "Durand", 2) })
        {
            // A null vet opens the add form; a vet, as below, opens the edit form filled with its
            // data.
            popUp.Activate(null, true);
            (popUp.addForm.inputsKeys["firstname"].text, popUp.addForm.inputsKeys["lastname"].text) = (first, last);
            popUp.addForm.PrepareRequest();
            Wait(() => saved == count);
        }
        List<Veterinary> vets = ClinicManager.Instance.GetVets();
        // GetFormattedName puts "Dr. " before first and last name, in creation order.
        Assert.Equal(new[] { "Dr. Anne Martin", "Dr. Paul Durand" }, vets.Select(v => v.GetFormattedName()));

        popUp.Activate(vets[0], true);
        Assert.Equal("Martin", popUp.editForm.inputsKeys["lastname"].text);
        popUp.editForm.inputsKeys["lastname"].text = "Bernard";
        popUp.editForm.PrepareRequest();
        Wait(() => saved == 3);

        bool done = false;
        // The vets are reloaded inside the delete callback and done is set only after the reload,
        // so the check below sees the refreshed list.
        GalraVoRequests.DeleteVet(vets[1].id, () => ClinicManager.Instance.LoadVetsData(() => done = true), manager.ShowError);
        Wait(() => done);
        // Both the edit (Martin to Bernard) and the delete are visible in ClinicManager.
        Assert.Equal(new[] { "Dr. Anne Bernard" }, ClinicManager.Instance.GetVets().Select(v => v.GetFormattedName()));
    }

    static TarifModule Module(Transform parent, ConsultationType.TYPE type, ConfirmPassword confirm)
    {
        var m = new GameObject(type.ToString()).AddComponent<TarifModule>();
        m.transform.SetParent(parent, false);
        (m.consultType, m.passwordConfirm, m.displayTarif, m.inputfield) = (type, confirm, Label(m.transform), Field(m.transform));
        // customLabelTextObject is private, so it is set by reflection; the named child lets the
        // test find it later with Find.
        return Wire(m, "customLabelTextObject", Label(m.transform, "CustomLabel"));
    }

    [Fact]
    public void ClinicSetsItsPricesAndRenamesAConsultationType()
    {
        Start(owner: false);
        JSONObject data = SignUpData();
        // The partner field is added to the sign-up data so the partner warning applies.
        data.AddField("partner", "DRVETO");
        SignUpAndIn(data);

        var check = new GameObject("CheckTarifs").AddComponent<CheckTarifs>();
        (check.tarifsWarning, check.drVetoWarning) = (new GameObject("Zero"), new GameObject("DrVeto"));
        var labelPopUp = new GameObject("EditLabelPopUp").AddComponent<EditLabelPopUp>();
        TMP_InputField labelField = Field(labelPopUp.transform);
        labelField.onValueChanged.AddListener(labelPopUp.ValidateString);
        var ok = new GameObject("Ok").AddComponent<Button>();
        ok.onClick.AddListener(labelPopUp.Confirm);
        // Four private fields are set by nested Wire calls, then the pop-up is hidden until
        // AskEditLabel shows it.
        Wire(Wire(Wire(Wire(labelPopUp, "labelTextObject", labelField), "summaryLabel", Label(labelPopUp.transform)),
            "okButton", ok), "charCounter", Label(labelPopUp.transform)).gameObject.SetActive(false);

        var tarifs = new GameObject("EditTarifs").AddComponent<EditTarifs>();
        tarifs.passwordConfirm = ConfirmPanel();
        Wire(tarifs, "editLabelPopUp", labelPopUp);
        TarifModule consult = Module(tarifs.transform, ConsultationType.TYPE.CONSLT, tarifs.passwordConfirm);
        TarifModule tchat = Module(tarifs.transform, ConsultationType.TYPE.TCHAT, tarifs.passwordConfirm);
        tarifs.modulesDictionary = new Dictionary<string, TarifModule> { ["priceConsultation"] = consult, ["priceTchat"] = tchat };
        Player.Frame();
        // With no prices set, both warnings show after one frame.
        Assert.True(check.tarifsWarning.activeSelf && check.drVetoWarning.activeSelf);

        consult.inputfield.text = "abc";
        tarifs.UpdateTarifs();
        // A non-numeric price is rejected with a modal before the password confirmation opens.
        Assert.Equal("Valeur non valide", Modal());
        Assert.False(tarifs.passwordConfirm.gameObject.activeSelf);
        manager.genericPopUp.CloseModal();

        (consult.inputfield.text, tchat.inputfield.text) = ("30", "12,5");
        tarifs.UpdateTarifs();
        Confirm(tarifs.passwordConfirm, Password);
        Wait(() => !check.tarifsWarning.activeSelf);
        // Stored prices exclude tax: 30 / 1.2 = 25 and 12.5 / 1.2 ≈ 10.42, while the display keeps
        // the typed taxed price with two decimals.
        Assert.Equal(25f, float.Parse(ClinicManager.Instance.GetClinicField("priceConsultation")));
        Assert.Equal(10.42f, float.Parse(ClinicManager.Instance.GetClinicField("priceTchat")));
        Assert.Equal("30.00€<sup>TTC*</sup>", consult.displayTarif.text);
        var tchatTarif = new GameObject("TchatTarif");
        tchatTarif.SetActive(false);
        TMP_Text tchatText = Label(tchatTarif.transform);
        // Built inactive so the text field is wired before activation fills it; 10.42 × 1.2 =
        // 12.504 shows as "12.50".
        Wire(tchatTarif.AddComponent<TchatTarif>(), "tchatTarif", tchatText).gameObject.SetActive(true);
        Assert.Equal("12.50", tchatText.text);

        consult.AskEditLabel();
        Assert.True(labelPopUp.gameObject.activeSelf);
        // Click fails while the label field is empty; ValidateString, listening on value changes,
        // accepts it once text is typed.
        Assert.False(ok.Click());
        labelField.text = "Téléconsult";
        Assert.True(ok.Click());
        // Renaming also goes through the password confirmation, and the label is read back from
        // ClinicManager.
        Confirm(tarifs.passwordConfirm, Password);
        Wait(() => ClinicManager.Instance.GetCustomLabel(ConsultationType.TYPE.CONSLT) == "Téléconsult");
        Player.Frame();
        Assert.Equal("Téléconsult", consult.transform.Find("CustomLabel").GetComponent<TMP_Text>().text);
        var icon = new GameObject("Icon").AddComponent<ConsultIcon>();
        (icon.consultType, icon.tarifText) = (ConsultationType.TYPE.CONSLT, Label(icon.transform));
        TMP_Text iconLabel = Label(icon.transform);
        // ConsultIcon shows the clinic's custom label in place of the consultation type's name.
        Wire(icon, "consultTypeText", iconLabel).Init(null, "36.00€");
        Assert.Equal("Téléconsult", iconLabel.text);
    }

    [Fact]
    public void ButtonValidatorShowsTheInputErrorUntilEveryFieldIsValid()
    {
        Start(owner: false);
        int validated = 0;
        ButtonValidator form = ValidatorForm(() => validated++);

        Type<EmailFieldValidator>(form, "pas-un-email");
        // An invalid email plus an empty mandatory password show the input-error panel with code
        // 80400, both warnings, and no callback.
        form.AskValidate();
        AssertError("Erreur de saisie", "80400", "Veuillez corriger les champs en rouge.");
        Assert.Equal("Ce champ est obligatoire.", form.GetComponentInChildren<PasswordFieldValidator>().warningTextObject.text);
        Assert.True(Warns<EmailFieldValidator>(form) && Warns<PasswordFieldValidator>(form));
        Assert.Equal(0, validated);

        Type<EmailFieldValidator>(form, "anne@example.org");
        Type<PasswordFieldValidator>(form, "Motdepasse1");
        // Typing a valid email clears its warning without another AskValidate.
        Assert.False(Warns<EmailFieldValidator>(form));
        form.AskValidate();
        Assert.Equal(1, validated);
    }
}
