/*
 * Shows a consultation's date in French full-date, short-time format, plus its type label and the
 * animal name. The data is read at Start from the RDVCard on the same object. Toggle flips an
 * expanded flag: the listed objects and the minus icon show when expanded, and the plus icon shows
 * when collapsed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Globalization;

public class Accordion : MonoBehaviour
{
    public GameObject plusGO;
    public GameObject moinsGO;
    public List<GameObject> objectsToToggle;
    public TMP_Text dateTextObject;
    public TMP_Text descriptionTextObject;

    bool active = false;

    void Start(){
        Consultation consultationData = GetComponent<RDVCard>().consultationData;
        dateTextObject.text = consultationData.scheduledAt.ToString("f", CultureInfo.CreateSpecificCulture("fr-FR"));
        descriptionTextObject.text = ConsultationType.GetLabelFromTypeString(consultationData.type)+" - "+consultationData.animal.name;
    }

    public void Toggle()
    {
        active = !active;
        plusGO.SetActive(!active);
        moinsGO.SetActive(active);
        foreach (GameObject obj in objectsToToggle)
        {
            obj.SetActive(active);
        }
    }
}
