/*
 * Drives the consultation booking summary. UpdateView reads the chosen animal and consultation
 * type, fills the label texts, and enables the next button only when both are set.
 * CheckConsultationTypeAndPrepareRequest then packs the request fields and those labels into a
 * SchedulePayload and hands it to one of two screens. The payload's labels come from the last
 * UpdateView call, so UpdateView must run after each selection change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class ScheduleConsultation : MonoBehaviour
{
    public RDVTypeLister typeLister;
    public AnimalsLister animalsLister;

    public CustomPanel urgencyWarningScreen;
    public CustomPanel confirmScreen;

    [SerializeField] private ScrollRect scrollrect;

    public TMP_Text animalTextObject;
    public TMP_Text consultationTypeTextObject;
    public TMP_Text clinicTextObject;
    public TMP_Text priceTextObject;

    public Button nextButton;

    private string animalLabel;
    private string consultationTypeLabel;
    private string clinicLabel;
    private string priceLabel;

    private void Start()
    {
        UpdateView();
    }
    public void CheckConsultationTypeAndPrepareRequest()
    {
        SchedulePayload spayload = new SchedulePayload();
        spayload.data = CreateData();
        spayload.animalLabel = animalLabel;
        spayload.clinicLabel = clinicLabel;
        spayload.consultationTypeLabel = consultationTypeLabel;
        spayload.priceLabel = priceLabel;
        spayload.price = OwnerManager.Instance.GetPriceAsFloat(typeLister.Value.ToString());

        // Urgency bookings go through the warning screen; any other value, including no type, goes
        // to the confirm screen.
        if (typeLister.Value == ConsultationType.TYPE.URGNCY)
        {
            InterfaceManager.Instance.ShowScreen(urgencyWarningScreen, spayload);
        }
        else
        {
            InterfaceManager.Instance.ShowScreen(confirmScreen, spayload);
        }

        // Re-enabled here whatever UpdateView last decided.
        nextButton.interactable = true;
    }

    JSONObject CreateData()
    {
        JSONObject jsonData = JSONObject.Create();

        jsonData.AddField("type", typeLister.Value.ToString());
        // Assumes an animal is selected; UpdateView keeps the next button disabled otherwise.
        jsonData.AddField("animalId", animalsLister.GetCurrentAnimal().id);
        jsonData.AddField("price", OwnerManager.Instance.GetPriceAsFloat(typeLister.Value.ToString()));

        return jsonData;
    }

    public void UpdateView()
    {
        bool canProceed = true;

        Animal a = animalsLister.GetCurrentAnimal();
        if (a != null)
        {
            animalLabel = a.name;
        }
        else
        {
            animalLabel = "Aucun";
            canProceed = false;
        }


        if (typeLister.Value.HasValue)
        {
            string customLabel = OwnerManager.Instance.GetCustomLabel(typeLister.Value.Value);
            consultationTypeLabel = string.IsNullOrEmpty(customLabel) ? ConsultationType.GetLabelFromType(typeLister.Value.Value) : customLabel;
        }
        else
        {
            consultationTypeLabel = "Aucun";
            canProceed = false;
        }

        clinicLabel = OwnerManager.Instance.GetClinicName();
        // Formatted with two decimals, so 12.5 becomes "12.50€". It is computed even when no type
        // is chosen.
        priceLabel = string.Format("{0:0.00}", Consultation.GetTTCPrice(OwnerManager.Instance.GetPrice(typeLister.Value.ToString()))) + "€";

        animalTextObject.text = "<b>Animal concerné :</b> " + animalLabel + ".";
        consultationTypeTextObject.text = "<b>Type de consultation :</b> " + consultationTypeLabel + ".";
        clinicTextObject.text = "<b>Votre clinique :</b> " + clinicLabel + ".";
        priceTextObject.text = "<b>Tarif :</b> " + priceLabel + ".";

        nextButton.interactable = canProceed;
    }

    /// <summary>
    /// Carries the request body, the display labels and the numeric price to the screen shown next.
    /// </summary>
    public class SchedulePayload
    {
        public JSONObject data;
        public string animalLabel;
        public string consultationTypeLabel;
        public string clinicLabel;
        public string priceLabel;
        public float price;
    }
}
