/*
 * Logs the owner out, then loads the screen set on this object's CustomButton once logout calls
 * back.
 */
using UnityEngine;

public class LogoutOwner : MonoBehaviour
{
    public void RequestLogout()
    {
        OwnerManager.Instance.Logout(() =>
            {
                GetComponent<CustomButton>().LoadScreen();
            });
    }
}
