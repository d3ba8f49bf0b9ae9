using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Confirmation pop-up made by Confirmation: validating runs the given event, and either button
/// removes the pop-up.
/// </summary>
public class PopUp : MonoBehaviour
{
    private UnityEvent confirmation;

    public void Feedback(UnityEvent confirmationEvent)
    {
        confirmation = confirmationEvent;
    }

    public void Validate()
    {
        confirmation?.Invoke();
        Close();
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
