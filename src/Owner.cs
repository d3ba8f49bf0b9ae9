using System;

/// <summary>
/// A pet owner as a consultation, a chat or the clinic's client list carries it.
/// </summary>
[Serializable]
public class Owner
{
    public string firstname;
    public string lastname;
    public string phone;
    public string email;
    public int civility;

    public static Owner FromJSONObject(JSONObject json)
    {
        Owner owner = new Owner();
        owner.FeedFields(json);
        return owner;
    }

    /// <summary>
    /// Reads the fields as OwnerManager does: the email sits under "user".
    /// </summary>
    protected void FeedFields(JSONObject json)
    {
        json.GetField("firstname", firstnameField => { firstname = firstnameField.GetCleanString(); }, JSONUtilities.FailedGetField);
        json.GetField("lastname", lastnameField => { lastname = lastnameField.GetCleanString(); }, JSONUtilities.FailedGetField);
        json.GetField("phone", phoneField => { phone = phoneField.GetCleanString(); }, JSONUtilities.FailedGetField);
        json.GetField("civility", civilityField => { civility = Int32.Parse(civilityField.GetCleanString()); }, JSONUtilities.FailedOptionalField);
        json.GetField("user", user =>
        {
            user.GetField("email", emailField => { email = emailField.GetCleanString(); }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);
    }

    /// <summary>
    /// "Dupont Jean", or with civility the OwnerManager rule: 1 gives "Monsieur Dupont Jean", any
    /// other value "Madame Dupont Jean".
    /// </summary>
    public string GetFormattedName(bool withCivility = false)
    {
        string name = lastname + " " + firstname;
        if (withCivility)
        {
            name = (civility == 1 ? "Monsieur" : "Madame") + " " + name;
        }
        return name;
    }
}
