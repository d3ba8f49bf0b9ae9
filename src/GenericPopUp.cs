/*
 * Shows a reusable modal with a title, a cancel button and an optional valid button. The callbacks
 * it stores run after the modal hides itself.
 */
using System;
using TMPro;
using UnityEngine;

public class GenericPopUp : MonoBehaviour
{
    public TMP_Text titleTextObject, validButtonTextObject, cancelButtonTextObject;

    private Action validCallback;
    private Action cancelCallback;

    public void DisplayModal(string title, Action validAction, Action cancelAction, string cancelButton, string validButton) {
        gameObject.SetActive(true);
        titleTextObject.text = title;
        cancelButtonTextObject.text = cancelButton;
        cancelCallback = cancelAction;
        // Without a valid action, the valid button's parent is hidden and the stored validCallback
        // is left as it was.
        bool hasValidAction = validAction != null;
        validButtonTextObject.transform.parent.gameObject.SetActive(hasValidAction);
        if (hasValidAction) {
            validButtonTextObject.text = validButton;
            validCallback = validAction;
        }
    }

    public void CloseModal() {
        gameObject.SetActive(false);
        cancelCallback?.Invoke();
    }
    public void ValidModal() {
        // Only the valid callback runs; the cancel callback is for closing.
        gameObject.SetActive(false);
        validCallback?.Invoke();
    }
}
