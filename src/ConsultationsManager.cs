/*
 * Keeps a cached list of future consultations in sync with the server and pushes it to
 * subscribers. Awake starts a coroutine that requests the list every 30 seconds while shouldCheck
 * holds. Each reply is compared as serialized JSON with the last one kept, and only a changed
 * reply rebuilds futureConsultations and invokes futureConsultationsCallback. Cancelling,
 * assigning and creating appointments trigger the same refresh after a successful request, while
 * GetAllConsultations fetches a filtered list without touching the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConsultationsManager : MonoBehaviour
{
    /// <summary>
    /// Last reply, kept for change detection; null until the first successful reply.
    /// </summary>
    JSONObject futureConsultationsJSONObject;
    public Action<List<Consultation>> futureConsultationsCallback;

    /// <summary>
    /// A new list is built on each change, so a list already handed to a subscriber is not altered
    /// later.
    /// </summary>
    List<Consultation> futureConsultations;

    bool isExpecting;
    bool shouldCheck;

    private void OnDestroy()
    {
        futureConsultationsCallback = null;
    }

    /// <summary>
    /// Removing before adding keeps one copy of the callback however often a caller subscribes.
    /// With a cached list the whole delegate runs at once, calling existing subscribers again too;
    /// without one, subscribers are called when the requested refresh replies.
    /// </summary>
    public void SubscribeAndTriggerFutureConsultationsCallback(Action<List<Consultation>> callback)
    {
        Debug.Log("TRY SUBSCRIBE");
        futureConsultationsCallback -= callback;
        futureConsultationsCallback += callback;

        if(futureConsultations != null)
        {
            futureConsultationsCallback.Invoke(futureConsultations);

        } else
        {
            UpdateFutureConsultations();
        }
    }

    internal void CancelAppointment(int id)
    {
        OwnerRequests.CancelConsultation(id, (JSONObject response) => {
            UpdateFutureConsultations();
        }, InterfaceManager.Instance.ShowError);
    }


    private void Awake()
    {
        shouldCheck = true;
        StartCoroutine(RegularCheck());
    }

    /// <summary>
    /// Only Awake sets shouldCheck to true and starts the loop, so after this the loop ends at its
    /// next check and does not restart on re-enable.
    /// </summary>
    private void OnDisable()
    {
        shouldCheck = false;
    }

    /// <summary>
    /// isExpecting is cleared when the reply comes, so a new poll starts only after the previous
    /// request has ended.
    /// </summary>
    IEnumerator RegularCheck()
    {
        while (shouldCheck)
        {
            if (!isExpecting)
            {
                isExpecting = true;
                UpdateFutureConsultations();
            }
            yield return new WaitForSeconds(30.0f);
        }
    }

    /// <summary>
    /// Each call collects into its own list. An empty "data" still calls allConsultations with an
    /// empty list, but a missing "data" goes to JSONUtilities.FailedGetField and allConsultations
    /// is not called.
    /// </summary>
    public void GetAllConsultations(Action<List<Consultation>> allConsultations, string filter = null)
    {
        if(filter == null )
        {
            // Default filter: everything finished after DateTime.MinValue, with zzz giving the
            // local offset.
            filter = "finishedAtMin=" + DateTime.MinValue.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        // Only + and : are percent-encoded, so "T00:00:00+01:00" becomes
        // "T00%3A00%3A00%2B01%3A00"; a caller's filter gets the same replacements.
        filter = filter.Replace("+", "%2B");
        filter = filter.Replace(":", "%3A");
        
        List<Consultation> consults = new List<Consultation>();
        OwnerRequests.GetAllConsultations(filter,
            (JSONObject consultations) => {
                consultations.GetField("data", (JSONObject data) => {
                    if (data.list.Count != 0)
                    {
                        Debug.Log("is array");
                        // data is keyed by consultation id, and each key must be an integer string
                        // or int.Parse throws.
                        foreach (string consultID in data.keys)
                        {
                            Debug.Log(consultID);
                            data.GetField(consultID, (JSONObject consult) => {
                                consults.Add(Consultation.FromJSONObject(consult, int.Parse(consultID)));
                            }, JSONUtilities.FailedGetField);
                            Debug.Log(consultID + " done");
                        }
                    }
                    allConsultations?.Invoke(consults);

                }, JSONUtilities.FailedGetField);
            },
            (RequestError error) =>
            {
                Debug.Log(error.err.Message);
                InterfaceManager.Instance.ShowError(error);
            });
        
    }

    public void UpdateFutureConsultations()
    {
        OwnerRequests.GetFutureConsultations(
            (JSONObject future) => {
                isExpecting = false;
                // An identical serialized reply stops here, with no rebuild and no subscriber
                // call.
                if (futureConsultationsJSONObject == null || futureConsultationsJSONObject.ToString().CompareTo(future.ToString()) != 0)
                {
                    if (futureConsultationsJSONObject != null)
                    {
                        Debug.Log("Different objects" + futureConsultationsJSONObject.ToString() + " - " + future.ToString());
                    }
                    else
                    {
                        Debug.Log("new object");
                    }
                    futureConsultationsJSONObject = future;
                    futureConsultations = new List<Consultation>();
                    if (futureConsultationsJSONObject.HasField("data"))
                    {
                        Debug.Log("Has field data");
                    }
                    futureConsultationsJSONObject.GetField("data", ((JSONObject data) =>
                    {
                        if (data.list.Count != 0)
                        {
                            Debug.Log("is array");
                            foreach (string consultID in data.keys)
                            {
                                Debug.Log(consultID);
                                data.GetField(consultID, (JSONObject consult) => {
                                    futureConsultations.Add(Consultation.FromJSONObject(consult, int.Parse(consultID)));
                                }, JSONUtilities.FailedGetField);
                            }
                        }
                    }), JSONUtilities.FailedGetField);
                    Debug.Log("done");

                    futureConsultationsCallback?.Invoke(futureConsultations);
                }
            },
            (RequestError error) =>
            {
                // A failed reply also lets the next poll request again.
                isExpecting = false;
                Debug.Log(error.err.Message);

            });
    }

    /// <summary>
    /// Sends the new time and vet for an existing consultation, then refreshes the future list.
    /// </summary>
    internal void AssignAppointment(int consultId, string date, int vetId)
    {
        JSONObject j = JSONObject.Create();

        j.AddField("scheduldedAt", date);
        j.AddField("vetId", vetId);
        GalraVoRequests.AssignConsultation(consultId, j,
            (JSONObject response) => {
                UpdateFutureConsultations();

            },
            InterfaceManager.Instance.ShowError);
    }

    /// <summary>
    /// callback runs only on success, after the refresh is requested; errors go to
    /// InterfaceManager.ShowError.
    /// </summary>
    public void CreateAppointment(int animalId, string date, int vetId, string consultType, Action callback)
    {
        JSONObject j = JSONObject.Create();

        j.AddField("scheduldedAt", date);
        j.AddField("vetId", vetId);
        j.AddField("animalId", animalId);
        j.AddField("type", consultType);
        GalraVoRequests.CreateConsultation(j,
            (JSONObject response) => {
                Debug.Log(response);
                UpdateFutureConsultations();
                


                callback?.Invoke();
            },
            InterfaceManager.Instance.ShowError);
    }
}
