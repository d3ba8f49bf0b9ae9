using System;
using UnityEngine;

/// <summary>
/// Runs the live call of the consultation the live panel receives: both sides join the call at the
/// consultation's token; the first connection is recorded on the server (live/call) and starts the
/// call, hanging up records live/hangup. When the other side leaves, the hang-up pop-up offers to
/// join again.
/// </summary>
public class CallManager : MonoBehaviour, IPayloadReceiver
{
    public Consultation consultation;
    public DateTime startCallTime;
    public DateTime hangUpCallTime;
    public Action callStarted;

    [SerializeField]
    CallApp callApp;
    [SerializeField]
    HangUpPopUp hangUpPopUp;
    /// <summary>
    /// Clinic: the end-of-call view of this panel (report, discount), shown after hanging up.
    /// </summary>
    [SerializeField]
    GameObject endCallView;
    /// <summary>
    /// Owner: the panel shown with the consultation after hanging up.
    /// </summary>
    [SerializeField]
    CustomPanel endPanel;

    public void ReceivedPayload(object payload)
    {
        consultation = payload as Consultation;
        callApp.Join(consultation.token);
    }

    /// <summary>
    /// Called by CallApp once both sides are connected. A call joined again keeps the start time
    /// of the first connection.
    /// </summary>
    public void CallAccepted()
    {
        hangUpPopUp.Hide();
        if (startCallTime != DateTime.MinValue)
        {
            return;
        }
        startCallTime = DateTime.Now;
        consultation.startedAt = startCallTime;
        GalraVoRequests.LiveCall(consultation.id, x =>
        {
            callStarted?.Invoke();
        }, InterfaceManager.Instance.ShowError);
    }

    /// <summary>
    /// Called by CallApp when the other side has left the call.
    /// </summary>
    public void CallEnded()
    {
        hangUpPopUp.Display();
    }

    /// <summary>
    /// Joins the call again, from the hang-up pop-up's refresh button.
    /// </summary>
    public void RefreshCall()
    {
        callApp.Join(consultation.token);
    }

    /// <summary>
    /// Leaves the call once the server has recorded the hang-up; a refused hang-up shows the error
    /// and keeps the call.
    /// </summary>
    public void HangUp()
    {
        GalraVoRequests.LiveHangUp(consultation.id, x =>
        {
            hangUpCallTime = DateTime.Now;
            consultation.hungUpAt = hangUpCallTime;
            callApp.Leave();
            hangUpPopUp.Hide();
            if (endCallView != null)
            {
                endCallView.SetActive(true);
            }
            if (endPanel != null)
            {
                InterfaceManager.Instance.ShowScreen(endPanel, consultation);
            }
        }, InterfaceManager.Instance.ShowError);
    }
}
