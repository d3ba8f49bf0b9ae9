/*
 * Edits clinic account details through the BasePatchInterface form. OnEnable fills the fields from
 * ClinicManager's stored values, and SubmitData completes the form data, asks for the password and
 * sends the edit. On success the clinic is reloaded before the base success handling and a
 * confirmation modal.
 */
using UnityEngine;

public class EditClinic : BasePatchInterface
{
    public ConfirmPassword passwordConfirm;

    public EditPassword passwordEdit;
    
    protected override void SubmitData(JSONObject data)
    {
        // Email and timezone are filled from the stored values when the form data lacks them; the
        // JSONObject failure callback is what adds them.
        if (!data.HasField("email"))
            data.GetField("email", null,
                (x =>
                {
                    data.AddField("email", valueKeys["email"]);
                }));
        data.GetField("timezone", null,
            (x =>
            {
                data.AddField("timezone", valueKeys["timezone"]);
            }));
        
        // A present phone is rewritten with the "+33-" prefix that OnEnable strips for editing. A
        // missing phone goes to the optional-field handler.
        data.GetField("phone", (phone =>
        {
            data.SetField("phone","+33-" + JSONUtilities.GetCleanString(phone));
        }), JSONUtilities.FailedOptionalField);
        
        
        // The request is only sent once the password is confirmed, and the password travels in the
        // same payload.
        passwordConfirm.RequestConfirmation((x =>
        {
            data.AddField("password",x);
            GalraVoRequests.EditClinic(ClinicManager.Instance.GetClinicUserId(), data, SuccessCallback, FailureCallback);
        }));
    }

    protected override bool ValidateData(JSONObject data)
    {
        return RequestsValidation.Inscription(data);
    }

    public void EditPassword()
    {
        passwordEdit.Display();
    }

    
    void OnEnable()
    {
        valueKeys = ClinicManager.Instance.GetInformationsDictionary();
        FeedDataFields();
        // Removes the "+33-" prefix for editing, when the stored phone has it.
        if (inputsKeys["phone"].text.StartsWith("+33-"))
            inputsKeys["phone"].text = inputsKeys["phone"].text.Substring(4);
        inputsKeys["phone"].textComponent.ForceMeshUpdate();
    }

    protected override void SuccessCallback()
    {
        ClinicManager.Instance.ReloadClinic(()=>
        {
            base.SuccessCallback();
            InterfaceManager.Instance.RequestModal("Vos modifications ont bien été enregistrées.", null, null, "OK", "Valider");
        });
        
    }
}
