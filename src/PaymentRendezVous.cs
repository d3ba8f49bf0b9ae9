/*
 * Payment screen for a booked consultation. ReceivedPayload stores the Consultation and fills the
 * summary texts for animal, consultation type label, vet, date and price. SubmitConsultation asks
 * the server for a payment URL for the consultation id and reads data.href from the reply. Half a
 * second later, ServePage opens that URL through the GalraVoPayment component on the same object.
 * On success it clears RequestsManager.ignoreRequests, refreshes future consultations and shows
 * the confirmation panel. On failure it shows a modal with the code and message.
 */
using UnityEngine;
using TMPro;

public class PaymentRendezVous : MonoBehaviour, IPayloadReceiver
{
    public CustomPanel consultOKPanel;
    public TMP_Text button;
    public TMP_Text animalTextObject;
    public TMP_Text consultationTypeTextObject;
    public TMP_Text clinicTextObject;
    public TMP_Text priceTextObject;
    public TMP_Text dateTextObject;

    private Consultation consultation;

    private string consultationURL;

    public void ReceivedPayload(object payload)
    {
        // A payload of any other type leaves consultation null, and UpdateView then dereferences
        // it.
        consultation = payload as Consultation;
        UpdateView();
    }

    public void SubmitConsultation()
    {
        OwnerRequests.RequestPaymentURL(consultation.id, z => {
            z.GetField("data", data => {
            data.GetField("href", href => {
                consultationURL = JSONUtilities.GetCleanString(href);
                // Invoke finds ServePage by its name as a string, so renaming that method stops
                // the payment page from opening. consultationURL is set just before the call so
                // that ServePage can read it.
                this.Invoke("ServePage", 0.5f);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);
        }, error => 
        {
            InterfaceManager.Instance.ShowError(error);
        });
    }

    public void ServePage()
    {
        Debug.Log("invoked");
        GetComponent<GalraVoPayment>().ServePaymentWebpage(consultationURL, 
            () => 
            {
                RequestsManager.ignoreRequests = false;
                OwnerManager.Instance.consultationsManager.UpdateFutureConsultations();
                InterfaceManager.Instance.ShowScreen(consultOKPanel);
            }, 
            (code, message) => 
            {
                InterfaceManager.Instance.RequestModal("Paiement échoué pour raison : " + code + " - " + message, null, null, "Annuler", "Valider");
            });
    }

    public void UpdateView()
    {
        animalTextObject.text = "<b>Animal concerné :</b> " + consultation.animal.name + ".";
        consultationTypeTextObject.text = "<b>Type de consultation :</b> " + ConsultationType.GetLabelFromTypeString(consultation.type) + ".";
        clinicTextObject.text = "<b>Votre vétérinaire :</b> Dr " + consultation.vetFirstname + " " + consultation.vetLastname + ".";
        // The time is in 24-hour form with a dash between hours and minutes.
        dateTextObject.text = "<b>Date du rendez-vous :</b> " + consultation.scheduledAt.ToString("dd/MM/yyyy HH-mm") + ".";
        priceTextObject.text = "<b>Tarif :</b> " + consultation.GetFormattedPrice() + ".";
    }
}
