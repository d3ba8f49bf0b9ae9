/*
 * Serializable veterinarian record read from a JSONObject. FromJSONObject reads each field through
 * JSONUtilities: id, firstname and lastname report misses with FailedGetField, and the other
 * fields with FailedOptionalField. A non-empty photo string is decoded into photoTexture. The
 * class also formats a display name and exports its text fields as a string dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Veterinary
{
    /// <summary>
    /// Stays 0 when the JSON has no id field.
    /// </summary>
    public int id = 0;
    public string firstname;
    public string lastname;
    public string councilNumber;
    public string photo;
    public string signature;
    public Texture2D photoTexture;
    public static Veterinary FromJSONObject(JSONObject vet)
    {
        Veterinary veto = new Veterinary();
        // int.Parse throws FormatException if the cleaned id text is not an integer.
        vet.GetField("id", (JSONObject id) => { veto.id = int.Parse(JSONUtilities.GetCleanString(id)); }, JSONUtilities.FailedGetField);
        vet.GetField("firstname", (JSONObject firstname) => { veto.firstname = JSONUtilities.GetCleanString(firstname); }, JSONUtilities.FailedGetField);
        vet.GetField("lastname", (JSONObject lastname) => { veto.lastname = JSONUtilities.GetCleanString(lastname); }, JSONUtilities.FailedGetField);
        vet.GetField("councilNumber", (JSONObject councilNumber) => { veto.councilNumber = JSONUtilities.GetCleanString(councilNumber); }, JSONUtilities.FailedOptionalField);
        vet.GetField("photo", (JSONObject photo) => { veto.photo = JSONUtilities.GetCleanString(photo); }, JSONUtilities.FailedOptionalField);
        vet.GetField("signature", (JSONObject signature) => { veto.signature = JSONUtilities.GetCleanString(signature); }, JSONUtilities.FailedOptionalField);
        
        // photoTexture stays null when photo is missing or empty.
        if(!string.IsNullOrEmpty(veto.photo))
        {
            veto.photoTexture = JSONUtilities.GetJsonAsPicture(veto.photo);
        }

        return veto;
    }

    public string GetFormattedName()
    {
        // Null name parts concatenate as empty text, giving for example "Dr.  Smith" when
        // firstname is missing.
        return "Dr. " + firstname + " " + lastname;
    }

    // all fields despite id
    public Dictionary<string, string> GetDictionary()
    {
        // Values are null for fields the JSON lacked. photoTexture is not included.
        return new Dictionary<string, string>() { 
        {  "firstname", firstname}, 
        {  "lastname", lastname},
        {  "councilNumber", councilNumber},
        {  "photo", photo},
        {  "signature", signature},
        };
    }
}
