/*
 * Checks every listed validator with no early exit, so all of them run. It then fires
 * validateCallback if all pass, or shows a generic input-error message.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonValidator : MonoBehaviour
{
    [SerializeField]
    List<InputValidator> validators;
    [SerializeField]
    UnityEngine.Events.UnityEvent validateCallback;

    public void AskValidate()
    {
        if (Check())
        {
            validateCallback?.Invoke();
        }
        else
        {
            InterfaceManager.Instance.ShowCustomError("Erreur de saisie", "80400", "Veuillez corriger les champs en rouge.");
        }
    }

    public bool Check()
    {
        bool valid = true;
        foreach (var v in validators)
        {
            if (!v.IsFieldValid())
            {
                valid = false;
            }
            
        }
        return valid;
    }
}
