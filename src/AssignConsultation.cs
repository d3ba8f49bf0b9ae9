/*
 * Panel for giving a pending consultation a date, time and vet. Awake fills the vet dropdown and
 * maps each "firstname lastname" label to the vet's id. FeedConsult shows the consultation and
 * owner contact and opens the panel. AssignConsult builds the chosen date-time and hands it to the
 * ClinicConsultationLister. DeleteConsult asks for confirmation before cancelling.
 */
using Paroxe.SuperCalendar;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AssignConsultation : MonoBehaviour
{
    public RDVCard card;
    public TMP_Dropdown hours; 
    public TMP_Dropdown minutes;
    public TMP_Dropdown vets;
    public Paroxe.SuperCalendar.Calendar calendar;
    public TMP_Text contactNameTextObject;
    public TMP_Text contactPhoneTextObject;
    public TMP_Text contactEmailTextObject;
    Dictionary<string, int> veterinariesDico;
    Consultation curConsult;
    string contactNameTemplate, contactPhoneTemplate;

    void Awake()
    {
        contactNameTemplate = contactNameTextObject.text;
        contactPhoneTemplate = contactPhoneTextObject.text;
        veterinariesDico = new Dictionary<string, int>();
        var vetList = ClinicManager.Instance.GetVets();
        List<TMP_Dropdown.OptionData> optionsList = new List<TMP_Dropdown.OptionData>();
        foreach (var vet in vetList)
        {
            string opt = vet.firstname + " " + vet.lastname;
            // Two vets with the same full name share one key, so the later id is used for both
            // dropdown entries.
            veterinariesDico[opt] = vet.id;
            optionsList.Add(new TMP_Dropdown.OptionData(opt));
        }

        vets.options = optionsList;
    }

    public void FeedConsult(Consultation consultation)
    {
        curConsult = consultation;
        card.FeedConsultation(consultation);
        gameObject.SetActive(true);

        // Fills "{0}" of the texts as the scene holds them (kept in Awake), so each call shows its own owner.
        contactNameTextObject.text = contactNameTemplate.Replace("{0}", consultation.owner.GetFormattedName());
        contactPhoneTextObject.text = contactPhoneTemplate.Replace("{0}", consultation.owner.phone);
        contactEmailTextObject.text = consultation.owner.email;
    }

    public void AssignConsult()
    {
        var date = calendar.DateTime;
        // The date comes from the calendar, and the hour and minute from the selected option
        // texts, which must parse as integers; for example, options "14" and "30" give 14:30:00.
        var datetime = new DateTime(date.Year, date.Month, date.Day, int.Parse(hours.options[hours.value].text), int.Parse(minutes.options[minutes.value].text), 0);
        Debug.Log(datetime.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.CreateSpecificCulture("fr-FR")));
        int veterinaryId = veterinariesDico[vets.options[vets.value].text];
        // The zzz specifier appends the device's local UTC offset, giving an ISO 8601 string
        // ending like T14:30:00+01:00.
        string dateToSend = datetime.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.CreateSpecificCulture("fr-FR"));

        FindObjectOfType<ClinicConsultationLister>().AssignConsultation(curConsult.id, dateToSend, veterinaryId);

        gameObject.SetActive(false);
    }

    public void DeleteConsult()
    {
        // The panel closes and the cancellation is sent only when the user confirms.
        InterfaceManager.Instance.RequestModal("Confirmer l'annulation de la consultation ?", ()=>
        {
            gameObject.SetActive(false);
            ClinicManager.Instance.consultationsManager.CancelAppointment(curConsult.id);
        }, null, "Fermer", "Valider");
    }


}
