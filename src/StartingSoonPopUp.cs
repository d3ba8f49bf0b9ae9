using UnityEngine;
using TMPro;

public class StartingSoonPopUp : MonoBehaviour
{
    [SerializeField] private TMP_Text infosText;
    private string infosTemplate;

    void Awake()
    {
        if (infosText != null)
            infosTemplate = infosText.text;
    }

    public void DisplayPopUp(Consultation consult)
    {
        gameObject.SetActive(true);

        // The pop-up is activated even when infosText is unset; only the placeholder fill is
        // skipped. The placeholders are filled in the text as the scene holds it (kept in Awake).
        if (infosText != null)
            infosText.text = infosTemplate
                .Replace("{TYPE}", ConsultationType.GetLabelFromTypeString(consult.type))
                .Replace("{ANIMAL}", consult.animal.name);
    }
}
