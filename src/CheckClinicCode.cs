/*
 * Exposes a warning GameObject and a Button as inspector fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheckClinicCode : MonoBehaviour
{
    public GameObject warningSign;
    public Button rdvButton;

    void Start()
    {
        
    }

}
