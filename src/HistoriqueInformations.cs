/*
 * Overrides the statistics display of PortefeuilleInformations and rebuilds a list with one
 * RDVCard per consultation.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HistoriqueInformations : PortefeuilleInformations
{
	[SerializeField] private RDVCard rdvPrefab;
	[SerializeField] private Transform rdvListTransform;

	protected override void DisplayStatistics(List<Consultation> consultations) {
		if (rdvListTransform.childCount > 0) {
			// we remove all rdv
			for (int i = rdvListTransform.childCount - 1; i >= 0; i--) {
				Destroy(rdvListTransform.GetChild(i).gameObject);
			}
		}
		// Cards are added in reverse list order, so the last consultation appears first under
		// rdvListTransform.
		for (int i = consultations.Count - 1; i >= 0; i--) {
			Consultation c = consultations[i];
			RDVCard newCard = Instantiate(rdvPrefab, Vector3.zero, Quaternion.identity, rdvListTransform);
			newCard.FeedConsultation(c);
		}
	}
}
