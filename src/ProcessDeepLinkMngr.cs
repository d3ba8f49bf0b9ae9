using System;
using UnityEngine;

/// <summary>
/// Reads the consultation id from the deep link that opened the app, or from one received while it
/// runs, e.g. "galravo://consultation?consultID=42". Kept alive across scene loads.
/// </summary>
public class ProcessDeepLinkMngr : MonoBehaviour
{
    private static ProcessDeepLinkMngr instance;

    /// <summary>
    /// Created on first access when the scene holds none.
    /// </summary>
    public static ProcessDeepLinkMngr Instance
    {
        get
        {
            if (!instance)
            {
                instance = new GameObject("ProcessDeepLinkMngr", typeof(ProcessDeepLinkMngr)).GetComponent<ProcessDeepLinkMngr>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Empty until a link carries a consultID parameter.
    /// </summary>
    public string consultID = "";

    private void Awake()
    {
        if (instance && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        Application.deepLinkActivated += OnDeepLinkActivated;
        if (!string.IsNullOrEmpty(Application.absoluteURL))
        {
            OnDeepLinkActivated(Application.absoluteURL);
        }
    }

    private void OnDeepLinkActivated(string url)
    {
        int queryStart = url.IndexOf('?');
        if (queryStart < 0)
        {
            return;
        }
        foreach (string parameter in url.Substring(queryStart + 1).Split('&'))
        {
            string[] pair = parameter.Split('=');
            if (pair[0] == "consultID" && pair.Length > 1)
            {
                consultID = Uri.UnescapeDataString(pair[1]);
            }
        }
    }
}
