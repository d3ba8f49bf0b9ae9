using UnityEngine;
using UnityEngine.UI;
using TMPro;
using AllaRixEntities;

/// <summary>
/// Bouton permettant le chargement de la page de demande de consultation.
/// </summary>
public class StartConsultCustomButton : CustomButton
{
	/// <summary>
	/// Sets the payload to a consultationData and loads the concerned screen.
	/// </summary>
	public override void LoadScreen()
	{
		// The payload must be assigned before base.LoadScreen runs, so it is in place for the
		// loaded screen.
		payload = this.GetComponent<Connect>().consultCard.consultationData;
		base.LoadScreen();
	}
}
