using System;
using UnityEngine;
using UnityEngine.UI;
using Byn.Awrtc;

/// <summary>
/// Joins the live call through Byn.Awrtc and exchanges text messages "kind|content" with the other
/// side: "state|..." for CallStateHandler, "screenshot|" to take a shot with screenshotTaker,
/// "video|&lt;index&gt;" to play a library clip and "stop|" to stop it. Call events reach callManager.
/// While connected, each side sends its camera's frames; the other side's frames show in remoteView.
/// </summary>
public class CallApp : MonoBehaviour
{
    public CallManager callManager;
    [SerializeField]
    ScreenshotTaker screenshotTaker;
    [SerializeField]
    VideoLibrary videoLibrary;
    [SerializeField]
    CameraGalraVo localCamera;
    [SerializeField]
    RawImage localView;
    [SerializeField]
    RawImage remoteView;

    protected ICall mCall;
    bool connected;
    WebCamTexture cameraTexture;
    Texture2D remoteTexture;

    public Action<string> stateReceivedAsStringCallback;

    /// <summary>
    /// Leaves any current call, then joins the call at address; both sides join the same address.
    /// The camera starts on the first join: the phone's CameraGalraVo, else the first camera.
    /// </summary>
    public void Join(string address)
    {
        Leave();
        if (cameraTexture == null)
        {
            if (localCamera != null)
            {
                cameraTexture = localCamera.GetTexture();
            }
            else
            {
                cameraTexture = new WebCamTexture(640, 480, 30);
                cameraTexture.Play();
            }
            localView.texture = cameraTexture;
        }
        mCall = UnityCallFactory.Instance.Create();
        mCall.CallEvent += OnCallEvent;
        mCall.Call(address);
    }

    /// <summary>
    /// The other side gets CallEnded.
    /// </summary>
    public void Leave()
    {
        connected = false;
        if (mCall != null)
        {
            mCall.Dispose();
            mCall = null;
        }
    }

    /// <summary>
    /// Delivers what arrived since the last frame.
    /// </summary>
    void Update()
    {
        mCall?.Update();
    }

    /// <summary>
    /// Sends the camera's current frame, once the camera has updated in this frame.
    /// </summary>
    void LateUpdate()
    {
        if (connected)
        {
            mCall.SendFrame(cameraTexture.width, cameraTexture.height, cameraTexture.GetPixels32());
        }
    }

    void OnDestroy()
    {
        Leave();
        if (cameraTexture != null)
        {
            cameraTexture.Stop();
        }
    }

    private void OnCallEvent(object sender, CallEventArgs args)
    {
        switch (args.Type)
        {
            case CallEventType.CallAccepted:
                connected = true;
                callManager.CallAccepted();
                break;
            case CallEventType.CallEnded:
                Leave();
                callManager.CallEnded();
                break;
            case CallEventType.Message:
                ReceiveMessage(((MessageEventArgs)args).Content);
                break;
            case CallEventType.FrameUpdate:
                ShowFrame((FrameUpdateEventArgs)args);
                break;
        }
    }

    /// <summary>
    /// The texture is made again only when the frame size changes.
    /// </summary>
    private void ShowFrame(FrameUpdateEventArgs frame)
    {
        if (remoteTexture == null || remoteTexture.width != frame.Width || remoteTexture.height != frame.Height)
        {
            remoteTexture = new Texture2D(frame.Width, frame.Height);
            remoteView.texture = remoteTexture;
        }
        remoteTexture.SetPixels32(frame.Pixels);
        remoteTexture.Apply();
    }

    /// <summary>
    /// Unknown kinds, such as "pointer", are ignored.
    /// </summary>
    private void ReceiveMessage(string message)
    {
        string[] parts = message.Split(new[] { '|' }, 2);
        switch (parts[0])
        {
            case "state":
                stateReceivedAsStringCallback?.Invoke(parts[1]);
                break;
            case "screenshot":
                screenshotTaker.Screenshot();
                break;
            case "video":
                videoLibrary.PlayFromIndex(int.Parse(parts[1]));
                break;
            case "stop":
                videoLibrary.RequestStopVideo();
                break;
        }
    }

    /// <summary>
    /// Sent unreliably, like the pointer: a lost state is replaced by the next one 0.1 s later.
    /// </summary>
    public void SendStateMessageAsString(string state)
    {
        Send("state|" + state, false);
    }

    public void SendScreenshotOrder()
    {
        Send("screenshot|", true);
    }

    public void SendVideoOrder(int index)
    {
        Send("video|" + index, true);
    }

    public void SendVideoStopOrder()
    {
        Send("stop|", true);
    }

    /// <summary>
    /// Nothing is sent when no call exists.
    /// </summary>
    private void Send(string message, bool reliable)
    {
        if (mCall != null)
        {
            mCall.Send(message, reliable);
        }
    }
}
