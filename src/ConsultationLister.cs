/*
 * Lists the owner's consultations as cards and features the earliest scheduled one. That featured
 * card controls whether the start or pay button is shown and can be used, and may open a
 * starting-soon or resume popup. Start registers DisplayConsultations with the owner's
 * future-consultations callback and OnDestroy removes it, so each update rebuilds the list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ConsultationLister : MonoBehaviour
{
    public RDVCard prefab;
    public RDVCard nextConsult;

    public Button startConsultButton;
    public Button payConsultButton;

    [SerializeField]
    private StartingSoonPopUp soonPopUp;

    [SerializeField]
    private StartingSoonPopUp reprisePopUp;

    [SerializeField]
    private GameObject endPopUp;

    [SerializeField]
    private GameObject noRDVText;

    void Start()
    {
        OwnerManager.Instance.consultationsManager.SubscribeAndTriggerFutureConsultationsCallback(DisplayConsultations);
    }

    public void CancelAppointment(RDVCard consultationCard)
    {
        InterfaceManager.Instance.RequestModal("Confirmer l'annulation de la consultation ?", () =>
        {
            OwnerManager.Instance.consultationsManager.CancelAppointment(consultationCard.consultationData.id);
            // The card is destroyed only after the user confirms, together with the cancel
            // request.
            GameObject.Destroy(consultationCard.gameObject);
        }, null, "Fermer", "Valider");

    }

    private void OnDestroy()
    {
        if (OwnerManager.Instance != null && OwnerManager.Instance.consultationsManager != null)
        {
            OwnerManager.Instance.consultationsManager.futureConsultationsCallback -= DisplayConsultations;
        }
    }
    private void DisplayConsultations(List<Consultation> consultations)
    {
        if (this.transform.childCount > 0)
        {
            for (int i = this.transform.childCount - 1; i >= 0; i--)
            {
                GameObject.Destroy(this.transform.GetChild(i).gameObject);
            }
        }
        Consultation nextConsultation = null;
        // Every consultation gets a card, but only dated ones (scheduledAt not MinValue) can
        // become the next consultation. The earliest of those wins.
        foreach (Consultation consultation in consultations)
        {
            RDVCard card = Instantiate(prefab, Vector3.zero, Quaternion.identity, this.transform);
            card.FeedConsultation(consultation);

            if (consultation.scheduledAt != System.DateTime.MinValue)
            {
                if (nextConsultation == null || consultation.scheduledAt.CompareTo(nextConsultation.scheduledAt) < 0)
                {
                    nextConsultation = consultation;
                }
            }
        }

        // Destroy is deferred to the end of the frame, so the new list itself decides, not childCount.
        noRDVText.SetActive((consultations.Count == 0));

        nextConsult.gameObject.SetActive(nextConsultation != null);
        startConsultButton.interactable = nextConsultation != null;
        if (nextConsultation != null)
        {
            Debug.Log("Consultation ID DeepLink " + ProcessDeepLinkMngr.Instance.consultID);
            nextConsult.FeedConsultation(nextConsultation);

            // A consultation can be started from 15 minutes before its time onwards, and any time
            // after it. Scheduled 10:20 and now 10:10 gives 10 minutes, so it can start. At 10:00
            // the gap is 20 minutes, so it cannot.
            bool consultable = (nextConsultation.scheduledAt - DateTime.Now).CompareTo(new TimeSpan(0, 15, 0)) <= 0;
            startConsultButton.interactable = consultable;
            // Pending payment swaps the start button for the pay button; any other status swaps
            // them back.
            bool pending = nextConsultation.GetPaymentStatus() == Consultation.PAYMENT_STATUS.PENDING;
            startConsultButton.gameObject.SetActive(!pending);
            payConsultButton.gameObject.SetActive(pending);
            // Popups appear only when the consultation can be started, is not waiting for payment,
            // and the end popup is not showing. One already started gets the resume text and popup
            // instead of the starting-soon one.
            if (consultable && soonPopUp != null && endPopUp != null &&
                 nextConsultation.GetPaymentStatus() != Consultation.PAYMENT_STATUS.PENDING &&
                 !endPopUp.activeSelf)
            {
                if (nextConsultation.startedAt != DateTime.MinValue)
                {
                    startConsultButton.GetComponentInChildren<TMP_Text>().text = "Reprendre la consultation";
                    reprisePopUp.DisplayPopUp(nextConsultation);
                }
                else
                {
                    soonPopUp.DisplayPopUp(nextConsultation);
                }
            }
        }

        // The card count changed, so both this container and its parent are marked to rebuild
        // their layout.
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);

    }
}
