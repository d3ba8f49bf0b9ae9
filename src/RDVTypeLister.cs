using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The consultation type chosen among the child Icons; Value stays null until one is picked.
/// </summary>
public class RDVTypeLister : MonoBehaviour
{
    public ConsultationType.TYPE? Value { get; private set; }

    /// <summary>
    /// Run after each choice, e.g. to refresh the booking summary.
    /// </summary>
    public UnityEvent selectCallback;

    private void Start()
    {
        foreach (Icon icon in GetComponentsInChildren<Icon>(true))
        {
            icon.SelectedFeedback(false);
        }
    }

    /// <summary>
    /// Called by an Icon's button: highlights that icon only and takes its type.
    /// </summary>
    public void Select(Icon selected)
    {
        foreach (Icon icon in GetComponentsInChildren<Icon>(true))
        {
            icon.SelectedFeedback(icon == selected);
        }
        Value = selected.consultType;
        selectCallback?.Invoke();
    }
}
