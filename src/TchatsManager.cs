/*
 * Drives a chat screen. It fills a list of chat capsules from the TchatsLister callback, loads the
 * selected chat's messages through GalraVoRequests and renders them. Input controls are locked or
 * unlocked by the chat's open state and by who wrote the bottom message. currentTchat,
 * currentCapsule and lastMessage are the shared state that selection, sending, editing and
 * refreshing all read. A send posts the text, uploads queued attachments against the returned
 * message id, then refetches the messages; an edit follows the same path against lastMessage. On
 * mobile nothing is auto-selected, and a chosen chat's messages go to a separate screen instead of
 * being rendered here.
 */
using System;
using System.Collections.Generic;
using Proyecto26;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TchatsManager : MonoBehaviour
{
    [SerializeField] private Transform tchatCapsulesTransform;
    [SerializeField] private TchatCapsule tchatCapsulePrefab;
    [SerializeField] protected Transform tchatMessagesTransform;
    [SerializeField] protected TchatMessage tchatMessagePrefab;
    [SerializeField] protected TMP_InputField tchatInputField;
    [SerializeField] protected GameObject sendMessagePreventer;
    [SerializeField] protected GameObject closedTchatObject;
    [SerializeField] protected GameObject notPaidTchatObject;
    [SerializeField] protected Button sendMessageButton;
    [SerializeField] protected Button sendFileButton;

    /// <summary>
    /// The selected chat. It is null until FeedTchat runs and again after Reset, and most message
    /// methods dereference it unchecked, so they require a selection.
    /// </summary>
    protected TchatMetadata currentTchat;
    protected TchatCapsule currentCapsule;

    /// <summary>
    /// Switches between the desktop path, which auto-selects and renders messages in place, and the
    /// mobile path, which routes to tchatPaymentScreen or tchatScreen.
    /// </summary>
    [SerializeField] private bool isMobile;
    [SerializeField] private CustomPanel tchatScreen;
    [SerializeField] private CustomPanel tchatPaymentScreen;
    /// <summary>
    /// Bottom-most rendered message, index 0 of the fetched list. EditLastMessage and
    /// SendEditMessage act on it, so a FeedMessages call with at least one message must come first.
    /// </summary>
    private Message lastMessage;

    [SerializeField] private Transform piecesJointesTransform;
    [SerializeField] private PieceJointeHolder pieceJointeHolderPrefab;
    [SerializeField] private PieceJointeDisplayer pieceJointeDisplayer;

    /// <summary>
    /// Attachments queued for the next send. AddPieceJointe adds entries and each holder's removal
    /// callback takes them out.
    /// </summary>
    private List<PieceJointeHolder> allPieces = new List<PieceJointeHolder>();

    [SerializeField] private ScrollRect scrollRect;

    /// <summary>
    /// Set by EditLastMessage so the next SendTchatMessage edits instead of posting; every
    /// FeedMessages call clears it.
    /// </summary>
    private bool isEditing;

    protected virtual void OnEnable()
    {
        // The lister calls FeedTchatsList right away and again whenever its list changes.
        FindObjectOfType<TchatsLister>().SubscribeAndTriggerUpdatedCallback(FeedTchatsList);
    }

    protected virtual void OnDisable()
    {
        // The ?. skips the unsubscribe when no TchatsLister is found.
        FindObjectOfType<TchatsLister>()?.Unsubscribe(FeedTchatsList);
    }

    private void FeedTchatsList(List<TchatMetadata> tchats)
    {
        // An empty list clears the selection and the message view, and the loop below then builds
        // no capsules.
        if (tchats.Count == 0)
            Reset();

        // All old capsules are destroyed, and one new capsule is made for each chat on every
        // update.
        for (int i = tchatCapsulesTransform.childCount - 1; i >= 0; i--)
            Destroy(tchatCapsulesTransform.GetChild(i).gameObject);

        bool isFirstTchat = true;

        foreach (TchatMetadata t in tchats)
        {
            TchatCapsule capsule = Instantiate(tchatCapsulePrefab, tchatCapsulesTransform);
            // Each click handler captures its own chat t. On mobile, a chat that needs payment
            // opens the payment screen instead of loading messages.
            capsule.FeedCapsule(t, clickedCapsule =>
            {
                if (isMobile && t.NeedPayment)
                {
                    InterfaceManager.Instance.ShowScreen(tchatPaymentScreen, t);
                    return;
                }

                FeedTchat(clickedCapsule);
            });

            // On desktop with nothing selected yet, the first chat is opened automatically and the
            // rest of this iteration is skipped.
            if (!isMobile && isFirstTchat && currentTchat == null)
            {
                FeedTchat(capsule);
                isFirstTchat = false;
                continue;
            }

            // Matching is by animal id. currentCapsule points at the new capsule before FeedTchat,
            // so the highlight survives even when FeedTchat returns early for the same chat
            // object.
            if (!isMobile && currentTchat.animal.id == t.animal.id)
            {
                currentCapsule = capsule;
                currentCapsule.SelectFeedback();
                FeedTchat(capsule);
            }
        }
    }

    private void Reset()
    {
        // On mobile nothing is cleared and the selection is kept.
        if(isMobile)
            return;
        
        sendMessageButton.interactable = sendFileButton.interactable = tchatInputField.interactable = false;
        for (int i = tchatMessagesTransform.childCount - 1; i >= 0; i--)
            Destroy(tchatMessagesTransform.GetChild(i).gameObject);

        // Details are fed null only when a TchatDetails sits on the same object.
        GetComponent<TchatDetails>()?.FeedDetails(null);

        currentCapsule = null;
        currentTchat = null;
    }

    /// <summary>
    /// append=false replaces all rendered messages. append=true keeps the existing children and
    /// adds an instance for every message in the list after them.
    /// </summary>
    protected void FeedMessages(List<Message> tchatMessages, bool append = false)
    {
        if (!append)
        {
            for (int i = tchatMessagesTransform.childCount - 1; i >= 0; i--)
                Destroy(tchatMessagesTransform.GetChild(i).gameObject);
        }

        isEditing = false;

        // A closed chat with no expiry date (DateTime.MinValue) shows notPaidTchatObject, and a
        // closed chat with a date shows closedTchatObject. An open chat shows neither.
        bool isExpired = !currentTchat.isOpen && currentTchat.expiredAt == DateTime.MinValue;

        closedTchatObject.SetActive(!currentTchat.isOpen && !isExpired);
        
        if (notPaidTchatObject != null)
            notPaidTchatObject.SetActive(!currentTchat.isOpen && isExpired);
        
        sendMessageButton.interactable = currentTchat.isOpen;

        string clinicName = currentTchat.clinicName;
        string ownerFullName = currentTchat.owner.GetFormattedName(true);

        if (tchatMessages.Count > 0)
        {
            // The list is walked from its end down to index 0, so index 0 is instantiated last and
            // sits at the bottom.
            for (int i = tchatMessages.Count - 1; i >= 0; i--)
            {
                TchatMessage instance = Instantiate(tchatMessagePrefab, tchatMessagesTransform);
                instance.FeedMessage(tchatMessages[i], tchatMessages[i].isFromVet ? clinicName : ownerFullName, this);
            }

            // Delayed 0.1 s rather than run at once, while the new children have only just been
            // instantiated.
            Invoke(nameof(ScrollToBottom), 0.1f);

            lastMessage = tchatMessages[0];
            // If the bottom message is the user's own, and it is either the only one or in this
            // tchatId, typing and sending stay off and the preventer shows. Example: an open chat
            // whose bottom message is the user's own has its inputs off; after a reply from the
            // vet they are on. EditLastMessage is what unlocks them.
            bool ownLastMessage = tchatMessages[0].IsOwn() && (tchatMessages.Count < 2 || tchatMessages[0].tchatId == currentTchat.tchatId);
            tchatInputField.interactable = sendMessageButton.interactable = sendFileButton.interactable = !ownLastMessage && currentTchat.isOpen;
            sendMessagePreventer.SetActive(ownLastMessage && currentTchat.isOpen);
        }
        else
        {
            // With no messages, the controls just follow isOpen and the preventer is hidden.
            tchatInputField.interactable = sendMessageButton.interactable = sendFileButton.interactable = currentTchat.isOpen;
            sendMessagePreventer.SetActive(false);
        }
    }

    private void ScrollToBottom()
    {
        // In a ScrollRect's normalized vertical range, 0 is the bottom.
        scrollRect.verticalNormalizedPosition = 0f;
    }

    private void FeedTchat(TchatCapsule capsule)
    {
        // Reference comparison: clicking the chat that is already open does not refetch, except
        // on mobile, where the list hides the open chat's screen.
        if (currentTchat == capsule.data && !isMobile)
            return;

        if(currentCapsule != null)
            currentCapsule.DeselectFeedback();

        currentCapsule = capsule;
        currentCapsule.SelectFeedback();

        currentTchat = capsule.data;
        // The input is cleared so a draft does not carry over to another chat.
        GetComponent<TchatDetails>()?.FeedDetails(currentTchat);
        
        if (tchatInputField != null)
            tchatInputField.text = "";

        Debug.Log("click");
        // Each entry of "data" is parsed with Message.FromJSON. Request failures go to ShowError
        // and a missing data field goes to FailedGetField.
        GalraVoRequests.GetTchatMessages(currentTchat.animal.id, currentTchat.clinicId, (x) =>
        {
            Debug.Log(x);
            x.GetField("data", data =>
            {
                List<Message> messages = new List<Message>();
                if (data.list.Count != 0)
                {
                    foreach (JSONObject messageJson in data.list)
                    {
                        messages.Add(Message.FromJSON(messageJson));
                    }
                }

                // Desktop renders in place. Mobile wraps the messages and the chat into a payload
                // for tchatScreen.
                if (!isMobile)
                {
                    FeedMessages(messages);
                }
                else
                {
                    MobileTchatLister.MobileTchatPayload payload = new MobileTchatLister.MobileTchatPayload();
                    payload.messagesList = messages;
                    payload.currentTchat = currentTchat;
                    InterfaceManager.Instance.ShowScreen(tchatScreen, payload);
                }

                Debug.Log("bye");

            }, JSONUtilities.FailedGetField);
        }, InterfaceManager.Instance.ShowError, 0, 0);
        Debug.Log("ciao");
    }

    public void SendTchatMessage()
    {
        // Nothing is sent when the text and the attachment queue are both empty; text alone or
        // attachments alone are enough.
        if (string.IsNullOrEmpty(tchatInputField.text) && allPieces.Count == 0)
            return;

        if (isEditing)
        {
            SendEditMessage();
            return;
        }

        JSONObject payload = new JSONObject();
        payload.AddField("body", JSONUtilities.CleanEscapeEverything(tchatInputField.text));
        payload.AddField("tchatId", currentTchat.tchatId);

        // The new message id is read from data.id with int.Parse, which throws on a non-numeric
        // value, and attachments upload against it. PostMessageProcedure runs after these lookups
        // in the same success callback.
        GalraVoRequests.SendTchatMessage(payload, (x) =>
        {
            x.GetField("data", data =>
            {
                data.GetField("id", id =>
                {
                    SendPiecesJointes(int.Parse(JSONUtilities.GetCleanString(id)));
                }, JSONUtilities.FailedGetField);
            }, JSONUtilities.FailedGetField);

            PostMessageProcedure();
        }, InterfaceManager.Instance.ShowError);
    }

    public void SendEditMessage()
    {
        JSONObject payload = new JSONObject();
        // An empty edit body becomes a single space, so an edit with only attachments still sends
        // a non-empty body.
        payload.AddField("body", string.IsNullOrEmpty(tchatInputField.text) ? " " : JSONUtilities.CleanEscapeEverything(tchatInputField.text));

        // Targets lastMessage.id. Attachments are then uploaded to that same message and the view
        // is redrawn in full.
        GalraVoRequests.EditTchatMessage(lastMessage.id, payload, x =>
        {
            Debug.Log("done");
            Debug.Log(x.Text);
            SendPiecesJointes(lastMessage.id);
            PostMessageProcedure(true);
        }, InterfaceManager.Instance.ShowError);
    }
    
    private void SendPiecesJointes(int id)
    {
        // One upload per queued attachment. The requests are started and not awaited.
        foreach (PieceJointeHolder holder in allPieces)
        {
            GalraVoRequests.SendPieceJointe(id, holder.data, x =>
                {
                    Debug.Log("SUCCESS");
                    Debug.Log(x.Text);
                }, InterfaceManager.Instance.ShowError);
        }

        // Holders are deleted right after their uploads start. Counting down keeps the loop
        // correct if Delete removes the holder from allPieces through the callback set in
        // AddPieceJointe.
        for (int i = allPieces.Count - 1; i >= 0; i--)
            allPieces[i].Delete();
    }

    /// <summary>
    /// Refetches after a send (append mode) or an edit (full replace); the last request argument is
    /// 1 for a send and 0 for an edit.
    /// </summary>
    private void PostMessageProcedure(bool isEdit = false)
    {
        GalraVoRequests.GetTchatMessages(currentTchat.animal.id, currentTchat.clinicId, (x) =>
        {
            x.GetField("data", data =>
            {
                List<Message> messages = new List<Message>();
                if (data.list.Count != 0)
                {
                    foreach (JSONObject messageJson in data.list)
                    {
                        messages.Add(Message.FromJSON(messageJson));
                    }
                }

                FeedMessages(messages, !isEdit);
                // The input is cleared only once the refetch succeeds.
                tchatInputField.text = "";
            }, JSONUtilities.FailedGetField);
        }, InterfaceManager.Instance.ShowError, 0, isEdit ? 0 : 1 );
    }

    public void EditLastMessage()
    {
        // Requires lastMessage, which only a FeedMessages call with at least one message sets.
        tchatInputField.text = lastMessage.body;

        // Overrides the lock set by FeedMessages; the next send becomes an edit until FeedMessages
        // runs again.
        tchatInputField.interactable = sendMessageButton.interactable = sendFileButton.interactable = true; 
        sendMessagePreventer.SetActive(false);

        isEditing = true;
    }

    public void AddPieceJointe(string getFileName, byte[] data)
    {
        PieceJointeHolder holder = Instantiate(pieceJointeHolderPrefab, piecesJointesTransform);
        allPieces.Add(holder);
        // The holder's callback removes it from allPieces and destroys it, keeping the queue and
        // the UI in step.
        holder.Init(getFileName, data, x =>
        {
            allPieces.Remove(x);
            Destroy(x.gameObject);
        });
        // Turns the loading screen off once the attachment is queued.
        InterfaceManager.Instance.ShowLoadingScreen(false);
    }

    public void DownloadAndDisplayPieceJointe(int id)
    {
        GalraVoRequests.DownloadAttachment(id, x =>
        {
            // LoadImage resizes the 1x1 texture to the decoded image's size; the bytes must be PNG
            // or JPG to decode.
            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(x);
            pieceJointeDisplayer.Display(tex);
        }, InterfaceManager.Instance.ShowError);
    }
}
