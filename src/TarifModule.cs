/*
 * Shows one consultation type's tariff in an input field and a display label, and forwards label
 * edits to an EditTarifs object in the scene.
 */
using TMPro;
using UnityEngine;

public class TarifModule : MonoBehaviour
{
    public TMP_Text displayTarif;
    public TMP_InputField inputfield;
    public ConsultationType.TYPE consultType;
    public ConfirmPassword passwordConfirm;
    public string currency = "€";

    [SerializeField] private TMP_Text customLabelTextObject;

    internal void SetTarif(float value)
    {
        // Both fields show the converted price with two decimals in the current culture, e.g. a
        // result of 12.5 becomes "12.50".
        value = Consultation.GetTTCPrice(value);

        inputfield.text = string.Format("{0:0.00}", value);
        displayTarif.text = string.Format("{0:0.00}", value) + currency + "<sup>TTC*</sup>";
    }

    public void SetLabel(string customLabel)
    {
        customLabelTextObject.text = customLabel;
    }

    public void AskEditLabel()
    {
        FindObjectOfType<EditTarifs>().EditLabel(consultType);
    }
}
