/*
 * Builds an owner's consultation history from a single filtered fetch. Consultations that have
 * been hung up go to the past container and all others go to the future container, each with its
 * own card prefab.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ConsultationsHistory : MonoBehaviour
{
    public Transform pastConsultations;
    public Transform futureConsultations;

    public RDVCard pastConsultationPrefab;
    public RDVCard futureConsultationPrefab;

    [SerializeField]
    private GameObject noRDVText;

    void Start()
    {
        // The query string filters on refusedAt and canceledAt. The list is built once here and is
        // not subscribed to later updates.
        OwnerManager.Instance.consultationsManager.GetAllConsultations(DisplayConsultations, "refusedAt=%00&canceledAt=%00");
    }
    private void DisplayConsultations(List<Consultation> consultations)
    {
        for (int i = consultations.Count - 1; i >= 0; i--)
        {
            Consultation current = consultations[i];
            RDVCard prefab;
            Transform parent;
            // A set hungUpAt (not MinValue) is what marks a consultation as past.
            if (current.hungUpAt != DateTime.MinValue)
            {

                prefab = pastConsultationPrefab;

                parent = pastConsultations;
            }

            else
            {
                prefab = futureConsultationPrefab;
                parent = futureConsultations;
            }

            RDVCard card = Instantiate(prefab, Vector3.zero, Quaternion.identity, parent);
            card.FeedConsultation(current);
        }

        // Instantiate parents new cards at once, so childCount already includes the cards just
        // added.
        noRDVText.SetActive(futureConsultations.childCount == 0);
    }
}
