/*
 * Keeps the logged-in owner's JSON record and the clinic price JSON for the session, and answers
 * questions about them. Instance lazily creates a persistent GameObject that carries this
 * component. LoadOwnerData fetches the owner, saves its id in PlayerPrefs, adds a
 * ConsultationsManager and then loads prices, signalling success only after that. Getters walk
 * nested fields of the stored JSON, mostly through GetField callbacks that leave a default such as
 * -1, null or empty when a field is missing. Logout clears the saved id and destroys the object,
 * so the next Instance access starts a fresh, empty manager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class OwnerManager : MonoBehaviour
{
    private static OwnerManager instance;

    public static OwnerManager Instance
    {
        get
        {
            // Unity's overloaded check is also true for a destroyed object, so a manager destroyed
            // by Logout is replaced here.
            if (!instance)
            {
                // Adding the component at creation runs Awake, which marks the new object to
                // survive scene loads.
                instance = new GameObject("OwnerManager", typeof(OwnerManager)).GetComponent<OwnerManager>();
            }

            return instance;
        }
    }

    public ConsultationsManager consultationsManager;

    /// <summary>
    /// Set by LoadOwnerData; getters read it without a null check, so a successful load must come
    /// first.
    /// </summary>
    private JSONObject ownerObject;
    /// <summary>
    /// Replaced only when a price request succeeds; an owner without a clinic keeps whatever was
    /// loaded before.
    /// </summary>
    private JSONObject pricesObject;

    public int GetOwnerID()
    {
        // Stays -1 when data, user or id is missing.
        int ownerID = -1;

        ownerObject.GetField("data", (data) =>
        {
            data.GetField("user", (user) =>
            {
                // Parses the raw JSON text of the id.
                user.GetField("id", (id) => { ownerID = Int32.Parse(id.ToString()); },
                    JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);

        return ownerID;
    }

    public void ChangePassword(string oldPw, string newPw, Action successCallback = null, Action failureCallback = null)
    {
        JSONObject pwJson = new JSONObject();
        pwJson.AddField("oldPassword", oldPw);
        pwJson.AddField("newPassword", newPw);

        // The server response is ignored; success only runs the callback.
        GalraVoRequests.EditPassword(GetOwnerID(), pwJson,
            (obj) => { successCallback?.Invoke(); },
            (err) =>
            {
                InterfaceManager.Instance.ShowError(err);
                failureCallback?.Invoke();
            });
    }

    public void ChangeEmail(string email, string pw, Action successCallback = null, Action failureCallback = null)
    {
        JSONObject emailJson = new JSONObject();
        emailJson.AddField("email", email);
        emailJson.AddField("password", pw);

        // The current password is sent together with the new email in the request body.
        OwnerRequests.UpdateOwner(GetOwnerID(), emailJson, successCallback,
            (err) =>
            {
                InterfaceManager.Instance.ShowError(err);
                failureCallback?.Invoke();
            });
    }

    public void Logout(Action success)
    {
        // On failure the error is shown, and both the saved id and this manager are kept.
        OwnerRequests.Logout(() =>
        {
            PlayerPrefs.DeleteKey("ownerId");
            // Destroying the object also removes the ConsultationsManager that was added to it.
            Destroy(this.gameObject);
            success?.Invoke();
        }, InterfaceManager.Instance.ShowError);
    }

    private void InstantiateConsultationManager()
    {
        // Keeps a single ConsultationsManager across repeated owner loads.
        if (consultationsManager == null)
        {
            consultationsManager = this.gameObject.AddComponent<ConsultationsManager>();
        }
    }

    public Dictionary<string, string> GetInformationsDictionary()
    {
        // Only fields that are found become keys; a missing phone, for example, leaves no "phone"
        // key rather than an empty value.
        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        ownerObject.GetField("data", (data) =>
            {
                data.GetField("lastname", (lastname) => { dictionary["lastname"] = lastname.GetCleanString(); },
                    JSONUtilities.FailedGetField);
                data.GetField("firstname", (firstname) => { dictionary["firstname"] = firstname.GetCleanString(); },
                    JSONUtilities.FailedGetField);
                data.GetField("phone", (phone) => { dictionary["phone"] = phone.GetCleanString(); },
                    JSONUtilities.FailedGetField);
                data.GetField("clinicCode", (clinicCode) => { dictionary["clinicCode"] = clinicCode.GetCleanString(); },
                    JSONUtilities.FailedGetField);
                data.GetField("civility", (civility) => { dictionary["civility"] = civility.GetCleanString(); },
                    JSONUtilities.FailedGetField);
                data.GetField("user", (user) =>
                {
                    user.GetField("email", (email) => { dictionary["email"] = email.GetCleanString(); },
                        JSONUtilities.FailedGetField);
                }, JSONUtilities.FailedGetField);
            },
            JSONUtilities.FailedGetField);

        return dictionary;
    }


    public string GetOwnerEmail()
    {
        // Reads the path by direct indexing, without the fallback handlers that the callback
        // lookups use.
        return ownerObject["data"]["user"]["email"].GetCleanString();
    }

    public string GetOwnerName()
    {
        string firstname = ownerObject["data"]["firstname"].GetCleanString();
        string lastname = ownerObject["data"]["lastname"].GetCleanString();
        // Civility 1 gives "Monsieur" and any other number gives "Madame". For lastname "L",
        // firstname "F" and civility 2, the result is "Madame L F".
        string civ = Int32.Parse(ownerObject["data"]["civility"].ToString()) == 1 ? "Monsieur" : "Madame";

        return civ + " " + lastname + " " + firstname;
    }


    public bool HasClinic()
    {
        int count = 0;
        ownerObject.GetField("data", (data) =>
            {
                // Count is the number of entries in the clinic object, so a missing or empty
                // clinic yields false.
                data.GetField("clinic", (clinic) => { count = clinic.Count; }, JSONUtilities.FailedOptionalField);
            },
            JSONUtilities.FailedOptionalField);

        return count != 0;
    }

    public string GetOwnerPhone()
    {
        return ownerObject["data"]["phone"].GetCleanString();
    }

    public string GetClinicName()
    {
        string clinicName = null;

        ownerObject.GetField("data", (data) =>
        {
            data.GetField("clinic", (clinic) =>
            {
                Debug.Log(clinic.Count);
                // A missing clinic goes to the optional-field handler and the method returns null;
                // a clinic without a name goes to the general handler.
                clinic.GetField("name", (name) => { clinicName = name.GetCleanString(); }, JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedOptionalField);
        }, JSONUtilities.FailedGetField);

        return clinicName;
    }


    public string GetClinicPhone()
    {
        string clinicPhone = null;

        ownerObject.GetField("data", (data) =>
        {
            data.GetField("clinic", (clinic) =>
            {
                Debug.Log(clinic.Count);
                clinic.GetField("phone", (phone) => { clinicPhone = phone.GetCleanString(); },
                    JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedOptionalField);
        }, JSONUtilities.FailedGetField);

        return clinicPhone;
    }

    public string GetClinicPartner()
    {
        string clinicPartner = null;
        ownerObject.GetField("data", (data) =>
        {
            data.GetField("clinic", (clinic) =>
            {
                // Returns null when there is no clinic or no partner field.
                clinic.GetField("partner", (partner) => { clinicPartner = partner.GetCleanString(); },
                    JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedOptionalField);
        }, JSONUtilities.FailedGetField);

        return clinicPartner;
    }


    public List<Animal> GetAnimals()
    {
        List<Animal> animals = new List<Animal>();

        // Each element of data.animals is converted, in order, by Animal.FromJSONObject.
        foreach (JSONObject animalJSON in ownerObject["data"]["animals"].list)
        {
            animals.Add(Animal.FromJSONObject(animalJSON));
        }

        return animals;
    }

    /// <summary>
    /// Unknown codes fall back to 0. The JSON text, without quotes, is parsed with the current
    /// culture, which InterfaceManager sets to invariant; numbers and strings both work.
    /// </summary>
    public float GetPriceAsFloat(string value)
    {
        string price;

        switch (value)
        {
            // These four codes match the ConsultationType.TYPE names that GetCustomLabel maps to
            // label fields.
            case "CONSLT":
                price = pricesObject["data"]["priceConsultation"].ToString();
                break;
            case "POSTOP":
                price = pricesObject["data"]["pricePostoperative"].ToString();
                break;
            case "PREVNT":
                price = pricesObject["data"]["pricePrevention"].ToString();
                break;
            case "URGNCY":
                price = pricesObject["data"]["priceUrgency"].ToString();
                break;
            default:
                price = "0.00";
                break;
        }

        return float.Parse(price.Replace("\"", ""));
    }

    public string GetCustomLabel(ConsultationType.TYPE consultType)
    {
        string field = "";

        switch (consultType)
        {
            case ConsultationType.TYPE.CONSLT:
                field = "labelConsultation";
                break;
            case ConsultationType.TYPE.POSTOP:
                field = "labelPostoperative";
                break;
            case ConsultationType.TYPE.PREVNT:
                field = "labelPrevention";
                break;
            case ConsultationType.TYPE.URGNCY:
                field = "labelUrgency";
                break;
            default:
                // Unlike the price getters, an unknown type throws instead of falling back.
                throw new ArgumentOutOfRangeException(nameof(consultType), consultType, null);
        }

        string label = "";
        // A missing label field leaves the empty string.
        pricesObject.GetField("data", (data) =>
        {
            data.GetField(field, (labelField) => { label = labelField.GetCleanString(); },
                JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);

        return label;
    }

    private void Awake()
    {
        // Keeps the owner data alive across scene changes until Logout destroys it.
        DontDestroyOnLoad(this.gameObject);
    }


    public void ReloadOwner(Action successCallback)
    {
        // Reloads by the id in the stored record. No failure callback is passed, so if the id is
        // missing or the request fails, successCallback is not called.
        ownerObject.GetField("data", (data) =>
            {
                data.GetField("user", (user) =>
                {
                    user.GetField("id",
                        (id) => { LoadOwnerData(Int32.Parse(id.GetCleanString()), successCallback); },
                        JSONUtilities.FailedGetField);
                }, JSONUtilities.FailedGetField);
            },
            JSONUtilities.FailedGetField);
    }

    /// <summary>
    /// Owners without a clinic or a clinic id still get the callback so loading continues; a price
    /// request failure calls failureCallback.
    /// </summary>
    private void LoadPricesData(Action successCallback = null, Action failureCallback = null)
    {
        // If the record has no data field, neither callback runs.
        ownerObject.GetField("data", (data) =>
        {
            data.GetField("clinic", (clinic) =>
                {
                    clinic.GetField("id", (id) =>
                        {
                            OwnerRequests.GetPrices(Int32.Parse(id.GetCleanString()),
                                (x) =>
                                {
                                    pricesObject = x;
                                    successCallback?.Invoke();
                                }, failureCallback);
                        }
                        , (s) =>
                        {
                            JSONUtilities.FailedOptionalField(s);
                            successCallback?.Invoke();
                        });
                }
                , (s) =>
                {
                    JSONUtilities.FailedOptionalField(s);
                    successCallback?.Invoke();
                });
        }, JSONUtilities.FailedGetField);
    }

    public void LoadOwnerData(int id, Action successCallback, Action<RequestError> failureCallback = null)
    {
        Debug.Log("New LoadOwnerData");
        OwnerRequests.GetOwner(id, (loadedOwner) =>
        {
            Debug.Log("OK");
            // The id is saved only after a successful fetch; InterfaceManager.AllClear reads it at
            // the next start to reload this owner.
            PlayerPrefs.SetInt("ownerId", id);
            ownerObject = loadedOwner;
            // Added before prices load, so it exists even if the price request then fails.
            InstantiateConsultationManager();
            // Success is signalled only after prices are loaded, so screens shown afterwards can
            // read prices.
            // A failed price request fails the load; it carries no request error.
            LoadPricesData(() => { successCallback?.Invoke(); }, () => { failureCallback?.Invoke(null); });
        }, (err) =>
        {
            Debug.Log("Not OK");
            failureCallback?.Invoke(err);
        });
    }


    public float GetPrice(string value)
    {
        float price;

        // Unlike GetPriceAsFloat, the cleaned text is parsed with an explicit invariant culture,
        // so a price "25.5" gives 25.5f whatever the current culture. Unknown codes give 0 without
        // reading pricesObject.
        switch (value)
        {
            case "CONSLT":
                price = float.Parse(pricesObject["data"]["priceConsultation"].GetCleanString(),
                    CultureInfo.InvariantCulture);
                break;
            case "POSTOP":
                price = float.Parse(pricesObject["data"]["pricePostoperative"].GetCleanString(),
                    CultureInfo.InvariantCulture);
                break;
            case "PREVNT":
                price = float.Parse(pricesObject["data"]["pricePrevention"].GetCleanString(),
                    CultureInfo.InvariantCulture);
                break;
            case "URGNCY":
                price = float.Parse(pricesObject["data"]["priceUrgency"].GetCleanString(),
                    CultureInfo.InvariantCulture);
                break;
            default:
                price = 0f;
                break;
        }

        return price;
    }

    public string GetPriceAsString(string value)
    {
        string price;

        switch (value)
        {
            case "CONSLT":
                // Uses the raw JSON text, so formatting follows the JSON: a number 25 gives "25€",
                // and a quoted "25.00" gives "25.00€" once the quotes are stripped.
                price = pricesObject["data"]["priceConsultation"].ToString();
                break;
            case "POSTOP":
                price = pricesObject["data"]["pricePostoperative"].ToString();
                break;
            case "PREVNT":
                price = pricesObject["data"]["pricePrevention"].ToString();
                break;
            case "URGNCY":
                price = pricesObject["data"]["priceUrgency"].ToString();
                break;
            default:
                price = "0.00";
                break;
        }

        price += "€";

        return price.Replace("\"", "");
    }

    public int GetClinicID()
    {
        // Stays -1 when the owner has no clinic or the clinic has no id.
        int clinicID = -1;

        ownerObject.GetField("data", (data) =>
            {
                data.GetField("clinic", (clinic) =>
                    {
                        Debug.Log(clinic.Count);
                        clinic.GetField("id", (id) => { clinicID = Int32.Parse(id.GetCleanString()); },
                            JSONUtilities.FailedGetField);
                    },
                    JSONUtilities.FailedOptionalField);
            },
            JSONUtilities.FailedGetField);

        return clinicID;
    }
}
