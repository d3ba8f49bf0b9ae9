/*
 * Edit form for one vet. FeedFields must run first, storing the vet whose id SubmitData sends with
 * the form data to EditVet.
 */
using UnityEngine;

public class EditVeterinaire : BasePatchInterface
{
    private Veterinary currentVet;
    
    /// <summary>
    /// Overload matching EditVet's success callback, which receives a JSONObject. It only invokes
    /// the base class's success action.
    /// </summary>
    protected virtual void SuccessCallback(JSONObject s)
    {
        success?.Invoke();
    }

    protected override void SubmitData(JSONObject data)
    {
        GalraVoRequests.EditVet(currentVet.id, data, SuccessCallback, FailureCallback);
    }

    public void FeedFields(Veterinary veterinaryData)
    {
        currentVet = veterinaryData;
        
        valueKeys = veterinaryData.GetDictionary();
        FeedDataFields();


    }
}
