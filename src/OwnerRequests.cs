/*
 * Wraps each backend call the app makes for an owner account in a static helper. Each helper
 * builds a path, optionally wraps the payload as {"data": ...}, and hands it to RequestsManager,
 * which sends requests one at a time. Success handlers either parse the response text into a
 * JSONObject or drop it when the caller only needs a signal, and failure handlers pass the
 * RequestError on unchanged. Every callback is optional and invoked with ?., so passing null
 * ignores that outcome. Both payment helpers set RequestsManager.ignoreRequests on success, which
 * makes the manager drop later requests while the flag stays set.
 */
using UnityEngine;
using System;
using Proyecto26;

public class OwnerRequests
{
    /// <summary>
    /// Posts a null body but with auth, so the stored token goes in the Authorization header. The
    /// response body is discarded, and the POST default shows the loading screen.
    /// </summary>
    public static void Logout(Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.PostRequest("auth/logout", null, true,
                    (response) =>
                    {
                        callbackSuccess?.Invoke();
                    },
                    (error) =>
                    {
                        callbackFailure?.Invoke(error);
                    }
                );
    }

    /// <summary>
    /// Sends the sign-up payload without auth. Any Authorization header in the response is still
    /// stored by RequestsManager as the new token.
    /// </summary>
    public static void Inscription(JSONObject data, Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        // The fields are nested under a "data" key, so {"x":1} is sent as {"data":{"x":1}}. Every
        // helper here that sends a body wraps it the same way.
        JSONObject jsonData = JSONObject.Create();
        jsonData.AddField("data", data);

        RequestsManager.PostRequest("owners", jsonData.ToString(), false,
                    (response) =>
                    {
                        callbackSuccess?.Invoke();
                    },
                    (error) =>
                    {
                        callbackFailure?.Invoke(error);
                    }
                );
    }

    /// <summary>
    /// The id is concatenated into the path as is, so 42 gives animals/42.
    /// </summary>
    internal static void DeleteAnimal(int id, Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.DeleteRequest("animals/" + id, true,
            (response) =>
            {
                callbackSuccess?.Invoke();
            },
            (error) =>
            {
                callbackFailure?.Invoke(error);
            }
        );
    }

    /// <summary>
    /// Passes showLoading true as the last argument, so the loading screen covers this GET. The
    /// response text is parsed as JSON, not used as raw bytes.
    /// </summary>
    internal static void GetAnimalPicture(int id , Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        Debug.Log("REQUEST ANIMAL PHOTO " + id);
        RequestsManager.GetRequest("animals/" + id + "/photo", true,
            (response) =>
            {
                Debug.Log("RECEIVED ANIMAL PHOTO " + id);
                JSONObject data = new JSONObject(response.Text);
                callbackSuccess?.Invoke(data);
            },
            (error) =>
            {
                callbackFailure?.Invoke(error);
            },
            true
        );
    }

    /// <summary>
    /// Fetches payment data for a consultation; for example, id 7 requests
    /// consultations/7/newPayment.
    /// </summary>
    internal static void RequestPaymentURL(int id, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        Debug.Log("New GetOwner");
        RequestsManager.GetRequest("consultations/" + id + "/newPayment", true,
            (response) =>
            {
                // Set before the caller runs. From here on, RequestsManager.Request clears its
                // queue and returns on every new call, without sending it or invoking either
                // callback. Payloads already queued are still started by ProceedQueue, which does
                // not check the flag, until the next Request call clears them.
                RequestsManager.ignoreRequests = true;
                JSONObject data = new JSONObject(response.Text);
                Debug.Log("Calling success");
                callbackSuccess?.Invoke(data);
            },
            (error) =>
            {
                callbackFailure?.Invoke(error);
            }
        );
    }

    /// <summary>
    /// Same pattern as RequestPaymentURL, but for a chat at talks/tchats/{id}/payment, and it also
    /// sets ignoreRequests on success.
    /// </summary>
    internal static void RequestTchatPaymentURL(int id, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        Debug.Log("New GetOwner");
        RequestsManager.GetRequest("talks/tchats/" + id + "/payment", true,
            (response) =>
            {
                RequestsManager.ignoreRequests = true;
                JSONObject data = new JSONObject(response.Text);
                Debug.Log("Calling success");
                callbackSuccess?.Invoke(data);
            },
            (error) =>
            {
                callbackFailure?.Invoke(error);
            }
        );
    }

    /// <summary>
    /// Sends data wrapped under "data" as a PATCH to animals/{id}. The response body is ignored.
    /// </summary>
    internal static void UpdateAnimal(int id, JSONObject data, Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        JSONObject jsonData = JSONObject.Create();
        jsonData.AddField("data", data);

        RequestsManager.PatchRequest("animals/" + id, jsonData.ToString(), true,
                    (response) =>
                    {
                        callbackSuccess?.Invoke();
                    },
                    (error) =>
                    {
                        callbackFailure?.Invoke(error);
                    }
                );
    }

    /// <summary>
    /// Same as UpdateAnimal but against owners/{id}.
    /// </summary>
    internal static void UpdateOwner(int id, JSONObject data, Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        JSONObject jsonData = JSONObject.Create();
        jsonData.AddField("data", data);

        RequestsManager.PatchRequest("owners/" + id, jsonData.ToString(), true,
                         (response) =>
                         {
                             callbackSuccess?.Invoke();
                         },
                         (error) =>
                         {
                             callbackFailure?.Invoke(error);
                         }
                     );
    }

    /// <summary>
    /// filter is appended raw after the question mark, so it must already be URL-encoded. The
    /// default gives a bare consultations?. The loading screen is shown.
    /// </summary>
    public static void GetAllConsultations(string filter = "", Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        Debug.Log("consultations?" + filter);
        GetRequest("consultations?" + filter, callbackSuccess, callbackFailure, true);
    }

    public static void AddAnimal(JSONObject data, Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        JSONObject jsonData = JSONObject.Create();
        jsonData.AddField("data", data);

        RequestsManager.PostRequest("animals", jsonData.ToString(), true,
                    (response) =>
                    {
                        callbackSuccess?.Invoke();
                    },
                    (error) =>
                    {
                        callbackFailure?.Invoke(error);
                    }
                );
    }

    /// <summary>
    /// Requested without auth as the api base followed by ../version.txt. The raw response text is
    /// returned instead of being parsed as JSON.
    /// </summary>
    public static void GetVersion(Action<string> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.GetRequest("../version.txt", false,
               (response) =>
               {
                   callbackSuccess?.Invoke(response.Text);
               },
                   (error) =>
                   {
                       callbackFailure?.Invoke(error);
                   }
               );
    }

    /// <summary>
    /// Unlike DeleteAnimal, this parses the response body as JSON and passes it on.
    /// </summary>
    public static void CancelConsultation(int id, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        RequestsManager.DeleteRequest("consultations/" + id, true,
                    (response) =>
                    {
                        JSONObject data = new JSONObject(response.Text);
                        callbackSuccess?.Invoke(data);
                    },
                    (error) =>
                    {
                        callbackFailure?.Invoke(error);
                    }
                );
    }

    /// <summary>
    /// Login goes without auth. RequestsManager stores the token from the response's Authorization
    /// header before callbackSuccess runs, so requests made from the callback are queued and later
    /// sent with it.
    /// </summary>
    public static void Connexion(JSONObject data, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {

        JSONObject jsonData = JSONObject.Create();
        jsonData.AddField("data", data);

        RequestsManager.PostRequest("auth/login", jsonData.ToString(), false,
                    (response) =>
                    {
                        JSONObject data = new JSONObject(response.Text);
                        callbackSuccess?.Invoke(data);
                    },
                    (error) =>
                    {
                        callbackFailure?.Invoke(error);
                    }
                );
    }

    /// <summary>
    /// Sent without auth; only success or failure is reported.
    /// </summary>
    public static void ResetPassword(JSONObject data, Action callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {

        JSONObject jsonData = JSONObject.Create();
        jsonData.AddField("data", data);

        RequestsManager.PostRequest("auth/resetPassword", jsonData.ToString(), false,
                    (response) =>
                    {
                        callbackSuccess?.Invoke();
                    },
                    (error) =>
                    {
                        callbackFailure?.Invoke(error);
                    }
                );
    }

    /// <summary>
    /// The response is parsed and returned, unlike AddAnimal, which discards it.
    /// </summary>
    public static void ScheduleConsultation(JSONObject data, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {

        JSONObject jsonData = JSONObject.Create();
        jsonData.AddField("data", data);

        RequestsManager.PostRequest("consultations", jsonData.ToString(), true,
                    (response) =>
                    {
                        JSONObject data = new JSONObject(response.Text);
                        callbackSuccess?.Invoke(data);
                    },
                    (error) =>
                    {
                        callbackFailure?.Invoke(error);
                    }
                );
    }

    public static void GetOwner(int id, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        Debug.Log("New GetOwner");
        RequestsManager.GetRequest("owners/" + id, true,
            (response) =>
            {
                JSONObject data = new JSONObject(response.Text);
                Debug.Log("Calling success");
                callbackSuccess?.Invoke(data);
            },
            (error) =>
            {
                Debug.Log("Calling failure");
                // error.err is never null here, because RequestsManager only calls errorCallback
                // after checking that the exception is a RequestException.
                Debug.Log(error.err.Response);
                Debug.Log(error.err.Message);
                callbackFailure?.Invoke(error);
            }
        );
    }

    /// <summary>
    /// callbackFailure is a plain Action here, so the RequestError is not passed on and callers
    /// only learn that the call failed.
    /// </summary>
    public static void GetPrices(int id, Action<JSONObject> callbackSuccess = null, Action callbackFailure = null)
    {
        RequestsManager.GetRequest("clinics/" + id + "/prices", true,
            (response) =>
            {
                JSONObject data = new JSONObject(response.Text);
                callbackSuccess?.Invoke(data);
            },
            (error) =>
            {
                callbackFailure?.Invoke();
            }
        );
    }



    /// <summary>
    /// Sends finishedAt, refusedAt and canceledAt each as %00 in the query, through GetRequest with
    /// its default of no loading screen.
    /// </summary>
    public static void GetFutureConsultations(Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null)
    {
        GetRequest("consultations?finishedAt=%00&refusedAt=%00&canceledAt=%00", callbackSuccess, callbackFailure);
    }


    /// <summary>
    /// Shared GET path for JSON results: it always requires auth and parses the body. showLoading
    /// defaults to false, matching RequestsManager.GetRequest.
    /// </summary>
    public static void GetRequest(string url, Action<JSONObject> callbackSuccess = null, Action<RequestError> callbackFailure = null, bool showLoading = false)
    {
        RequestsManager.GetRequest(url, true,
           (response) =>
           {
               JSONObject data = new JSONObject(response.Text);
               callbackSuccess?.Invoke(data);
           },
               (error) =>
               {
                   callbackFailure?.Invoke(error);
               },
               showLoading
           );
    }
}
