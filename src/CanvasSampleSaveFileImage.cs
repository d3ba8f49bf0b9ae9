using SFB;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    private byte[] _textureBytes;

    // Use this for initialization
    private void Awake()
    {
        // Builds a 100x100 solid red image once and keeps only its PNG bytes. The texture is
        // destroyed right after encoding.
        var width = 100;
        var height = 100;
        var t = new Texture2D(width, height, TextureFormat.RGB24, false);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                t.SetPixel(x, y, Color.red);
            }
        }

        t.Apply();

        _textureBytes = t.EncodeToPNG();
        Destroy(t);
    }

    public void OnPointerDown(PointerEventData eventData)
    { }

    // Use this for initialization
    private void Start()
    {
        var button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Called by Unity.
    /// </summary>
    /// Note we are writing to the path directly. If you want a uri for some reason use new System.Uri(path).AbsoluteURi.
    public void OnClick()
    {
        // A null or empty path means the dialog was cancelled, so no file is written.
        string path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "png");
        if (!string.IsNullOrEmpty(path))
        {
            // WriteAllBytes overwrites any file already at the chosen path.
            File.WriteAllBytes(path, _textureBytes);
        }
    }
}
