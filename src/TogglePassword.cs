/*
 * While a pointer is held on this object, the parent TMP_InputField shows its text unmasked;
 * releasing the pointer masks it again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TogglePassword : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private TMP_InputField inputField;

    public void OnPointerDown(PointerEventData eventData)
    {
        inputField.contentType = TMP_InputField.ContentType.Standard;
        // ForceLabelUpdate redraws the visible text with the new content type at once.
        inputField.ForceLabelUpdate();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        inputField.contentType = TMP_InputField.ContentType.Password;
        inputField.ForceLabelUpdate();
    }

    private void Start()
    {
        // The field is looked up on this object or its parents.
        inputField = GetComponentInParent<TMP_InputField>();
    }
}
