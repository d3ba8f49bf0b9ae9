/*
 * Clinic password change pop-up. It clears its three fields on Display, and on Confirm checks that
 * both new entries match before calling ClinicManager.ChangePassword.
 */
using TMPro;
using UnityEngine;

public class EditPassword : MonoBehaviour
{

    public TMP_InputField oldPw;
    public TMP_InputField newPw1;
    public TMP_InputField newPw2;

    public void Display()
    {
        oldPw.text = "";
        newPw1.text = "";
        newPw2.text = "";
        gameObject.SetActive(true);
    }

    public void Confirm()
    {
        // A mismatch shows a modal and sends nothing; the pop-up stays open.
        if(newPw1.text != newPw2.text)
        {
            InterfaceManager.Instance.RequestModal("Les mots de passe ne sont pas identiques", null, null, "OK", "Valider");
            return;
        }
        // Closes only on success; no failure callback is passed.
        ClinicManager.Instance.ChangePassword(oldPw.text, newPw1.text, ()=>gameObject.SetActive(false), null);
    }
}
