/*
 * Sends a live-connect request for the consultation on the linked card and signals success through
 * the base class's success action.
 */
using UnityEngine;

public class Connect : BaseRequestInterface
{

    public RDVCard consultCard;

    public void SuccessCallback(JSONObject obj)
    {
        success?.Invoke();
    }

    protected override void SubmitData(JSONObject data)
    {
        // The form data is not used. Without a card nothing is sent and neither callback runs.
        if (consultCard != null)
            GalraVoRequests.LiveConnect(consultCard.consultationData.id, SuccessCallback, FailureCallback);
    }
}
