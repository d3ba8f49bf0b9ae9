/*
 * Owns the webcam texture used in a call. GetTexture must run first: it lists the devices, prefers
 * the first front-facing one (otherwise the first device) and starts a 480x640 texture at 30 fps.
 * NextCamera cycles through the devices and raises switchedCamera. RequestNewResolution replaces
 * the texture for the current device.
 */
using System;
using UnityEngine;


    public class CameraGalraVo : MonoBehaviour
    {
        WebCamTexture webCamTexture;
        WebCamDevice[] devices;
        int currentDevice = 0;
    public Action<WebCamDevice> switchedCamera;

    [ContextMenu("Switch")]
    public void NextCamera()
    {
        // Wraps to device 0 after the last one; for example, with two devices, index 1 goes back
        // to 0.
        if(currentDevice + 1 >= devices.Length)
        {
            currentDevice = 0;
        }
        else
        {
            currentDevice++;
        }

        webCamTexture.Stop();
        webCamTexture.deviceName = devices[currentDevice].name;
        switchedCamera?.Invoke(devices[currentDevice]);
        webCamTexture.Play();
    }

        public WebCamTexture GetTexture()
        {
            devices = WebCamTexture.devices;
        webCamTexture = new WebCamTexture(480,640,30);

        for (int i =0; i < devices.Length; i++)
        {
            var device = devices[i];
            if (device.isFrontFacing)
            {
                webCamTexture.deviceName = device.name;
                currentDevice = i;
                break;
            }
        }
        if (string.IsNullOrEmpty(webCamTexture.deviceName))
        {
            webCamTexture.deviceName = devices[0].name;
        }

        webCamTexture.Play();


        return webCamTexture;
    }

    public WebCamTexture RequestNewResolution(int width, int height)
    {
        webCamTexture.Stop();
        // The old texture is destroyed, so callers must use the returned one.
        Destroy(webCamTexture);
        webCamTexture = new WebCamTexture(width, height, 30);
        webCamTexture.deviceName = devices[currentDevice].name;

        webCamTexture.Play();


        return webCamTexture;
    }
   
}
