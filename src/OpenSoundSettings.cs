/*
 * Starts the open command with the system preferences URL scheme, which opens macOS System
 * Preferences.
 */
using UnityEngine;
using System.Diagnostics;

public class OpenSoundSettings : MonoBehaviour
{
    public void OpenSettings()
    {
        Process.Start ("open", "x-apple.systempreferences:");
    }
}
