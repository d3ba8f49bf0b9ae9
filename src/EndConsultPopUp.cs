/*
 * Summary shown after a consultation. DisplayPopUp stores the consultation and fills the client,
 * animal, type, price and call duration texts. The two buttons reuse the stored consultation: one
 * opens CreateChat pre-filtered on the animal name and owner last name, the other opens
 * CreateConsultation for the same animal and owner. Both close this pop-up.
 */
using System;
using TMPro;
using UnityEngine;

public class EndConsultPopUp : MonoBehaviour
{
    [SerializeField] private TMP_Text typeTextObject;
    [SerializeField] private TMP_Text priceTextObject;
    [SerializeField] private TMP_Text durationTextObject;

    [SerializeField] private TMP_Text clientLastname;
    [SerializeField] private TMP_Text clientFirstname;
    [SerializeField] private TMP_Text clientPhone;

    [SerializeField] private TMP_Text animalName;
    [SerializeField] private TMP_Text animalBreed;
    [SerializeField] private TMP_Text animalSex;
    [SerializeField] private TMP_Text animalAge;
    [SerializeField] private TMP_Text animalPoids;
    [SerializeField] private TMP_Text animalSterilized;

    private Consultation consult;

    [SerializeField] private CreateChat chatCreator;
    [SerializeField] private CreateConsultation consultCreator;

    public void DisplayPopUp(Consultation consultation)
    {
        gameObject.SetActive(true);

        consult = consultation; 
        
        clientLastname.text = consultation.owner.lastname;
        clientFirstname.text = consultation.owner.firstname;
        // A stored "+33-" prefix is shown as a leading 0.
        clientPhone.text = consultation.owner.phone.Replace("+33-","0");
        
        animalName.text = consultation.animal.name;
        animalBreed.text = consultation.animal.breed +" - "+ consultation.animal.coatColour;
        // Sex and sterilization use "1" for male or yes; any other value shows the alternative.
        animalSex.text = consultation.animal.sex == "1" ? "Mâle" : "Femelle"; 
        // Full years: an animal born late in the previous year shows as 0 years old.
        int age = DateTime.Now.Year - consultation.animal.birthDate.Year;
        if (DateTime.Now < consultation.animal.birthDate.AddYears(age)) age--;
        animalAge.text = $"{age} ans";
        animalPoids.text = consultation.animal.weight + "kg";
        animalSterilized.text = consultation.animal.isSterilized == "1" ? "Oui" : "Non";
        

        if (consultation != null)
        {
            typeTextObject.text = ConsultationType.GetLabelFromTypeString(consultation.type);
            // Up to two decimals, no trailing zeros, current culture's separator: 37.5 shows as
            // "37.5€" or "37,5€", and 40 as "40€".
            priceTextObject.text = String.Format("{0:0.##}", consultation.paymentAmount) + "€";
        }
        
        var duration = consultation.hungUpAt - consultation.startedAt;
        // Hours count as minutes, so a call of 1h02m05s reads "62min 5sec".
        durationTextObject.text = String.Format("{0}min {1}sec", (int)duration.TotalMinutes, duration.Seconds);
       

    }
    public void CreateChatForClient()
    {
        // The last name goes in the client filter, which matches first or last names. If only one
        // row remains, CreateChat selects it.
        chatCreator.EnableAndSort(consult.animal.name, consult.owner.lastname);
        gameObject.SetActive(false);
    }
    
    public void CreateConsultForClient()
    {
        consultCreator.Init(consult.animal, consult.owner);
        gameObject.SetActive(false);
    }
}
