/*
 * Logs the clinic out, then loads the screen set on this object's CustomButton once logout calls
 * back.
 */
using UnityEngine;

public class Logout : MonoBehaviour
{
    public void RequestLogout()
    {
        ClinicManager.Instance.LogOut(() => 
        {
            GetComponent<CustomButton>().LoadScreen();
        });
    }
}
