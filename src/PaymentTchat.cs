/*
 * Payment screen for a chat session. ReceivedPayload stores the TchatMetadata and shows the
 * animal, clinic, duration in days and price including tax. SubmitConsultation requests a payment
 * URL for the chat id and reads data.href from the reply. Half a second later, ServePage opens
 * that URL through the GalraVoPayment component on the same object. On success it clears
 * RequestsManager.ignoreRequests, refreshes future consultations and shows the paid panel. On
 * failure it shows a modal with the code and message.
 */
using UnityEngine;
using TMPro;

public class PaymentTchat : MonoBehaviour, IPayloadReceiver
{
    private TchatMetadata tchatMetadata;

    public TMP_Text animalTextObject;
    public TMP_Text clinicTextObject;
    public TMP_Text priceTextObject;
    public TMP_Text durationTextObject;

    private string tchatPaymentUrl;

    [SerializeField]
    private CustomPanel tchatPaidPanel;

    public void ReceivedPayload(object payload)
    {
        tchatMetadata = payload as TchatMetadata;
        UpdateView();
    }

    private void UpdateView()
    {
        animalTextObject.text = "<b>Animal concerné :</b> " + tchatMetadata.animal.name + ".";
        clinicTextObject.text = "<b>Etablissement :</b> " + tchatMetadata.clinicName + ".";
        durationTextObject.text = $"<b>Durée du tchat :</b> {tchatMetadata.nbDays} jours.";
        // The stored price goes through Consultation.GetTTCPrice before it is shown with a euro
        // sign.
        priceTextObject.text = $"<b>Tarif :</b> {Consultation.GetTTCPrice(tchatMetadata.price)} €.";
    }

    public void SubmitConsultation()
    {
        OwnerRequests.RequestTchatPaymentURL(tchatMetadata.tchatId, z =>
        {
            z.GetField("data", data =>
            {
                data.GetField("href", href =>
                {
                    tchatPaymentUrl = JSONUtilities.GetCleanString(href);
                    // ServePage is looked up by its name as a string, so it must keep that name.
                    // tchatPaymentUrl must be set before ServePage runs.
                    this.Invoke("ServePage", 0.5f);
                }, JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedGetField);
        }, 
        error =>
        {
            InterfaceManager.Instance.ShowError(error);
        });
    }

    public void ServePage()
    {
        Debug.Log ("invoked");
        GetComponent<GalraVoPayment>().ServePaymentWebpage(tchatPaymentUrl, 
            () => 
            {
                RequestsManager.ignoreRequests = false;
                OwnerManager.Instance.consultationsManager.UpdateFutureConsultations ();
                InterfaceManager.Instance.ShowScreen(tchatPaidPanel);
            }, 
            (code, message) => 
            {
                InterfaceManager.Instance.RequestModal("Paiement échoué pour raison : " + code + " - " + message, null, null, "Annuler", "Valider");
            });
    }
}
