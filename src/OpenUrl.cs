/*
 * Passes the configured url to Application.OpenURL, which hands it to the platform's default
 * handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenUrl : MonoBehaviour
{
    public string url;

    public void OpenURL()
    {
        Application.OpenURL(url);
    }
}
