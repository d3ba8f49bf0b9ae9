/*
 * Static helpers that send each API call through RequestsManager and pass the outcome to optional
 * callbacks. Each method builds a path relative to the manager's base. Calls that carry data wrap
 * the caller's JSONObject under a single "data" key before serializing it. The success callback
 * gets one of five things, depending on the method: nothing, the body parsed as a JSONObject, the
 * raw ResponseHelper, the body text, or the body bytes. The class holds no state, and each
 * callback is invoked with ?., so a null callback is skipped.
 */
using System;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;
using UnityEngine.Networking;

// ReSharper disable ArrangeStaticMemberQualifier

public class GalraVoRequests
{
    /// <summary>
    /// Sends a POST with a null body and passes true as the third argument, as most calls here do.
    /// The response content is ignored, so the success callback takes no arguments.
    /// </summary>
    public static void Logout(Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.PostRequest("auth/logout", null, true, x =>
        {
            callbackSuccess?.Invoke();
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }
    /// <summary>
    /// The caller's object is nested rather than sent as is: data {"x":1} is serialized as
    /// {"data":{"x":1}}. The third argument is false here, as it is for Inscription and Connexion.
    /// The response body is discarded.
    /// </summary>
    public static void ResetPassword(JSONObject data, Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PostRequest("auth/resetPassword", newJson.ToString(), false, x =>
        {
            callbackSuccess?.Invoke();
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }
    /// <summary>
    /// Posts to the collection path "clinics" using the same "data" wrapping and false third
    /// argument as ResetPassword. The success callback receives nothing from the response.
    /// </summary>
    public static void Inscription(JSONObject data, Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PostRequest("clinics", newJson.ToString(), false, x =>
        {
            callbackSuccess?.Invoke();
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }
    
    /// <summary>
    /// The filter is concatenated with no separator, so it must bring its own leading "?" or "/".
    /// For example, "?name=a" yields "clients?name=a", and the default empty string requests plain
    /// "clients". The trailing GetRequest argument is true here, unlike most other GETs in this
    /// class.
    /// </summary>
    public static void GetClients(string filter = "", Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest("clients" + filter, true, x =>
        {
            // The body text is parsed into a JSONObject before the callback runs, so callers
            // receive the parsed tree rather than the raw response.
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        }, true);
    }
     /// <summary>
     /// Unlike the other false-flag POSTs, this one parses the response body and hands it to the
     /// success callback.
     /// </summary>
     public static void Connexion(JSONObject data, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PostRequest("auth/login", newJson.ToString(), false, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }

    /// <summary>
    /// The ResponseHelper is forwarded unparsed, so the caller chooses how to read the body.
    /// GetFacture and GetReport follow the same pattern for their own paths.
    /// </summary>
    public static void GetOrdonnance(int id, Action<ResponseHelper> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest($"prescriptions/{id}", true, x =>
        {
            callbackSuccess?.Invoke(x);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        }, false);
    }
    
    public static void GetFacture(int id, Action<ResponseHelper> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest($"invoices/{id}", true, x =>
        {
            callbackSuccess?.Invoke(x);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        }, false);
    }
    
    public static void GetReport(int id, Action<ResponseHelper> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest($"reports/{id}", true, x =>
        {
            callbackSuccess?.Invoke(x);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        }, false);
    }
    
    /// <summary>
    /// The path starts with "../", so it resolves one level above the base the manager prefixes to
    /// the other paths. The third argument is false, and the body is returned as plain text instead
    /// of being parsed as JSON.
    /// </summary>
    public static void GetVersionOSX(Action<string> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest($"../versionOSX.txt", false, x =>
        {
            callbackSuccess?.Invoke(x.Text);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        }, false);
    }
    /// <summary>
    /// The callbacks have no default values here, so callers must pass them, though null is still
    /// tolerated by ?. The response body is discarded.
    /// </summary>
    public static void EditClinic(int id, JSONObject data, Action callbackSuccess, Action<RequestError> callbackFailure)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PatchRequest($"clinics/{id}", newJson.ToString(), true, x =>
            {
                callbackSuccess?.Invoke();
            }, y =>
            {
                callbackFailure?.Invoke(y);
            });
    }
    
    /// <summary>
    /// Reads the "/account" sub-resource of the clinic rather than the clinic path itself. It
    /// passes true as the trailing GetRequest argument, like GetClients.
    /// </summary>
    public static void GetClinic(int id, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest($"clinics/{id}/account", true, x =>
            {
                JSONObject json = new JSONObject(x.Text);
                callbackSuccess?.Invoke(json);
            }, y =>
            {
                callbackFailure?.Invoke(y);
            }, true);
    }
    /// <summary>
    /// Patches the password sub-resource of the user id and returns the parsed response body.
    /// </summary>
    public static void EditPassword(int id, JSONObject data, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PatchRequest($"users/{id}/password", newJson.ToString(), true, x =>
            {
                JSONObject json = new JSONObject(x.Text);
                callbackSuccess?.Invoke(json);
            }, y =>
            {
                callbackFailure?.Invoke(y);
            });
    }
    
    /// <summary>
    /// Fetches a single animal by id and returns the body parsed as JSON. The trailing GetRequest
    /// argument is false.
    /// </summary>
    public static void GetAnimal(int id, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest($"animals/{id}", true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        }, false);
    }

    /// <summary>
    /// Built by concatenation, so id 12 yields "clinics/12/vets".
    /// </summary>
    public static void GetVets(int id, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest("clinics/" + id + "/vets", true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        }, false);
    }

    /// <summary>
    /// Creates a vet by posting the wrapped data to the "vets" collection. The parsed response is
    /// passed back to the caller.
    /// </summary>
    public static void AddVet(JSONObject data, Action<JSONObject> callbackSuccess, Action<RequestError> callbackFailure)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PostRequest("vets", newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }

    /// <summary>
    /// Sends no body. The id is appended to the path, as in "vets/7", and the success callback
    /// receives nothing.
    /// </summary>
    public static void DeleteVet(int vetId, Action callbackSuccess, Action<RequestError> callbackFailure)
    {
        RequestsManager.DeleteRequest("vets/" + vetId, true, x =>
        {
            callbackSuccess?.Invoke();
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }

    /// <summary>
    /// Patches an existing vet at "vets/{vetId}" with wrapped data and returns the parsed body.
    /// </summary>
    public static void EditVet(int vetId, JSONObject data, Action<JSONObject> callbackSuccess, Action<RequestError> callbackFailure)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PatchRequest($"vets/{vetId}", newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }
    
           /// <summary>
           /// Targets the same "clinics/{id}" path as EditClinic. It differs only in parsing the
           /// response and passing it to the success callback.
           /// </summary>
           public static void EditTarif(int clinicId, JSONObject data, Action<JSONObject> callbackSuccess, Action<RequestError> callbackFailure)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PatchRequest($"clinics/{clinicId}", newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }

/// <summary>
/// Patches the consultation identified by consultId with the wrapped data. The callbacks have no
/// defaults.
/// </summary>
public static void AssignConsultation(int consultId, JSONObject data, Action<JSONObject> callbackSuccess, Action<RequestError> callbackFailure)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PatchRequest($"consultations/{consultId}", newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }

    /// <summary>
    /// Posts to the fixed path "consultations/myself". No id appears in the URL, so any identifying
    /// fields must be inside data.
    /// </summary>
    public static void CreateConsultation(JSONObject data, Action<JSONObject> callbackSuccess, Action<RequestError> callbackFailure)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PostRequest("consultations/myself", newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }
    
    /// <summary>
    /// The consultation id is appended by concatenation, for example "live/reportPreview/9". The
    /// raw ResponseHelper is returned unparsed.
    /// </summary>
    internal static void RequestPreviewCR(int consultId, JSONObject data, Action<ResponseHelper> callbackSuccess = null,
        Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PostRequest("live/reportPreview/" + consultId, newJson.ToString(), true, x =>
        {
            callbackSuccess?.Invoke(x);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }

    /// <summary>
    /// Mirrors RequestPreviewCR but posts to the prescription preview path for the same
    /// consultation id.
    /// </summary>
    internal static void RequestPreviewOrdo(int consultId, JSONObject data, Action<ResponseHelper> callbackSuccess = null,
        Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PostRequest("live/prescriptionPreview/" + consultId, newJson.ToString(), true, x =>
        {
            callbackSuccess?.Invoke(x);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }
    /// <summary>
    /// Uses PATCH rather than POST, unlike the two preview calls. The wrapped data goes in the body
    /// and the response is parsed.
    /// </summary>
    internal static void FinishCall(int consultId, JSONObject data, Action<JSONObject> callbackSuccess = null,
        Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PatchRequest("live/finish/" + consultId, newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }
    
    /// <summary>
    /// The body is an empty JSONObject serialized to a string rather than null, and it has no
    /// "data" wrapper. This call omits the trailing PatchRequest argument that LiveCall and
    /// LiveHangUp pass as false.
    /// </summary>
    public static void LiveConnect(int consultId, Action<JSONObject> callbackSuccess = null,
        Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();

        RequestsManager.PatchRequest("live/connect/" + consultId, newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }
    /// <summary>
    /// Same empty-body PATCH as LiveConnect on the "live/call" path, but it passes false as the
    /// trailing argument.
    /// </summary>
    public static void LiveCall(int consultId, Action<JSONObject> callbackSuccess = null,
        Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();

        RequestsManager.PatchRequest("live/call/" + consultId, newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        },false);
    }

    /// <summary>
    /// Same shape as LiveCall, on the "live/hangup" path for the consultation.
    /// </summary>
    public static void LiveHangUp(int consultId, Action<JSONObject> callbackSuccess = null,
        Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();

        RequestsManager.PatchRequest("live/hangup/" + consultId, newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        },false);
    }
    
    /// <summary>
    /// Both flags are false, as in GetVersionOSX. The body is returned parsed as JSON.
    /// </summary>
    public static void GetPartners(Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest("partners", false, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        }, false);
        
    }

    /// <summary>
    /// The interpolated string has no placeholders, so the path is always "talks/tchats". The raw
    /// ResponseHelper is returned.
    /// </summary>
    public static void CreateTchat(JSONObject data, Action<ResponseHelper> callbackSuccess = null,Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data",data);
        RequestsManager.PostRequest($"talks/tchats", newJson.ToString(), true, x =>
        {
            callbackSuccess?.Invoke(x);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }

    /// <summary>
    /// Reads "talks/metadata" with no parameters and returns the parsed body.
    /// </summary>
    public static void GetTchats(Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest($"talks/metadata", true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        }, false);
    }

    /// <summary>
    /// Offset and limit are always added to the query, even at their defaults. For example,
    /// animalId 5 and clinicId 3 with defaults give "talks/5/3?offset=0&amp;limit=0". The Debug.Log
    /// calls trace the request start, success and failure to the Unity console.
    /// </summary>
    public static void GetTchatMessages(int animalId, int clinicId, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null, int offset = 0, int limit = 0)
    {
        Debug.Log("get tchat messages");    
        RequestsManager.GetRequest($"talks/{animalId}/{clinicId}?offset={offset}&limit={limit}", true, x =>
        {
            Debug.Log("got them");
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            Debug.Log("error");
            callbackFailure?.Invoke(y);
        }, true);
    }
    /// <summary>
    /// Posts a new message wrapped under "data" to the "talks/messages" collection and returns the
    /// parsed response.
    /// </summary>
    public static void SendTchatMessage(JSONObject data, Action<JSONObject> callbackSuccess = null,
        Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PostRequest("talks/messages", newJson.ToString(), true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }
    
    /// <summary>
    /// Patches one message by id and forwards the raw ResponseHelper rather than a parsed object.
    /// </summary>
    public static void EditTchatMessage(int messageID,JSONObject data,Action<ResponseHelper> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        JSONObject newJson = JSONObject.Create();
        newJson.AddField("data", data);
        RequestsManager.PatchRequest($"talks/messages/{messageID}", newJson.ToString(), true, x =>
        {
            callbackSuccess?.Invoke(x);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }

    /// <summary>
    /// Sends raw bytes through SendFile rather than a JSON body. The target is the attachments path
    /// of the message identified by messageID.
    /// </summary>
    public static void SendPieceJointe(int messageID, byte[] data, Action<ResponseHelper> callbackSuccess = null,
        Action<RequestError> callbackFailure = null)
    {
        RequestsManager.SendFile($"talks/messages/{messageID}/attachments",data, true, x =>
        {
            callbackSuccess?.Invoke(x);
        }, y =>
        {
            callbackFailure?.Invoke(y);
        });
    }

    /// <summary>
    /// Returns x.Data, the body as bytes, instead of parsing text, so binary attachments reach the
    /// caller intact. Like GetTchatMessages, it passes true as the trailing argument.
    /// </summary>
    public static void DownloadAttachment(int attachmentId, Action<byte[]> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        Debug.Log("get tchat messages");    
        RequestsManager.GetRequest($"talks/attachments/{attachmentId}", true, x =>
        {
            callbackSuccess?.Invoke(x.Data);
        }, y =>
        {
            Debug.Log("error");
            callbackFailure?.Invoke(y);
        }, true);
    }
    
    /// <summary>
    /// Uses the same animal/clinic path as GetTchatMessages, without the query string, and issues a
    /// DELETE for that pair. The response body is parsed and passed to the success callback.
    /// </summary>
    public static void DeleteMessages(int animalId, int clinicId, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.DeleteRequest($"talks/{animalId}/{clinicId}", true, x =>
        {
            JSONObject json = new JSONObject(x.Text);
            callbackSuccess?.Invoke(json);
        }, y =>
        {
            Debug.Log("error");
            callbackFailure?.Invoke(y);
        });
    }
}
