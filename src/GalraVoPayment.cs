using System;
using UnityEngine;

/// <summary>
/// Serves a billing page in a web view on this GameObject. The page ends by redirecting to
/// galravo://complete (paid) or galravo://error (not paid), which RequestsManager turns into the
/// success or error callback and removes the web view.
/// </summary>
public class GalraVoPayment : MonoBehaviour
{
    /// <summary>
    /// Payment URL requests leave RequestsManager.ignoreRequests set; callers clear it on success, and
    /// a failed or closed payment clears it here so the app's requests resume.
    /// </summary>
    public void ServePaymentWebpage(string url, Action success, Action<string, string> error)
    {
        UniWebView webView = gameObject.AddComponent<UniWebView>();
        webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
        RequestsManager.WebpageRequest(url, webView, null, success, (code, message) =>
        {
            RequestsManager.ignoreRequests = false;
            error?.Invoke(code, message);
        }, () =>
        {
            RequestsManager.ignoreRequests = false;
        });
    }
}
