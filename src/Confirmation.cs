/*
 * Creates the pop-up under the object named Panels and passes it the confirmation event.
 */
using UnityEngine;
using UnityEngine.Events;

public class Confirmation : MonoBehaviour {
    public Transform parentTransform;
    public PopUp prefabPopUp;
    public UnityEvent confirmation;

    public void DisplayPopUp()
    {
        parentTransform = GameObject.Find("Panels").transform;
        Instantiate(prefabPopUp, parentTransform).Feedback(confirmation);
    }
}
