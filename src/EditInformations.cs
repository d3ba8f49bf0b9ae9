/*
 * Owner profile form built on BasePatchInterface. Fields are fed from OwnerManager's data, the
 * phone is sent back with a "+33-" prefix, and a successful update reloads the owner before base
 * success handling and a confirmation modal.
 */
using UnityEngine;

public class EditInformations : BasePatchInterface
{
  
    /// <summary>
    /// Start runs once per component, so fields are filled on the first activation only, unlike
    /// EditClinic's OnEnable.
    /// </summary>
    void Start()
    {
        valueKeys = OwnerManager.Instance.GetInformationsDictionary();
        FeedDataFields();
        // Removes the "+33-" prefix that SubmitData adds back, when the stored phone has it.
        if (inputsKeys["phone"].text.StartsWith("+33-"))
            inputsKeys["phone"].text = inputsKeys["phone"].text.Substring(4);
        inputsKeys["phone"].textComponent.ForceMeshUpdate(); 
    }

    protected override void SuccessCallback()
    {
        OwnerManager.Instance.ReloadOwner(()=>
        {
            base.SuccessCallback();
            InterfaceManager.Instance.RequestModal("Vos modifications ont bien été enregistrées.", null, null, "OK", "Valider");
        });
    }

    protected override void SubmitData(JSONObject data)
    {
        data.GetField("phone", (phone =>
        {
            data.SetField("phone","+33-" + JSONUtilities.GetCleanString(phone));
        }), JSONUtilities.FailedOptionalField); 
        // No password confirmation here. UpdateOwner's success goes through this class's
        // SuccessCallback override.
        OwnerRequests.UpdateOwner(OwnerManager.Instance.GetOwnerID(), data,
            () => { SuccessCallback(); }, FailureCallback);
    }
}
