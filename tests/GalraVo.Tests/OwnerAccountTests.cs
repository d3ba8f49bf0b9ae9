using System;
using System.Linq;
using GalraVoExample;
using TMPro;
using UnityEngine;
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
}
