using UnityEngine;
using TMPro;

public class StartingSoonPopUp : MonoBehaviour
{
    [SerializeField] private TMP_Text infosText;

    public void DisplayPopUp(Consultation consult)
    {
        gameObject.SetActive(true);

        // The pop-up is activated even when infosText is unset; only the placeholder fill is
        // skipped.
        if (infosText != null)
            infosText.text = infosText.text
                .Replace("{TYPE}", ConsultationType.GetLabelFromTypeString(consult.type))
                .Replace("{ANIMAL}", consult.animal.name);
    }
}
