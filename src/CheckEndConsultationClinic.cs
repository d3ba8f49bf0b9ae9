/*
 * Implements IPayloadReceiver and holds an EndConsultPopUp reference set in the inspector.
 */
using UnityEngine;

public class CheckEndConsultationClinic : MonoBehaviour, IPayloadReceiver
{

    [SerializeField]
    private EndConsultPopUp popUp;

    public void ReceivedPayload(object payload)
    {
    }
}
