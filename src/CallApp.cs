using System;
using UnityEngine;
using Byn.Awrtc;

/// <summary>
/// Joins the live call through Byn.Awrtc and exchanges text messages "kind|content" with the other
/// side: "state|..." for CallStateHandler, "screenshot|" to take a shot with screenshotTaker,
/// "video|&lt;index&gt;" to play a library clip and "stop|" to stop it. Call events reach callManager.
/// </summary>
public class CallApp : MonoBehaviour
{
    public CallManager callManager;
    [SerializeField]
    ScreenshotTaker screenshotTaker;
    [SerializeField]
    VideoLibrary videoLibrary;

    protected ICall mCall;

    public Action<string> stateReceivedAsStringCallback;

    /// <summary>
    /// Leaves any current call, then joins the call at address; both sides join the same address.
    /// </summary>
    public void Join(string address)
    {
        Leave();
        mCall = UnityCallFactory.Instance.Create();
        mCall.CallEvent += OnCallEvent;
        mCall.Call(address);
    }

    /// <summary>
    /// The other side gets CallEnded.
    /// </summary>
    public void Leave()
    {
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

    void OnDestroy()
    {
        Leave();
    }

    private void OnCallEvent(object sender, CallEventArgs args)
    {
        switch (args.Type)
        {
            case CallEventType.CallAccepted:
                callManager.CallAccepted();
                break;
            case CallEventType.CallEnded:
                Leave();
                callManager.CallEnded();
                break;
            case CallEventType.Message:
                ReceiveMessage(((MessageEventArgs)args).Content);
                break;
        }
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
