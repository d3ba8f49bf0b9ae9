/*
 * Thumbnail in the video picker. FeedVideo sets the data, texture, title and click callback. The
 * outline alpha is 1 when selected, 0.5 while hovered and 0 otherwise, and hover changes are
 * ignored while selected.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

public class VideoThumbnail : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public RawImage rawImage;
    public TMP_Text text;
    public ProceduralImage contourImage;
    public VideoData data;
    public GameObject obscur;
    bool isSelected = false;
    Action<VideoThumbnail> callbackSelect;

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("click");
        // Does nothing until FeedVideo has supplied a callback.
        if( callbackSelect != null)
        {
            callbackSelect(this);
        }
    }

    public void ShowSelect(bool _selected)
    {
        isSelected = _selected;

        Color c = contourImage.color;
        c.a = isSelected == true ? 1.0f : 0;
        contourImage.color = c;
        // The obscur overlay covers the thumbnail whenever it is not selected.
        obscur.SetActive(!isSelected);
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

    internal void FeedVideo(VideoData videoData, Action<VideoThumbnail> _callback)
    {
        data = videoData;
        rawImage.texture = videoData.thumbnail;
        callbackSelect = _callback;
        text.text = videoData.title;
    }
}
