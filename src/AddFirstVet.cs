/*
 * Reacts to a navigation payload: a Consultation opens the end pop-up, any other non-null payload
 * activates the vet pop-up with a null vet, and null does nothing.
 */
using UnityEngine;

public class AddFirstVet : MonoBehaviour, IPayloadReceiver
{
    public VetPopUp vetPopUp;
    public EndConsultPopUp endPopUp;

    public void ReceivedPayload(object payload)
    {
        if (payload != null)
        {
            if (payload is Consultation)
            {
                endPopUp.DisplayPopUp(payload as Consultation);
                return;
            }
            vetPopUp.Activate(null, true);
        }
    }
}
