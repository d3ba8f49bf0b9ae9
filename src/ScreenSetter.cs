using UnityEngine;

/// <summary>
/// Locks the app to upright portrait from the first frame.
/// </summary>
public class ScreenSetter : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Screen.orientation = ScreenOrientation.Portrait;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortraitUpsideDown = false;

    }
}
