/*
 * Confirms an owner's appointment request built on an earlier screen. It shows the request's
 * details, then sends it to the server. Free requests go straight to the confirmation panel. Paid
 * ones fetch a payment link for the new consultation and open the payment page, and the
 * confirmation panel appears only after payment succeeds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static ScheduleConsultation;

public class ConfirmRendezVous : MonoBehaviour, IPayloadReceiver
{
    public CustomPanel consultOKPanel;
    public TMP_Text button;
    public TMP_Text animalTextObject;
    public TMP_Text consultationTypeTextObject;
    public TMP_Text clinicTextObject;
    public TMP_Text priceTextObject;

    SchedulePayload consultation;
    string consultationURL;

    /// <summary>
    /// The payload is read as a SchedulePayload and the view is refreshed at once.
    /// </summary>
    public void ReceivedPayload(object payload)
    {
        consultation = payload as SchedulePayload;
        UpdateView();
    }

    public void SubmitConsultation()
    {
        OwnerRequests.ScheduleConsultation(consultation.data, x =>
        {
            // A price of exactly 0 skips payment. Any other price goes through the payment link
            // flow below.
            if (consultation.price == 0)
            {
                Debug.Log("Free consultation");
                //Redéclenchez le prochain RDV
                OwnerManager.Instance.consultationsManager.UpdateFutureConsultations();

                InterfaceManager.Instance.ShowScreen(consultOKPanel);
            }
            else
            {
                Debug.Log("Paid consultation");
                x.GetField("data", data =>
                {
                    data.GetField("consultationId", consultationID =>
                    {
                        Debug.Log("invoke");
                        OwnerRequests.RequestPaymentURL(int.Parse(JSONUtilities.GetCleanString(consultationID)), paymentResponse =>
                        {
                            paymentResponse.GetField("data", paymentData =>
                            {
                                paymentData.GetField("href", href =>
                                {
                                    consultationURL = JSONUtilities.GetCleanString(href);
                                    // The URL is kept in a field because Invoke can only call a
                                    // method by name, with no arguments. ServePage runs half a
                                    // second later.
                                    Invoke(nameof(ServePage), 0.5f);
                                }, JSONUtilities.FailedGetField);
                            }, JSONUtilities.FailedGetField);
                        }, InterfaceManager.Instance.ShowError);
                    }, JSONUtilities.FailedGetField);
                }, JSONUtilities.FailedGetField);
            }


        }, (error) =>
        {
            // Turns the submit button back on so the user can retry after the error is shown.
            button.GetComponentInParent<Button>().interactable = true;

            InterfaceManager.Instance.ShowError(error);
        });
    }

    public void ServePage()
    {
        Debug.Log("invoked");
        GetComponent<GalraVoPayment>().ServePaymentWebpage(consultationURL, () =>
        {
            // On payment success, request handling is turned back on, the owner's future
            // consultations are refreshed, and then the confirmation panel is shown.
            RequestsManager.ignoreRequests = false;
            //Redéclenchez le prochain RDV
            OwnerManager.Instance.consultationsManager.UpdateFutureConsultations();

            InterfaceManager.Instance.ShowScreen(consultOKPanel);

        }, (code, message) =>
        {
            InterfaceManager.Instance.RequestModal("Paiement échoué pour raison : " + code + " - " + message, null, null, "Annuler", "Valider");
        });
    }
    public void UpdateView()
    {
        // The button text follows the same price == 0 test that SubmitConsultation uses to choose
        // between a plain request and payment.
        button.text = consultation.price == 0 ? "Envoyer ma demande de rendez-vous" : "Procéder au paiement";
        animalTextObject.text = "<b>Animal concerné :</b> "
            + consultation.animalLabel + ".";
        consultationTypeTextObject.text = "<b>Type de consultation :</b> "
            + consultation.consultationTypeLabel + ".";
        clinicTextObject.text = "<b>Votre clinique :</b> "
            + consultation.clinicLabel + ".";
        priceTextObject.text = "<b>Tarif :</b> "
            + consultation.priceLabel + ".";
    }
}
