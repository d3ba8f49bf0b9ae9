using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One vet of the history filter; a click toggles whether the vet is selected.
/// </summary>
public class VetoSelect : MonoBehaviour, IPointerClickHandler
{
    public TMP_Text nameTextObject;
    public GameObject selectObject;

    public Veterinary veterinaryData;
    public bool selected;

    public void FeedData(Veterinary veterinary)
    {
        veterinaryData = veterinary;
        nameTextObject.text = veterinary.GetFormattedName();
        selectObject.SetActive(selected);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        selected = !selected;
        selectObject.SetActive(selected);
    }
}
