/*
 * Pop-up to rename a consultation type. It shows the current label, either the custom one from
 * ClinicManager or the type's default, and returns the typed label to a caller-supplied callback
 * on Confirm.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditLabelPopUp : MonoBehaviour
{
    /// <summary>
    /// Inclusive maximum: ValidateString accepts 1 to maxChar characters.
    /// </summary>
    [SerializeField] private int maxChar = 20;
    
    [SerializeField] private TMP_InputField labelTextObject; 
    [SerializeField] private TMP_Text summaryLabel;
    [SerializeField] private Button okButton;
    [SerializeField] private TMP_Text charCounter;
    
    private System.Action<string> validationCallback;
    
    public void RequestEditLabel(ConsultationType.TYPE type, System.Action<string> callback)
    {
        var label = ClinicManager.Instance.GetCustomLabel(type);
        if (string.IsNullOrEmpty(label))
            label = ConsultationType.GetLabelFromType(type);
        
        summaryLabel.text = "L'intitulé de ce type de consultation est pour l'instant " +
                            $"\"{label}\".";
        labelTextObject.text = "";
        // Run on the cleared field, so the OK button starts disabled and the counter shows "(0/20
        // caractères)" with the default maxChar.
        ValidateString(labelTextObject.text);
        validationCallback = callback;
        gameObject.SetActive(true);
    }

    public void ValidateString(string s)
    {
        bool valid = s.Length > 0 && s.Length <= maxChar;
        okButton.interactable = valid;
        charCounter.text = string.Format("({0}/{1} caractères)", s.Length, maxChar);
    }
    
    public void Confirm()
    {
        // Hides first, then passes the field text to the stored callback. The OK button's
        // interactable state is the only length check.
        gameObject.SetActive(false);
        validationCallback?.Invoke(labelTextObject.text);
    }
}
