/*
 * A click raises the public clickEvent. Hovering brings the icon and text to full opacity, and
 * leaving drops them back to half.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScreenshotButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Image icon;
    public TMP_Text text;
    public UnityEvent clickEvent;

    public void OnPointerClick(PointerEventData eventData)
    {
        clickEvent?.Invoke();

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Color is a struct, so it is copied, changed and assigned back.
        Color c = icon.color;
        c.a = 1;
        icon.color = c;

        c = text.color;
        c.a = 1;
        text.color = c;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Color c = icon.color;
        c.a = 0.5f;
        icon.color = c;

        c = text.color;
        c.a = 0.5f;
        text.color = c;
    }
}
