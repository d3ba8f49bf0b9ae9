using UnityEngine;

/// <summary>
/// A set of RadioButton children of which at most one is selected; its value is the selected
/// button's value.
/// </summary>
public class RadioButtonGroup : MonoBehaviour
{
    private RadioButton selected;

    public void Select(RadioButton button)
    {
        selected = button;
        foreach (RadioButton b in GetComponentsInChildren<RadioButton>(true))
        {
            b.Activate(b == button);
        }
    }

    /// <summary>
    /// Selects the button holding this value; an unknown value clears the selection.
    /// </summary>
    public void SetValue(string value)
    {
        foreach (RadioButton b in GetComponentsInChildren<RadioButton>(true))
        {
            if (b.value == value)
            {
                Select(b);
                return;
            }
        }
        Select(null);
    }

    /// <summary>
    /// Null while no button is selected.
    /// </summary>
    public string GetValue()
    {
        return selected != null ? selected.value : null;
    }
}
