/*
 * Fills the billing part of a post-call report. Awake reads the consultation and call times from
 * the CallManager on the CompteRenduManager's object, shows the type, duration and TTC price, and
 * sets a zero discount. The slider and the text field mirror each other, and each change stores a
 * discount fraction and redraws the billed amount.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FindCompteRenduManager : MonoBehaviour
{
	private CompteRenduManager crm;
	Consultation consultation;
	public TMP_Text typeTextObject, durationTextObject, priceTextObject, factureTextObject;
	public TMP_InputField field;
	public Slider slider;

	private void Awake() {
		crm = FindObjectOfType<CompteRenduManager>();
		CallManager cm = crm.GetComponent<CallManager>();
		consultation = cm.consultation;
		if (consultation != null) {
			// A free consultation locks both discount controls.
			if (consultation.price == 0) {
				field.interactable = false;
				slider.interactable = false;
			}
			typeTextObject.text = ConsultationType.GetLabelFromTypeString(consultation.type);
			priceTextObject.text = $"{consultation.GetTTCPrice()}€";
		}
		// Hours count as minutes, so a call of 1h02m05s reads "62min 5sec".
		TimeSpan duration = cm.hangUpCallTime - cm.startCallTime;
		durationTextObject.text = $"{(int)duration.TotalMinutes}min {duration.Seconds}sec";
		field.text = "0";
		// Without a consultation the price is 0.
		SetDiscountValue(0f);
	}
	public void ReportPreview()
    {
        crm.PreviewCR();
    }
	public void PrescriptionPreview() {
		crm.PreviewOrdonnance();
	}
	private void SetDiscountValue(float value) {
		crm.discountValue = value;
		float priceTTC = consultation != null ? consultation.GetTTCPrice() : 0f;
		float finalPrice = priceTTC - (priceTTC * value);
		// Rounds to the cent: a 33.33€ price with 0.15 off is 28.3305, shown as 28.33.
		finalPrice = (float)Math.Round(finalPrice * 100f) / 100f;
		factureTextObject.text = "Montant facturé : " + finalPrice + "€";
	}
	public void SliderChanged(float value) {
		// The slider counts 5% steps: a value of 3 shows 15 and stores a 0.15 discount.
		field.text = "" + (value * 5f);
		Debug.Log("Changed slider " + value);
		SetDiscountValue((value * 5f) / 100f);
	}
	public void TextFieldChanged(string value) {
		if (!float.TryParse(value, out float percent)) {
			return;
		}
		// Stops SliderChanged from firing back and rewriting the field.
		slider.SetValueWithoutNotify(percent / 5f);
		Debug.Log("Changed field " + value);
		SetDiscountValue(percent / 100f);
	}

}
