/*
 * Shows a clinic's upcoming consultations as cards, with scheduled ones in one container and
 * still-unscheduled requests in another, and passes card actions on to the clinic's consultations
 * manager. Start registers DisplayConsultations with the manager's future-consultations callback
 * and OnDestroy removes it, so each update rebuilds both lists from the consultation list it
 * receives.
 */
using UnityEngine;

public class ClinicConsultationLister : MonoBehaviour
{
    public RDVCard futureRDVPrefab;
    public RDVCard RDVrequestPrefab;
    public Transform futureRDVTransform;
    public Transform RDVrequestTransform;

    public AssignConsultation assignConsultation;

    private void OnDestroy()
    {
        // The null checks matter during shutdown or logout, when the manager or its consultations
        // component may already be gone.
        if (ClinicManager.Instance != null && ClinicManager.Instance.consultationsManager != null)
        {
            ClinicManager.Instance.consultationsManager.futureConsultationsCallback -= DisplayConsultations;
        }
    }
    /// <summary>
    /// Rebuilds both containers on each call instead of patching them, so removed or rescheduled
    /// consultations drop out without any per-card tracking.
    /// </summary>
    private void DisplayConsultations(System.Collections.Generic.List<Consultation> consultations)
    {
        if (futureRDVTransform.childCount > 0)
        {
            // Children are walked from the last index down so the indices stay valid while
            // destroying. Unity only destroys them at the end of the frame.
            for (int i = futureRDVTransform.childCount - 1; i >= 0; i--)
            {
                GameObject.Destroy(futureRDVTransform.GetChild(i).gameObject);
            }
        }
        if (RDVrequestTransform.childCount > 0)
        {
            for (int i = RDVrequestTransform.childCount - 1; i >= 0; i--)
            {
                GameObject.Destroy(RDVrequestTransform.GetChild(i).gameObject);
            }
        }


        // The loop runs backwards, so cards are added in reverse list order. With [A, B, C], C
        // becomes the first sibling and A the last.
        for (int i = consultations.Count - 1; i >= 0; i--)
        {
            Consultation consultation = consultations[i];
            // A scheduledAt of DateTime.MinValue marks a consultation with no date yet. It goes to
            // the request container and uses the request card prefab, and every other consultation
            // goes to the future container.
            Transform parent = consultation.scheduledAt == System.DateTime.MinValue ? RDVrequestTransform : futureRDVTransform;
            RDVCard prefab = consultation.scheduledAt == System.DateTime.MinValue ? RDVrequestPrefab : futureRDVPrefab;
            RDVCard card = Instantiate(prefab, Vector3.zero, Quaternion.identity, parent);
            card.FeedConsultation(consultation);
        }
    }
    public void CancelAppointment(RDVCard rDVCard)
    {
        // The cancellation is sent only if the user confirms the modal. Closing it does nothing,
        // and the card is left in place here.
        InterfaceManager.Instance.RequestModal("Confirmer l'annulation de la consultation ?", () =>
        {
            ClinicManager.Instance.consultationsManager.CancelAppointment(rDVCard.consultationData.id);
        }, null, "Fermer", "Valider");

    }

    /// <summary>
    /// Hands the consultation to the assignment screen, which takes care of choosing a date and
    /// vet.
    /// </summary>
    internal void RequestScreen(Consultation consultationData)
    {
        assignConsultation.FeedConsult(consultationData);
    }

    public void AssignConsultation(int consultId, string date, int vetId)
    {
        ClinicManager.Instance.consultationsManager.AssignAppointment(consultId, date, vetId);
    }

    public void CreateConsultation(int animalId, string date, int vetId, string consultType, System.Action callback)
    {
        ClinicManager.Instance.consultationsManager.CreateAppointment(animalId, date, vetId, consultType, callback);
    }
    private void Start()
    {
        ClinicManager.Instance.consultationsManager.SubscribeAndTriggerFutureConsultationsCallback(DisplayConsultations);

    }
}
