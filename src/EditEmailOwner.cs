/*
 * Pop-up that clears its email and password fields on Display and hands them to
 * OwnerManager.ChangeEmail on Confirm.
 */
using TMPro;
using UnityEngine;

public class EditEmailOwner : MonoBehaviour
{

    public TMP_InputField email;
    public TMP_InputField password;

    public void Display()
    {
        email.text = "";
        password.text = "";
        gameObject.SetActive(true);
    }

    public void Confirm()
    {
        // Closes only on success; no failure callback is passed.
        OwnerManager.Instance.ChangeEmail(email.text, password.text,()=>gameObject.SetActive(false), null);
    }
}
