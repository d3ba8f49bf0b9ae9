using UnityEngine;

/// <summary>
/// Privacy policy panel, kept as a prefab by InterfaceManager.
/// </summary>
public class PrivacyPolicy : MonoBehaviour
{
}
