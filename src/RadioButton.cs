using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One choice of a RadioButtonGroup found in its parents; clicking it selects its value in that
/// group.
/// </summary>
public abstract class RadioButton : MonoBehaviour, IPointerClickHandler
{
    public string value;

    /// <summary>
    /// Shows whether this choice is the selected one.
    /// </summary>
    public abstract void Activate(bool v);

    public void OnPointerClick(PointerEventData eventData)
    {
        GetComponentInParent<RadioButtonGroup>().Select(this);
    }
}
