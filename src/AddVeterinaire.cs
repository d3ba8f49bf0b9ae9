/*
 * Sends the vet form, reloads the clinic's vets, then logs the reply and fires success, so
 * listeners see the refreshed list.
 */
using UnityEngine;

public class AddVeterinaire : BaseRequestInterface
{

    public void SuccessCallback(JSONObject obj)
    {
        Debug.Log(obj.ToString(true));
        success?.Invoke();
    }

    protected override void SubmitData(JSONObject data)
    {
        GalraVoRequests.AddVet(data, x => {
            ClinicManager.Instance.LoadVetsData(()=>
            {
                SuccessCallback(x);
            });
        }, FailureCallback);
    }
}
