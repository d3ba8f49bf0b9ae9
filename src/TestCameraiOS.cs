/*
 * Plays the first webcam into this object's RawImage at a requested 640x480 and 30 fps, after
 * logging that device's available resolutions. The camera stops when the component is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestCameraiOS : MonoBehaviour
{
    private WebCamTexture webCamera;
    private RawImage image;
    
    private void Start()
    {
        image = GetComponent<RawImage>();
        
        // devices[0] is read unchecked, so at least one camera device must exist.
        WebCamDevice[] devices = WebCamTexture.devices;
        Debug.Log(devices[0].availableResolutions);

        if (devices[0].availableResolutions != null)
        {
            foreach (var res in devices[0].availableResolutions)
            {
                Debug.Log(res);
            }
        }
        
        webCamera = new WebCamTexture(640,480,30);
        webCamera.deviceName = devices[0].name;
        webCamera.Play();
        
        image.texture = webCamera;
    }

    private void OnDestroy()
    {
        // The camera is released with the component.
        if (webCamera != null)
            webCamera.Stop();
    }
}
