/*
 * Thumbnail of a taken picture, with an outline that shows hover and selection. FeedPicture sets
 * the texture and the click callback. The outline alpha is 1 when selected, 0.5 while hovered and
 * 0 otherwise, and hover changes are ignored while selected. The picture also carries its
 * annotation text and zone ids.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using System;

public class TakenPicture : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public RawImage rawImage;
    public ProceduralImage contourImage;
    bool isSelected = false;
    public GameObject tick;

    public string annotation; // annotation added to the picture digitally
    public int[] zones; // "muscles" of interest in the vet picture

    Action<TakenPicture> callbackSelect;

    /// <summary>
    /// Does nothing until FeedPicture has supplied a callback.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if(callbackSelect != null)
        {
            callbackSelect(this);
        }
    }

    /// <summary>
    /// Sets only this picture's state and outline; other pictures are not deselected here.
    /// </summary>
    public void ShowSelect(bool _selected)
    {
        isSelected = _selected;

        Color c = contourImage.color;
        c.a = isSelected ? 1.0f : 0;
        contourImage.color = c;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isSelected)
        {
            Color c = contourImage.color;
            c.a = 0.5f;
            contourImage.color = c;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isSelected)
        {
            Color c = contourImage.color;
            c.a = 0;
            contourImage.color = c;
        }
    }

    internal void FeedPicture(Texture2D picture, Action<TakenPicture> _callback)
    {
        rawImage.texture = picture;
        callbackSelect = _callback;
    }

    /// <summary>
    /// Toggles the tick: calling this twice hides it again.
    /// </summary>
    internal void ShowTick()
    {
        tick.SetActive(!tick.activeSelf);
    }
}
