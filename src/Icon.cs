/*
 * Labels a consultation-type icon with the owner's custom label. With no custom label it shows the
 * default type label and its description. It also toggles a selection highlight.
 */
using UnityEngine;

public class Icon : MonoBehaviour
{
    public GameObject selectObject;
    public ConsultationType.TYPE consultType;

    [SerializeField] private TMPro.TMP_Text text;

    [SerializeField] private GameObject descriptionText;

    private void Start()
    {
        var customText = OwnerManager.Instance.GetCustomLabel(consultType);
        var isEmpty = string.IsNullOrEmpty(customText);
        
        text.text = isEmpty ? ConsultationType.GetLabelFromType(consultType) : customText;
        descriptionText.SetActive(isEmpty);
    }

    public void SelectedFeedback(bool selected)
    {
        selectObject.SetActive(selected);
    }
}
