using SFB;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour, IPointerDownHandler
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
        // Multiselect with no extension filter, so any number of files of any type can be picked.
        var paths = StandaloneFileBrowser.OpenFilePanel("Open File", "", "", true);
        if (paths.Length > 0)
        {
            var uri = new List<string>(paths.Length);

            for (int i = 0; i < paths.Length; i++)
            {
                uri.Add(new System.Uri(paths[i]).AbsoluteUri);
            }

            StartCoroutine(OutputRoutine(uri.ToArray()));
        }
    }

    /// <summary>
    /// Files load one after another, each waiting for the previous. Their texts are joined with no
    /// separator and shown only after all have loaded.
    /// </summary>
    private IEnumerator OutputRoutine(string[] urlArr)
    {
        var outputText = "";

        foreach (var url in urlArr)
        {
            var loader = new WWW(url);
            yield return loader;
            outputText += loader.text;
        }

        output.text = outputText;
    }
}
