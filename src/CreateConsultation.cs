/*
 * Drives the form that books a consultation for one animal. Init fills the vet dropdown, shows the
 * animal and owner, and prices each consultation-type icon from the clinic's tarifs. It also keeps
 * confirmation disabled until SelectConsultType picks an icon. CreateConsult joins the calendar
 * day with the hour and minute dropdowns, resolves the vet id and price, and passes the request to
 * ClinicConsultationLister. On success it shows confirmPopUp, switches the dashboard to rdvButton
 * and hides the form.
 */
using Paroxe.SuperCalendar;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class CreateConsultation : MonoBehaviour
{
    public TMP_Dropdown hours;
    public TMP_Dropdown minutes;
    public TMP_Dropdown vets;
    /// <summary>
    /// Maps each displayed vet name to its id; vets sharing a first and last name map to the id of
    /// the last one listed.
    /// </summary>
    Dictionary<string, int> veterinariesDico;

    public Paroxe.SuperCalendar.Calendar calendar;

    ConsultIcon currentlySelectedConsultIcon;

    public TMP_Text contactNameTextObject;
    public TMP_Text contactPhoneTextObject;
    public TMP_Text contactEmailTextObject;

    Owner curOwner;

    [SerializeField] List<ConsultIcon> consultIcons;

    [SerializeField] AnimalIcon animalIcon;
    [SerializeField] TMP_Text animalName;
    [SerializeField] TMP_Text animalBreed;
    [SerializeField] TMP_Text animalSex;
    [SerializeField] TMP_Text animalAge;
    [SerializeField] TMP_Text animalPoids;
    [SerializeField] TMP_Text animalSterilized;
    [SerializeField] CreateConsultPopUp confirmPopUp;

    Animal currentAnimal;
    [SerializeField] Button confirmButton;

    [SerializeField] DashboardMenu menu;
    [SerializeField] DashboardButton rdvButton;

    public void Init(Animal animal, Owner owner)
    {
        gameObject.SetActive(true);
        currentAnimal = animal;

        veterinariesDico = new Dictionary<string, int>();

        List<Veterinary> vetlist = ClinicManager.Instance.GetVets();
        List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>();

        foreach (Veterinary v in vetlist)
        {
            string vetname = v.firstname + " " + v.lastname;
            veterinariesDico[vetname] = v.id;
            list.Add(new TMP_Dropdown.OptionData(vetname));
        }
        vets.options = list;

        //Animal & Owner display

        animalIcon.Init(animal, null);


        contactNameTextObject.text = owner.GetFormattedName(true);
        contactPhoneTextObject.text = owner.phone;
        contactEmailTextObject.text = owner.email;

        animalName.text = animal.name;
        animalBreed.text = animal.breed + " - " + animal.coatColour;
        // sex and isSterilized are compared with "1"; any other value, null included, shows the
        // female or negative label.
        animalSex.text = animal.sex == "1" ? "Mâle" : "Femelle";
        // Counts calendar years only, so an animal born in December and viewed the next January
        // shows "1 ans".
        animalAge.text = $"{DateTime.Now.Year - animal.birthDate.Year} ans";
        animalPoids.text = animal.weight.ToString() + "kg";
        animalSterilized.text = animal.isSterilized == "1" ? "Oui" : "Non";


        // Each Init starts with no consultation type chosen and confirmation disabled.
        currentlySelectedConsultIcon = null;
        confirmButton.interactable = false;

        InitConsultIcons();
    }

    /// <summary>
    /// A type outside the four handled cases leaves key empty, and tarifs[key] then throws
    /// KeyNotFoundException, as it does for any key the tarifs lack.
    /// </summary>
    private void InitConsultIcons()
    {
        Dictionary<string, float> tarifs = ClinicManager.Instance.GetTarifs();

        foreach (ConsultIcon ci in consultIcons)
        {
            string key = "";
            switch (ci.consultType)
            {
                case ConsultationType.TYPE.CONSLT:
                    key = "priceConsultation";
                    break;
                case ConsultationType.TYPE.POSTOP:
                    key = "pricePostoperative";
                    break;
                case ConsultationType.TYPE.PREVNT:
                    key = "pricePrevention";
                    break;
                case ConsultationType.TYPE.URGNCY:
                    key = "priceUrgency";
                    break;
            }

            ci.Init(this, "Tarif : " + Consultation.GetTTCPrice(tarifs[key]).ToString() + "€");
            ci.SelectedFeedback(false);
        }
    }

    /// <summary>
    /// Fills {0} placeholders in the contact texts; once they are replaced, or overwritten by Init,
    /// later calls change nothing.
    /// </summary>
    public void FeedOwner(Owner owner)
    {

        curOwner = owner;
        gameObject.SetActive(true);

        contactNameTextObject.text = contactNameTextObject.text.Replace("{0}", owner.GetFormattedName(false));
        contactPhoneTextObject.text = contactPhoneTextObject.text.Replace("{0}", owner.phone);

    }

    /// <summary>
    /// currentlySelectedConsultIcon is dereferenced, so a type must first be chosen through
    /// SelectConsultType, which is what enables confirmButton.
    /// </summary>
    public void CreateConsult()
    {
        
        var consultInfos = new CreateConsultation.NewConsultInfos();

        DateTime dd = calendar.DateTime;
        // Dropdown option texts must be integers: "14" and "30" give 14:30:00 on the calendar's
        // day.
        DateTime d = new DateTime(dd.Year, dd.Month, dd.Day, int.Parse(hours.options[hours.value].text), int.Parse(minutes.options[minutes.value].text), 0);
        Debug.Log(d.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.CreateSpecificCulture("fr-FR")));
        int vetId = veterinariesDico[vets.options[vets.value].text];
        // The request gets the date with the local offset from zzz, while consultInfos.date holds
        // the display form for the pop-up.
        string date = d.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.CreateSpecificCulture("fr-FR"));
        consultInfos.animal = currentAnimal;
        consultInfos.date = d.ToString("dd/MM/yyyy - HH:mm");

        consultInfos.consultType = ConsultationType.GetLabelFromType(currentlySelectedConsultIcon.consultType);

        Dictionary<string, float> tarifs = ClinicManager.Instance.GetTarifs();
        string key = "";
        switch (currentlySelectedConsultIcon.consultType)
        {
            case ConsultationType.TYPE.CONSLT:
                key = "priceConsultation";
                break;
            case ConsultationType.TYPE.POSTOP:
                key = "pricePostoperative";
                break;
            case ConsultationType.TYPE.PREVNT:
                key = "pricePrevention";
                break;
            case ConsultationType.TYPE.URGNCY:
                key = "priceUrgency";
                break;
        }

        
        consultInfos.price = Consultation.GetTTCPrice(tarifs[key]).ToString() + "€";

        

        // Needs a ClinicConsultationLister in the scene; the pop-up, menu switch and hiding happen
        // only in its completion callback.
        FindObjectOfType<ClinicConsultationLister>().CreateConsultation(currentAnimal.id, date, vetId, currentlySelectedConsultIcon.consultType.ToString(), () =>
        {
            confirmPopUp.Display(consultInfos);

            menu.Selected(rdvButton);

            gameObject.SetActive(false);
        });


    }

    /// <summary>
    /// Unhighlights the previous icon, if any, before highlighting the new one.
    /// </summary>
    public void SelectConsultType(ConsultIcon i)
    {
        currentlySelectedConsultIcon?.SelectedFeedback(false);
        currentlySelectedConsultIcon = i;
        currentlySelectedConsultIcon.SelectedFeedback(true);
        confirmButton.interactable = true;
    }

    /// <summary>
    /// Preformatted values handed to confirmPopUp.Display.
    /// </summary>
    public class NewConsultInfos
    {
        public Animal animal;

        public string consultType;

        public string date;

        public string price;
    }
}
