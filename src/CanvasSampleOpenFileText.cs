using SFB;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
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
    /// Called by Unity
    /// </summary>
    /// Note we are calling the plugin so we can get the selected file. If you have the path you can load the file however you want, for example through the WWW class.
    private void OnClick()
    {
        // A single-selection panel filtered to txt files. A cancelled dialog returns an empty
        // array, so nothing loads.
        var paths = StandaloneFileBrowser.OpenFilePanel("Title", "", "txt", false);
        if (paths.Length > 0)
        {
            // WWW needs a URL, so the local path is turned into a file URI before loading.
            StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
        }
    }

    private IEnumerator OutputRoutine(string url)
    {
        var loader = new WWW(url);
        yield return loader;
        output.text = loader.text;
    }
}
