/*
 * Keeps the camera state of both ends of a call in sync, one side mobile and one PC, with isMobile
 * choosing which side is local. The local state is built in Awake and updated when the camera
 * switches or the call starts. It is sent every 0.1 seconds as a colon-separated string. Received
 * strings overwrite the other side's state and fire changedOtherState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CallStateHandler : MonoBehaviour
{
    [SerializeField]
    bool isMobile;
    [SerializeField]
    CameraGalraVo galraVoCam;
    [SerializeField]
    CallApp callApp;
    [SerializeField]
    CallManager callManager;

    /// <summary>
    /// Only the local state exists until the first message from the other side arrives; before
    /// that, GetOtherState returns null.
    /// </summary>
    CallState mobState;
    CallState pcState;
    StateSender sender;

    public Action<CallState> changedSelfState;
    public Action<CallState> changedOtherState;

    StringBuilder sb;

    public class CallState
    {
        public bool isAndroid;
        public bool isFrontFacing;
        public bool isShowing;
    }

    public class StateSender
    {
        public bool isMobileState;
        public CallState state;

    }

    void Awake()
    {
        sender = new StateSender();
        if (isMobile)
        {
            sender.isMobileState = true;
            mobState = new CallState();
            mobState.isAndroid = Application.platform == RuntimePlatform.Android;
            mobState.isFrontFacing = true;
            mobState.isShowing = false;
            // Only the mobile side tracks which camera faces the user.
            galraVoCam.switchedCamera += (WebCamDevice x) =>
            {
                mobState.isFrontFacing = x.isFrontFacing;
                changedSelfState?.Invoke(mobState);
            };
            StartCoroutine(SendUpdate());
        }
        else
        {
            pcState = new CallState();
            pcState.isAndroid = false;
            pcState.isFrontFacing = false;
            pcState.isShowing = false;
            StartCoroutine(SendUpdate());
        }

        callManager.callStarted += () =>
        {
            // The next periodic send carries isShowing as true.
            GetSelfState().isShowing = true;
        };
        callApp.stateReceivedAsStringCallback += ReceiveStateAsString;
    }

    IEnumerator SendUpdate()
    {
        // Sends once every 0.1 seconds until OnDestroy stops the coroutine.
        while (true)
        {
            sender.state = GetSelfState();
            callApp.SendStateMessageAsString(SerializeState());
            yield return new WaitForSeconds(0.1f);
        }
    }

    public CallState GetSelfState()
    {
        if (isMobile)
        {
            return mobState;
        }
        return pcState;
    }

    public CallState GetOtherState()
    {
        if (isMobile)
        {
            return pcState;
        }
        return mobState;
    }

    public CallState GetMobileState()
    {
        return mobState;
    }

    public CallState GetPCState()
    {
        return pcState;
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// The format is isMobileState:isAndroid:isFrontFacing:isShowing using bool.ToString. For
    /// example, a mobile Android front camera not yet showing gives True:True:True:False. The
    /// builder is kept and cleared on each call.
    /// </summary>
    public string SerializeState()
    {
        if (sb == null)
        {
            sb = new StringBuilder();
        }
        sb.Clear();
        return sb.Append(sender.isMobileState.ToString()).Append(':')
            .Append(sender.state.isAndroid.ToString()).Append(":")
            .Append(sender.state.isFrontFacing.ToString()).Append(":")
            .Append(sender.state.isShowing.ToString()).ToString();
    }

    /// <summary>
    /// Expects the four fields of SerializeState. Only the exact text True counts as true, and
    /// fewer than four parts throw IndexOutOfRangeException.
    /// </summary>
    public StateSender ParseState(string stateString)
    {
        string[] parts = stateString.Split(':');
        StateSender parsed = new StateSender();
        parsed.isMobileState = parts[0].Equals("True");
        parsed.state = new CallState();
        parsed.state.isAndroid = parts[1].Equals("True");
        parsed.state.isFrontFacing = parts[2].Equals("True");
        parsed.state.isShowing = parts[3].Equals("True");
        return parsed;
    }

    public void ReceiveStateAsString(string stateString)
    {
        StateSender received = ParseState(stateString);
        // Messages of the local side's own kind are only logged.
        if (received.isMobileState && !isMobile)
        {
            mobState = received.state;
            changedOtherState?.Invoke(mobState);
        }
        else if (!received.isMobileState && isMobile)
        {
            pcState = received.state;
            changedOtherState?.Invoke(pcState);
        }
        else
        {
            Debug.Log("SHOULDN'T RECEIVE SAME AS SELF");
        }
    }
}
