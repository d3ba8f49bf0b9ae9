/*
 * Checks the rules under the clinic's account and its requests: sign-up validation, the order of
 * the request queue, token storage, the HT to TTC price, the error panel's choice of texts, and
 * the field validators. Each test starts the clinic app and calls the static request or validation
 * classes directly, with no dashboard built. Errors are read back through AssertError from the
 * shared panel.
 */
using System.Collections.Generic;
using System.Linq;
using Proyecto26;
using UnityEngine;
using Xunit;

/// <summary>The rules that the clinic's account, vets, prices and error messages rest on.</summary>
public class ClinicRulesTests : ClinicTest
{
    const string Iban = "FR76 3000 6000 0112 3456 7890 189";

    [Theory]
    [InlineData("motdepasse", Iban, "BNPAFRPP", "Votre mot de passe doit contenir au moins 1 chiffre.")]
    [InlineData("mdp1", Iban, "BNPAFRPP", "Votre mot de passe doit faire plus de 8 caractères.")]
    [InlineData("motdepasse1", "FR76 3000", "BNPAFRPP", "Votre IBAN n'est pas valide.")]
    [InlineData("motdepasse1", Iban, "BNPA1RPP", "Votre BIC n'est pas valide.")]
    [InlineData("motdepasse1", Iban, "BNPA FR PP XXX", null)]
    public void SignUpChecksPasswordIbanAndBic(string password, string iban, string bic, string error)
    {
        Start(owner: false);
        JSONObject data = SignUpData(password, iban, bic);
        // Inscription returns false and shows the error panel on the first rule broken; the rows
        // show the password checked before the IBAN, and the IBAN before the BIC.
        Assert.Equal(error == null, RequestsValidation.Inscription(data));
        if (error != null) AssertError("Erreur", "400", error);
        else Assert.Equal("BNPAFRPPXXX", data["bankAccountBIC"].GetCleanString());
    }

    [Fact]
    public void RequestsRunOneAtATimeAndGoOnAfterAFailure()
    {
        Start(owner: false);
        var answered = new List<string>();
        int sentWhenFirstAnswered = 0;
        // Counts the requests sent so far when the first reply arrives; 1 means the next request
        // waits for that reply.
        GalraVoRequests.GetPartners(j => { answered.Add("partners"); sentWhenFirstAnswered = requests.Count(l => l.Contains("/api/")); });
        GalraVoRequests.Connexion(Json(("email", Email), ("password", Password)), null, e => answered.Add("login " + e.err.StatusCode));
        GalraVoRequests.GetPartners(j => answered.Add("partners"));
        Wait(() => answered.Count == 3);
        // The failed login in the middle does not stop the third request, and replies come back in
        // the order sent.
        Assert.Equal(new[] { "partners", "login 401", "partners" }, answered);
        Assert.Equal(1, sentWhenFirstAnswered);
    }

    [Fact]
    public void AThrowingCallbackOrANetworkErrorLetsTheQueueGoOnAndShowsItsOwnError()
    {
        Start(owner: false);
        bool answered = false;
        // A callback that throws must not block the requests queued after it.
        GalraVoRequests.GetPartners(j => throw new System.InvalidOperationException("callback"));
        GalraVoRequests.Connexion(Json(("email", Email), ("password", Password)), null, manager.ShowError);
        GalraVoRequests.GetPartners(j => answered = true);
        Wait(() => answered);
        AssertError("Connexion impossible", "401", "Votre adresse email ou votre mot de passe est incorrect.");

        // With no network the error has no body: the panel shows its own code, not the earlier one's.
        Offline();
        RequestError offline = null;
        GalraVoRequests.GetPartners(null, e => { offline = e; manager.ShowError(e); });
        Wait(() => offline != null);
        AssertError("Un problème est survenu", "0", null);
        Online();
        answered = false;
        GalraVoRequests.GetPartners(j => answered = true);
        Wait(() => answered);
    }

    [Fact]
    public void TheTokenFromTheLoginReplyIsKeptAndSentBack()
    {
        Start(owner: false);
        RequestError before = null;
        // Before any login the server refuses with 401.
        GalraVoRequests.GetClinic(1, null, e => before = e);
        Wait(() => before != null);
        Assert.Equal(401, before.err.StatusCode);
        SignInClinic();   // its GetClinic waits for an authorised answer
        // The token is kept in PlayerPrefs under AuthToken; the test expects 48 hex characters.
        Assert.Matches("^[0-9a-f]{48}$", PlayerPrefs.GetString("AuthToken"));
    }

    /// <summary>
    /// TTC is HT × 1.2 rounded to cents: 10.42 × 1.2 = 12.504, which gives 12.5; 0 and negative
    /// prices come back unchanged.
    /// </summary>
    [Theory]
    [InlineData(20f, 24f)]
    [InlineData(10.42f, 12.5f)]
    [InlineData(0f, 0f)]
    [InlineData(-5f, -5f)]
    public void TtcAddsTwentyPercentRoundedToCents(float ht, float ttc) => Assert.Equal(ttc, Consultation.GetTTCPrice(ht));

    /// <summary>
    /// The title comes from the method and route; the detail comes from the route with the code, or
    /// from the message, as the password row shows; an unknown route with 500 gives the generic
    /// title and no detail.
    /// </summary>
    [Theory]
    [InlineData("PATCH", "clinics/7", 403, "Accès refusé", "Modification impossible", "Vous n'avez pas accès à cette ressource.")]
    [InlineData("PATCH", "users/7/password", 403, "Ancien mot de passe incorrect", "Modification du mot de passe impossible", "Votre mot de passe actuel est incorrect.")]
    [InlineData("DELETE", "vets/7", 404, "Autre texte", "Suppression du vétérinaire impossible", "Ce vétérinaire n'existe pas ou a déjà été supprimé.")]
    [InlineData("GET", "inconnu", 500, "Panne", "Un problème est survenu", null)]
    public void ErrorPanelMatchesTheRouteThenTheCode(string method, string path, int code, string message, string title, string detail)
    {
        Start(owner: false);
        // A hand-built error that looks like a server reply, with the route in its helper and a
        // JSON body holding the code and message.
        manager.ShowError(new RequestError
        {
            helper = new RequestHelper { Method = method, Uri = RequestsManager.domainURL + "/api/" + path },
            err = new RequestException(message, true, false, code, $"{{\"errors\":{{\"code\":{code},\"message\":\"{message}\"}}}}"),
        });
        AssertError(title, code.ToString(), detail);
    }

    /// <summary>
    /// An empty email passes; a password passes with a capital and a digit, and fails when it lacks
    /// either.
    /// </summary>
    [Theory]
    [InlineData("anne@example.org", true, "Motdepasse1", true)]
    [InlineData("", true, "Mot de passe 2", true)]
    [InlineData("Anne <anne@example.org>", false, "motdepasse1", false)]
    [InlineData("anne@example.", false, "Motdepasse", false)]
    public void FieldValidatorsMarkEachInvalidField(string email, bool emailValid, string password, bool passwordValid)
    {
        Start(owner: false);
        // Check enables the form only when every field passes, and each failing field shows its
        // own warning.
        ButtonValidator form = ValidatorForm();
        Type<EmailFieldValidator>(form, email);
        Type<PasswordFieldValidator>(form, password);
        Assert.Equal(emailValid && passwordValid, form.Check());
        Assert.Equal(!emailValid, Warns<EmailFieldValidator>(form));
        Assert.Equal(!passwordValid, Warns<PasswordFieldValidator>(form));
    }
}
