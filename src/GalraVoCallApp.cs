/*
 * Sends a fixed pointer message over the inherited call when one exists.
 */
using UnityEngine;
using Byn.Awrtc;

public class GalraVoCallApp : CallApp
{
    public void SendPointer(Vector2 position)
    {
        if (mCall != null)
        {
            mCall.Send("pointer|test", false);
        }
    }
}
