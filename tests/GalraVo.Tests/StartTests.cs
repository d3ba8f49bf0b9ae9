using GalraVoExample;
using UnityEngine;
using Xunit;

/// <summary>The start of each app.</summary>
public class StartTests : AppTest
{
    /// <summary>The main panel as the clinic scene holds it: AddFirstVet with the vet pop-up.</summary>
    static VetPopUp AddFirstVetTo(CustomPanel mainPanel)
    {
        var popUp = new GameObject("VetPopUp").AddComponent<VetPopUp>();
        popUp.transform.SetParent(mainPanel.transform);
        popUp.gameObject.SetActive(false);
        popUp.addForm = new GameObject("AddVet").AddComponent<AddVeterinaire>();
        popUp.addForm.transform.SetParent(popUp.transform);
        popUp.editForm = new GameObject("EditVet").AddComponent<EditVeterinaire>();
        popUp.editForm.transform.SetParent(popUp.transform);
        mainPanel.gameObject.AddComponent<AddFirstVet>().vetPopUp = popUp;
        return popUp;
    }

    [Fact]
    public void ClinicStartsOnFirstPanelThenMainPanelOnceSignedIn()
    {
        Assert.Equal("FirstPanel", Start(owner: false));
        Assert.Contains(requests, l => l.StartsWith("GET /versionOSX.txt"));

        int userId = SignInClinic();
        Assert.Equal(userId, PlayerPrefs.GetInt("clinicId"));

        // A restart with the saved session loads the clinic; the main panel is told it has no vet.
        Restart(owner: false, m => AddFirstVetTo(m.truePanel));
        Assert.Equal("MainPanel", Panel());
        Assert.Equal("Clinique du Parc", ClinicManager.Instance.GetClinicField("name"));
        VetPopUp shown = Host.CurrentPanel(manager).GetComponentInChildren<VetPopUp>(true);
        Assert.True(shown.gameObject.activeSelf);
        Assert.True(shown.addForm.gameObject.activeSelf);
    }

    [Fact]
    public void ClinicOffersTheUpdateWhenTheServerHasAnotherVersion()
    {
        server.VersionOSX = "2.0.0";
        Start(owner: false);
        Assert.True(manager.genericPopUp.gameObject.activeSelf);
        Assert.Equal("Une mise à jour est disponible", manager.genericPopUp.titleTextObject.text);
        Assert.Equal("LoadingPanel", Panel());

        // "Ignorer" goes on to the first panel.
        manager.genericPopUp.CloseModal();
        Player.RunSeconds(1f);
        Assert.Equal("FirstPanel", Panel());
        Assert.Empty(Application.OpenedUrls);

        // "Télécharger" opens the update page and quits without loading the session.
        Restart(owner: false);
        Assert.True(manager.genericPopUp.validButtonTextObject.GetComponentInParent<UnityEngine.UI.Button>().Click());
        Player.RunSeconds(2f);
        Assert.Equal(new[] { "https://updates.example/maj/" }, Application.OpenedUrls);
        Assert.True(Application.QuitRequested);
        Assert.Equal("LoadingPanel", Panel());
    }

    [Fact]
    public void OwnerStartsWithoutVersionCheckAndLoadsASavedSession()
    {
        SignInClinic();
        string code = ClinicManager.Instance.GetClinicCode();
        requests.Clear();

        Restart(owner: true);
        Assert.Equal("FirstPanel", Panel());
        Assert.DoesNotContain(requests, l => l.Contains("version"));

        bool signedUp = false;
        OwnerRequests.Inscription(Json(("email", "jean@example.org"), ("password", "motdepasse2"), ("firstname", "Jean"),
            ("lastname", "Dupont"), ("clinicCode", code)), () => signedUp = true);
        Wait(() => signedUp);
        JSONObject login = null;
        OwnerRequests.Connexion(Json(("email", "jean@example.org"), ("password", "motdepasse2")), j => login = j);
        Wait(() => login != null);
        bool loaded = false;
        OwnerManager.Instance.LoadOwnerData(int.Parse(login["data"]["id"].ToString()), () => loaded = true);
        Wait(() => loaded);

        // The saved owner is loaded at the next start, with the clinic's prices.
        Assert.Equal("MainPanel", Restart(owner: true));
        Assert.Equal("Clinique du Parc", OwnerManager.Instance.GetClinicName());
        Assert.Equal(0f, OwnerManager.Instance.GetPrice("CONSLT"));

        // A saved owner the server no longer knows leads to the first panel.
        PlayerPrefs.SetInt("ownerId", 9999);
        Assert.Equal("FirstPanel", Restart(owner: true));
    }
}
