/*
 * Base for validators attached to a form field. It finds the TMP_InputField among its children,
 * revalidates on every change, and shows or hides warningTextObject. Subclasses supply IsValid for
 * non-empty text.
 */
using TMPro;
using UnityEngine;

public abstract class FieldValidator : InputValidator
{
    private void Awake()
    {
        inputField = GetComponentInChildren<TMP_InputField>();

        if (inputField == null)
        {
            // Without an input field the validator removes itself and never registers a listener.
            Destroy(this);
            return;
        }
        
        inputField.onValueChanged.AddListener(CheckField);
    }

    private TMP_InputField inputField;

    public override bool IsFieldValid()
    {
        return ValidateField(inputField.text);
    }

    private void CheckField(string s)
    {
        ValidateField(s);
    }

    bool ValidateField(string s)
    {
        // Empty text is valid for optional fields and hides the warning. Mandatory fields show the
        // required message instead.
        if (string.IsNullOrEmpty(s))
        {
            if (!isMandatory)
            {
                warningTextObject.gameObject.SetActive(false);
                return true;
            }
            else
            {
                warningTextObject.text = "Ce champ est obligatoire.";
                warningTextObject.gameObject.SetActive(true);
                return false;
            }
        }
        // The subclass error text is set before the check and only shown when IsValid fails.
        warningTextObject.text = error;
        var valid = IsValid(s);
        warningTextObject.gameObject.SetActive(!valid);
        return valid;
    }

    public abstract bool IsValid(string s);

}
