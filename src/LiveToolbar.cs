/*
 * Toolbar handlers: HangUp does nothing, and ToggleQuality switches the assigned quality object
 * between active and inactive.
 */
using UnityEngine;

public class LiveToolbar : MonoBehaviour
{
    public GameObject qualityObject;

    public void HangUp()
    {
    }

    public void ToggleQuality()
    {
        qualityObject.SetActive(!qualityObject.activeSelf);
    }
}
