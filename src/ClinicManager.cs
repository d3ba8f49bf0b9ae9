/*
 * Holds the logged-in clinic's data for the whole app as a lazily created singleton that survives
 * scene loads. LoadClinicData fetches the clinic JSON and keeps it. It then creates the
 * consultations manager and loads the vets list before running the caller's callback and
 * reloadCallback. Most getters read fields from that cached JSON under its "data" node, so they
 * need a successful load first. Other methods wrap server requests for logout, clients and
 * password changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

public class ClinicManager : MonoBehaviour
{
    /// <summary>
    /// Unity's overloaded bool test counts a destroyed instance as missing. After LogOut destroys
    /// this object, the next Instance access builds a new, empty manager.
    /// </summary>
    private static ClinicManager instance;
    /// <summary>
    /// Set only in LoadClinicData's success path, and read by nearly every getter below.
    /// </summary>
    private JSONObject clinicObject;
    /// <summary>
    /// Set only by LoadVetsData, and read by GetVets.
    /// </summary>
    private JSONObject vetsObject;

    public ConsultationsManager consultationsManager;
    /// <summary>
    /// Invoked after every successful LoadClinicData, once the vets are loaded, so listeners can
    /// refresh whenever the clinic is reloaded.
    /// </summary>
    public Action reloadCallback;

    public static ClinicManager Instance
    {
        get
        {
            if (!instance)
            {
                instance = new GameObject("VetManager", typeof(ClinicManager)).GetComponent<ClinicManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Reads data.user.&lt;fieldName&gt;. The value is whatever the success callback wrote before
    /// the return, so if that callback never runs, the initial empty string comes back.
    /// </summary>
    public string GetUserField(string fieldName)
    {
        string fieldValue = "";
        clinicObject.GetField("data", data =>
        {
            data.GetField("user", user =>
            {
                user.GetField(fieldName, field =>
                {
                    fieldValue = JSONUtilities.GetCleanString(field);
                }, JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);
        return fieldValue;
    }
    public string GetClinicField(string fieldName)
    {
        string fieldValue = "";
        clinicObject.GetField("data", data =>
        {
            data.GetField(fieldName, field =>
            {
                fieldValue = JSONUtilities.GetCleanString(field);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);
        return fieldValue;
    }
    public string GetClinicCode()
    {
        string clinicCode = "";
        clinicObject.GetField("data", data =>
        {
            data.GetField("clinicCode", code =>
            {
                clinicCode = JSONUtilities.GetCleanString(code);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);
        return clinicCode;
    }
    /// <summary>
    /// Reloads using the id under data.user, not data.id, as the id passed to LoadClinicData.
    /// </summary>
    public void ReloadClinic(Action successCallback)
    {
        clinicObject.GetField("data", data =>
        {
            data.GetField("user", user =>
            {
                user.GetField("id", id =>
                {
                    LoadClinicData(int.Parse(JSONUtilities.GetCleanString(id)), () =>
                    {
                        successCallback?.Invoke();
                    });
                }, JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);

    }
    public void LogOut(Action success)
    {
        // Local cleanup happens only after the server confirms logout: the saved clinicId is
        // cleared and this singleton is destroyed before the caller's callback runs.
        GalraVoRequests.Logout(() =>
        {
            PlayerPrefs.DeleteKey("clinicId");
            Destroy(this.gameObject);

            success?.Invoke();
        }, InterfaceManager.Instance.ShowError);
    }
    /// <summary>
    /// The callback receives the list even when data holds no entries, in which case it is empty.
    /// Each key of data is read as one client object.
    /// </summary>
    public void GetClients(Action<List<Client>> successCallback, string filter = "")
    {
        List<Client> clientsList = new List<Client>();
        GalraVoRequests.GetClients(filter, clients =>
        {
            clients.GetField("data", data =>
            {
                if (data.list.Count != 0)
                {
                    Debug.Log("is array");
                    foreach (string key in data.keys)
                    {
                        Debug.Log(key);
                        data.GetField(key, client =>
                        {
                            clientsList.Add(Client.FromJSONObject(client));
                        }, JSONUtilities.FailedGetField);
                        Debug.Log(key + " done");
                    }
                }
                successCallback?.Invoke(clientsList);
            }, JSONUtilities.FailedGetField);
        }, InterfaceManager.Instance.ShowError);
    }
    /// <summary>
    /// Both passwords go into the request body, but the request is sent only when the new password
    /// passes RequestsValidation.CheckPassword. Otherwise neither callback runs.
    /// </summary>
    public void ChangePassword(string oldPw, string newPw, Action successCallback = null, Action failureCallback = null)
    {
        JSONObject pw = new JSONObject();
        pw.AddField("oldPassword", oldPw);
        pw.AddField("newPassword", newPw);

        if (RequestsValidation.CheckPassword(newPw))
            GalraVoRequests.EditPassword(GetClinicUserId(), pw, (x) =>
            {
                successCallback?.Invoke();
            },
        (error) =>
        {
            InterfaceManager.Instance.ShowError(error);
            failureCallback?.Invoke();
        }
        );
    }
    /// <summary>
    /// Flattens the listed clinic fields and the user's email into string pairs, each added through
    /// JSONUtilities.AddToDictionary.
    /// </summary>
    public Dictionary<string, string> GetInformationsDictionary()
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        clinicObject.GetField("data", (data) => {
            JSONUtilities.AddToDictionary(dictionary, data, "name");
            JSONUtilities.AddToDictionary(dictionary, data, "phone");
            JSONUtilities.AddToDictionary(dictionary, data, "bankName");
            JSONUtilities.AddToDictionary(dictionary, data, "bankAccountName");
            JSONUtilities.AddToDictionary(dictionary, data, "bankAccountIBAN");
            JSONUtilities.AddToDictionary(dictionary, data, "bankAccountBIC");
            JSONUtilities.AddToDictionary(dictionary, data, "address_1");
            JSONUtilities.AddToDictionary(dictionary, data, "address_2");
            JSONUtilities.AddToDictionary(dictionary, data, "zipCode");
            JSONUtilities.AddToDictionary(dictionary, data, "city");
            JSONUtilities.AddToDictionary(dictionary, data, "timezone");
            JSONUtilities.AddToDictionary(dictionary, data, "logo");
            JSONUtilities.AddToDictionary(dictionary, data, "registrationNumber");
            data.GetField("user", (user) => {
                JSONUtilities.AddToDictionary(dictionary, user, "email");
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);
        return dictionary;
    }

    /// <summary>
    /// Builds a price per consultation kind from the clinic fields. A field whose cleaned string is
    /// null gets 0.
    /// </summary>
    internal Dictionary<string, float> GetTarifs()
    {
        Dictionary<string, float> tarifs = new Dictionary<string, float>();
        Debug.Log(clinicObject.ToString());
        clinicObject.GetField("data", (data) =>
        {
            string[] fields = new[]
            {
                "pricePostoperative",
                "priceConsultation",
                "pricePrevention",
                "priceUrgency",
                "priceTchat"
            };
            foreach (var field in fields)
            {
                data.GetField(field, (price) =>
                {
                    if (JSONUtilities.GetCleanString(price) == null)
                    {
                        tarifs[field] = 0;
                    }
                    else
                    {
                        // The invariant culture makes "12.5" parse as 12.5 even on devices whose
                        // locale uses a decimal comma.
                        tarifs[field] = float.Parse(JSONUtilities.GetCleanString(price), CultureInfo.InvariantCulture);
                    }
                }, JSONUtilities.FailedGetField);
            }
        }, JSONUtilities.FailedGetField);

        return tarifs;
    }
    /// <summary>
    /// Maps a consultation type to the clinic field holding its custom label. TCHAT maps to an
    /// empty key and any unknown value throws. An empty result lets callers fall back to the
    /// default label.
    /// </summary>
    public string GetCustomLabel(ConsultationType.TYPE type)
    {
        string skey = "";
        switch (type)
        {
            case ConsultationType.TYPE.CONSLT:
                skey = "labelConsultation";
                break;
            case ConsultationType.TYPE.POSTOP:
                skey = "labelPostoperative";
                break;
            case ConsultationType.TYPE.PREVNT:
                skey = "labelPrevention";
                break;
            case ConsultationType.TYPE.URGNCY:
                skey = "labelUrgency";
                break;
            case ConsultationType.TYPE.TCHAT:
                skey = "";
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        string label = "";
        clinicObject.GetField("data", (data) =>
        {
            data.GetField(skey, (labelField) =>
            {
                label = JSONUtilities.GetCleanString(labelField);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);
        return label;
    }

    /// <summary>
    /// Returns 0 when data.id is not read.
    /// </summary>
    public int GetClinicId()
    {
        int clinicId = 0;
        clinicObject.GetField("data", (data) =>
        {
            data.GetField("id", (id) => {
                clinicId = int.Parse(JSONUtilities.GetCleanString(id));
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);

        return clinicId;
    }

    public int GetClinicUserId()
    {
        int userId = 0;
        clinicObject.GetField("data", (data) =>
        {
            data.GetField("user", (user) =>
            {
                user.GetField("id", id =>
                {
                    userId = int.Parse(JSONUtilities.GetCleanString(id));
                }, JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);

        return userId;
    }

    public string GetPartner()
    {
        string partnerId = "";
        clinicObject.GetField("data", (data) =>
        {
            data.GetField("partner", (partner) =>
            {
                partnerId = JSONUtilities.GetCleanString(partner);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);

        return partnerId;
    }
    public string GetClinicName()
    {
        string clinicName = "";
        clinicObject.GetField("data", (data) =>
        {
            data.GetField("name", (name) =>
            {
                clinicName = JSONUtilities.GetCleanString(name);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);

        return clinicName;
    }
    public List<Veterinary> GetVets()
    {
        List<Veterinary> vets = new List<Veterinary>();
        vetsObject.GetField("data", (data) =>
        {
            if (data.list.Count != 0)
            {
                foreach (JSONObject obj in data.list)
                {
                    vets.Add(Veterinary.FromJSONObject(obj));
                }
            }
        }, JSONUtilities.FailedGetField);
        Debug.Log("ok vetNames");
        return vets;
    }
    /// <summary>
    /// The user id under data.user, not data.id, is sent to fetch the vets, so clinicObject must
    /// already be loaded.
    /// </summary>
    public void LoadVetsData(Action successCallback)
    {
        GalraVoRequests.GetVets(int.Parse(clinicObject["data"]["user"]["id"].ToString()), x =>
        {
            vetsObject = x;

            successCallback?.Invoke();
        }, InterfaceManager.Instance.ShowError);
    }
    /// <summary>
    /// The order inside the success path matters. The id is saved and the JSON stored first,
    /// because LoadVetsData reads the user id from it. Vets load before the callbacks, so callers
    /// can use GetVets at once.
    /// </summary>
    public void LoadClinicData(int id, Action successCallback, Action<RequestError> failureCallback = null)
    {

        GalraVoRequests.GetClinic(id, x =>
        {
            PlayerPrefs.SetInt("clinicId", id);
            clinicObject = x;
            InstantiateConsultationManager();
            LoadVetsData(() =>
            {
                successCallback?.Invoke();
                reloadCallback?.Invoke();
            });
        }, error =>
        {
            Debug.Log("Can't find clinic " + id);
            failureCallback?.Invoke(error);
        });
    }

    /// <summary>
    /// The guard keeps reloads from stacking extra ConsultationsManager components on the same
    /// object.
    /// </summary>
    private void InstantiateConsultationManager()
    {
        if (consultationsManager == null)
        {
            consultationsManager = gameObject.AddComponent<ConsultationsManager>();
        }
    }

    void Awake()
    {
        // Keeps the singleton alive across scene changes, whether it was placed in a scene or
        // built by Instance.
        DontDestroyOnLoad(gameObject);
    }
}
