/*
 * Chat view that shows a payload's messages and refreshes them when the chat list reports unread
 * messages for the current chat. ReceivedPayload stores the message list and chat metadata, writes
 * the expiry line and feeds the messages. currentTchat is assigned here but not declared here, so
 * it comes from TchatsManager. While the component is enabled, it is subscribed to the scene's
 * TchatsLister. Each update scans the reported chats, and for the one whose id matches the current
 * chat and has unread messages, it fetches that chat's messages, parses them and feeds them again.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Globalization;

public class MobileTchatLister : TchatsManager, IPayloadReceiver
{
    private List<Message> messagesList;

    public class MobileTchatPayload
    {
        public List<Message> messagesList;
        public TchatMetadata currentTchat;
    }

    [SerializeField]
    private TMP_Text expirationDate;

    protected virtual void OnEnable()
    {
        // The same CheckForUpdate delegate is removed in OnDisable, which keeps subscriptions
        // paired with enable/disable cycles.
        FindObjectOfType<TchatsLister>().SubscribeAndTriggerUpdatedCallback(CheckForUpdate);
    }

    protected virtual void OnDisable()
    {
        // FindObjectOfType returns null when no active TchatsLister exists, and the
        // null-conditional then skips unsubscribing.
        FindObjectOfType<TchatsLister>()?.Unsubscribe(CheckForUpdate);
    }

    private void CheckForUpdate(List<TchatMetadata> tchats)
    {
        foreach (var tchat in tchats)
        {
            // currentTchat.tchatId is read here, so currentTchat must already be set by
            // ReceivedPayload.
            if (tchat.tchatId == currentTchat.tchatId && tchat.hasUnreadMessages)
            {
                // Messages are requested by the chat's animal id and clinic id rather than by
                // tchatId. A request error is shown through the InterfaceManager.
                GalraVoRequests.GetTchatMessages (currentTchat.animal.id, currentTchat.clinicId,
                    delegate (JSONObject response) {
                        Debug.Log(response);
                        response.GetField("data", delegate (JSONObject data)
                            {
                            var messages = new List<Message>();

                            // An empty data list leaves messages empty, and that empty list is
                            // still passed to FeedMessages.
                            if (data.list.Count != 0)
                            {
                                foreach (JSONObject message in data.list)
                                {
                                    messages.Add(Message.FromJSON(message));
                                }
                            }

                            FeedMessages(messages, false);
                        }, JSONUtilities.FailedGetField);
                        
                    }, (error) => InterfaceManager.Instance.ShowError(error));
            }
        }
    }

    public void ReceivedPayload(object payload)
    {
        var tchatPayload = payload as MobileTchatPayload;

        messagesList = tchatPayload?.messagesList;
        currentTchat = tchatPayload?.currentTchat;
        // affiche l'expiration du tchat si le tchat est actif
        // sinon signale la date d'expiration
        expirationDate.text = (tchatPayload.currentTchat.isOpen ? "Ce tchat expirera le : " : "Ce tchat a expiré le : ") + tchatPayload.currentTchat.expiredAt.ToString(new CultureInfo("fr"));
        FeedMessages(messagesList, false);
    }
}
