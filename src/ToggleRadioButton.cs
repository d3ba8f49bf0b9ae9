/*
 * RadioButton variant whose activation shows or hides one assigned GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleRadioButton : RadioButton
{
    public GameObject activeObject;

    public override void Activate(bool v)
    {
        activeObject.SetActive(v);
    }
}
