using System;
using System.Globalization;
using TMPro;
using UnityEngine;

/// <summary>
/// One consultation shown as a card. Text fields a card prefab does not use are left unset.
/// </summary>
public class RDVCard : MonoBehaviour
{
    public TMP_Text dateTextObject;
    public TMP_Text typeTextObject;
    public TMP_Text animalTextObject;
    public TMP_Text vetTextObject;
    public TMP_Text priceTextObject;

    public Consultation consultationData;

    /// <summary>
    /// A request with no date yet shows "À planifier"; the type shows the consultation's custom
    /// label when it has one.
    /// </summary>
    public void FeedConsultation(Consultation consultation)
    {
        consultationData = consultation;

        if (dateTextObject != null)
            dateTextObject.text = consultation.scheduledAt == DateTime.MinValue
                ? "À planifier"
                : consultation.scheduledAt.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
        if (typeTextObject != null)
            typeTextObject.text = string.IsNullOrEmpty(consultation.label)
                ? ConsultationType.GetLabelFromTypeString(consultation.type)
                : consultation.label;
        if (animalTextObject != null)
            animalTextObject.text = consultation.animal.name;
        if (vetTextObject != null)
            vetTextObject.text = consultation.scheduledAt == DateTime.MinValue
                ? ""
                : "Dr " + consultation.vetFirstname + " " + consultation.vetLastname;
        if (priceTextObject != null)
            priceTextObject.text = consultation.GetFormattedPrice();
    }

    /// <summary>
    /// Cancel button: the lister of the running app asks for confirmation, then cancels.
    /// </summary>
    public void CancelAppointment()
    {
        if (InterfaceManager.Instance.isOwner)
            FindObjectOfType<ConsultationLister>().CancelAppointment(this);
        else
            FindObjectOfType<ClinicConsultationLister>().CancelAppointment(this);
    }

    /// <summary>
    /// Button of a request card: opens the assignment screen for this consultation.
    /// </summary>
    public void RequestScreen()
    {
        FindObjectOfType<ClinicConsultationLister>().RequestScreen(consultationData);
    }
}
