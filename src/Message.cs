/*
 * Parses chat messages and their attachments from JSON and tells whether a message belongs to the
 * side running the app. Message.FromJSON reads each field and builds one MessageAttachment per
 * entry of the attachments array. IsOwn compares isFromVet with the active scene name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Message
{
    public int id;
    public int tchatId;
    public DateTime sentAt;
    public DateTime readAt;
    public bool isFromVet;
    public string body;
    public List<MessageAttachment> attachmentsList;

    public class MessageAttachment
    {
        public int attachmentId;
        public string mime;
        public Texture2D thumbnail;

        /// <summary>
        /// Thumbnails are decoded only for image MIME types; if mime is never set it stays null and
        /// StartsWith throws NullReferenceException.
        /// </summary>
        public static MessageAttachment FromJSON(JSONObject j)
        {
            MessageAttachment localMA = new MessageAttachment();

            j.GetField("attachmentId", (JSONObject attachmentId) =>
            {
                localMA.attachmentId = int.Parse(JSONUtilities.GetCleanString(attachmentId));
            }, JSONUtilities.FailedGetField);
            j.GetField("mime", (JSONObject mime) =>
            {
                localMA.mime = JSONUtilities.GetCleanString(mime);
            }, JSONUtilities.FailedGetField);
            if (localMA.mime.StartsWith("image"))
            {
                j.GetField("thumbnail", (JSONObject thumbnail) =>
                {

                    localMA.thumbnail = JSONUtilities.GetJsonAsPicture(JSONUtilities.GetCleanString(thumbnail));
                }, JSONUtilities.FailedGetField);
            }
  
            return localMA;
        }
    }

    public static Message FromJSON(JSONObject j)
    {

        Message localMsg = new Message();

        j.GetField("id", (JSONObject id) =>
        {
            localMsg.id = int.Parse(JSONUtilities.GetCleanString(id));

        }, JSONUtilities.FailedGetField);
        j.GetField("tchatId", (JSONObject tchatId) =>
        {
            localMsg.tchatId = int.Parse(JSONUtilities.GetCleanString(tchatId));
        }, JSONUtilities.FailedGetField);


        // sentAt and readAt stay at DateTime.MinValue when absent or JSON null.
        if (j.HasField("sentAt"))
        {
            j.GetField("sentAt", (JSONObject sentAt) =>
            {
                if (!sentAt.IsNull)
                {
                    localMsg.sentAt = DateTime.Parse(JSONUtilities.GetCleanString(sentAt));
                }
            }, JSONUtilities.FailedGetField);
        }
        if (j.HasField("readAt"))
        {
            j.GetField("readAt", (JSONObject readAt) =>
            {
                if (!readAt.IsNull)
                {
                    localMsg.readAt = DateTime.Parse(JSONUtilities.GetCleanString(readAt));
                }
            }, JSONUtilities.FailedGetField);
        }


        j.GetField("isFromVet", (JSONObject isFromVet) =>
        {
            // Sent as a number; any non-zero value means the vet wrote it.
            localMsg.isFromVet = int.Parse(JSONUtilities.GetCleanString(isFromVet)) != 0;
        }, JSONUtilities.FailedGetField);
        j.GetField("body", (JSONObject body) =>
        {
            // After trimming, literal backslash-r and backslash-n pairs become real line breaks,
            // so a body with a literal backslash-n between two words shows on two lines.
            localMsg.body = JSONUtilities.GetCleanString(body).Trim().Replace("\\r", "\r").Replace("\\n", "\n");
        }, JSONUtilities.FailedGetField);

        // attachmentsList is created only when the attachments field exists; otherwise it stays
        // null.
        j.GetField("attachments", (JSONObject attachments) =>
        {
            localMsg.attachmentsList = new List<MessageAttachment>();
            if(attachments.list.Count > 0)
            {
                foreach (JSONObject mA in attachments.list)
                {
                    localMsg.attachmentsList.Add(MessageAttachment.FromJSON(mA));
                }
            }
            
        }, JSONUtilities.FailedGetField);

        return localMsg;
    }

    /// <summary>
    /// In the PC scene the vet's messages are own, in the Mobile scene the owner's; any other scene
    /// returns false.
    /// </summary>
    public bool IsOwn()
    {
        if (isFromVet && SceneManager.GetActiveScene().name == "PC")
        {
            return true;
        } else if (!isFromVet && SceneManager.GetActiveScene().name == "Mobile")
        {
            return true;
        }
        return false;
    }
    
}
