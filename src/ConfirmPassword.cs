/*
 * Runs a two-field password confirmation panel: RequestConfirmation clears and shows it and keeps
 * a callback. Confirm passes the password to that callback and hides the panel only when both
 * fields match.
 */
using TMPro;
using UnityEngine;

public class ConfirmPassword : MonoBehaviour
{
    public TMP_InputField pw1;
    public TMP_InputField pw2;
    System.Action<string> validationCallback;
    public void RequestConfirmation(System.Action<string> callback)
    {
        pw1.text = "";
        pw2.text = "";
        validationCallback = callback;
        gameObject.SetActive(true);
    }
    public void Confirm()
    {
        // On a mismatch the panel stays open and the callback is kept, so the user can retry. Two
        // empty fields count as a match and pass "".
        if (pw1.text != pw2.text)
        {
            InterfaceManager.Instance.RequestModal("Les mots de passe ne sont pas identiques", null, null, "OK", "Valider");
            return;
        }
        else
        {
            gameObject.SetActive(false);
            validationCallback?.Invoke(pw1.text);
        }
    }

    void Update()
    {

    }
}
