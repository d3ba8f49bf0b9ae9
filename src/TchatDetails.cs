/*
 * Fills a chat's detail panel from its TchatMetadata, or clears every field when given null.
 */
using UnityEngine;
using TMPro;
using System.Globalization;

public class TchatDetails : MonoBehaviour
{
	[SerializeField] private TMP_Text clientName;
	[SerializeField] private TMP_Text clientPhone;
	[SerializeField] private TMP_Text animalName;
	[SerializeField] private TMP_Text race;
	[SerializeField] private TMP_Text species;
	[SerializeField] private TMP_Text sex;
	[SerializeField] private TMP_Text age;
	[SerializeField] private TMP_Text weight;
	[SerializeField] private TMP_Text isSterilized;
	[SerializeField] private TMP_Text openingDate;
	[SerializeField] private TMP_Text closingDate;
	[SerializeField] private TMP_Text price;

	public void FeedDetails(TchatMetadata metadata)
	{
		// Null blanks all twelve labels and returns, so no data from a previously shown chat stays
		// on screen.
		if (metadata == null)
		{
			animalName.text = "";
			clientName.text = "";
            clientPhone.text = "";
            species.text = "";
			race.text = "";
			sex.text = "";
			age.text = "";
			weight.text = "";
			isSterilized.text = "";
			price.text = "";
			openingDate.text = "";
			closingDate.text = "";

			return;
		}

		animalName.text = metadata.animal.name;
		clientName.text = metadata.owner.GetFormattedName(true);
		// Only the exact "+33-" prefix becomes a leading 0, e.g. "+33-600000000" gives
		// "0600000000"; other formats are shown unchanged.
		clientPhone.text = metadata.owner.phone.Replace("+33-", "0");
        species.text = Animal.GetSpeciesLabel(metadata.animal.species);
		race.text = metadata.animal.breed + " - " + metadata.animal.coatColour;
		// Code "1" maps to Mâle here and to Oui for sterilisation; any other value, empty
		// included, shows Femelle or Non.
		this.sex.text = metadata.animal.sex == "1" ? "Mâle" : "Femelle";
		// Age is a difference of calendar years only, so an animal born last December already
		// shows "1 ans".
		this.age.text = string.Format("{0} ans", System.DateTime.Now.Year - metadata.animal.birthDate.Year);
		this.weight.text = metadata.animal.weight + "kg";
		this.isSterilized.text = metadata.animal.isSterilized == "1" ? "Oui" : "Non";
        price.text = Consultation.GetTTCPrice(metadata.price) + "€";
		openingDate.text = metadata.openedAt.ToString("g", new CultureInfo("fr"));
		// A default expiredAt (DateTime.MinValue) means no closing date and leaves the label
		// empty; both dates use the French short date-and-time pattern "g".
		closingDate.text = (metadata.expiredAt == System.DateTime.MinValue) ? "" : metadata.expiredAt.ToString("g", new CultureInfo("fr"));
    }
}
