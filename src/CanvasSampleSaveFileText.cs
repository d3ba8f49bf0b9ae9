using SFB;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
    public Text output;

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
        string path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
        // A cancelled dialog gives an empty path. Only a non-empty path is written, and it
        // replaces any existing file.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllText(path, _data);
        }
    }

    /// <summary>
    /// Fixed sample content written by OnClick.
    /// </summary>
    private string _data = "Example text created by StandaloneFileBrowser";
}
