/*
 * Greets the clinic by name and shows its code with an LV prefix. Both texts are filled on Start
 * and again each time ClinicManager invokes its reload callback.
 */
using UnityEngine;
using TMPro;

public class NameDisplayer : MonoBehaviour
{
    public TMP_Text nameTextObject;
    public TMP_Text clinicCodeTextObject;

    void Start()
    {
        // Subscribing lets later reloads refresh both texts. The handler is not removed anywhere
        // in this file.
        ClinicManager.Instance.reloadCallback += DisplayClinicName;
        DisplayClinicName();
    }

    void DisplayClinicName()
    {
        nameTextObject.text = "Bonjour " + ClinicManager.Instance.GetClinicName() + ".";
        clinicCodeTextObject.text = "Code clinique : LV" + ClinicManager.Instance.GetClinicCode();
    }
}
