using UnityEngine;

/// <summary>
/// Panel of the report screen where an exam picture is annotated; CompteRenduManager only keeps a
/// reference to it.
/// </summary>
public class PictureEditor : MonoBehaviour
{
}
