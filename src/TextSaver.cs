/*
 * Writes the input field's text to the path chosen in a FileSelector, replacing any existing file
 * there, then logs that path.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Susanin.FSE;

public class TextSaver : MonoBehaviour
{
    public FileSelector selector;
    public InputField text;

    public void SaveText(string path)
    {
        File.WriteAllText(path, text.text);
        Debug.Log("[TextSaver] Text saved to " + path);
    }

    public void OnSaveClick()
    {
        SaveText(selector.result);
    }
}
