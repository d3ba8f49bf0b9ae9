using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows a texture in an Image and keeps it, so a picture the user changed can be sent resized.
/// Clicks run the added callbacks.
/// </summary>
public class ImageDisplayer : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Longest side, in pixels, of the texture GetResizedTexture returns.
    /// </summary>
    private const int MaxSize = 512;

    public Image image;

    private Texture2D texture;
    private Action<ImageDisplayer> callbacks;

    /// <summary>
    /// True once SetDirty marked the displayed picture as changed by the user.
    /// </summary>
    public bool IsDirty { get; private set; }

    /// <summary>
    /// A newly displayed picture is clean until SetDirty is called.
    /// </summary>
    public void Display(Texture2D tex)
    {
        texture = tex;
        image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        IsDirty = false;
    }

    public void SetDirty()
    {
        IsDirty = true;
    }

    /// <summary>
    /// The displayed texture scaled down to fit MaxSize with its aspect kept; smaller pictures keep
    /// their size. For 2000x1000: 512x256.
    /// </summary>
    public Texture2D GetResizedTexture()
    {
        float factor = Mathf.Min(1f, (float)MaxSize / Mathf.Max(texture.width, texture.height));
        int width = Mathf.Max(1, Mathf.RoundToInt(texture.width * factor));
        int height = Mathf.Max(1, Mathf.RoundToInt(texture.height * factor));
        return texture.ResampleAndLetterbox(width, height, Color.clear);
    }

    public void AddCallback(Action<ImageDisplayer> callback)
    {
        callbacks += callback;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        callbacks?.Invoke(this);
    }
}
