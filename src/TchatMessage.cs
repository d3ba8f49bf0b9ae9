/*
 * Builds one chat message bubble: FeedMessage sets its text, sender line, alignment and colours by
 * whether the message is the user's own, adds a thumbnail per attachment, then sizes the text,
 * background and root rect from preferred heights. Clicking a thumbnail asks the TchatsManager
 * passed in to download and display that attachment.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Globalization;

public class TchatMessage : MonoBehaviour
{
    [SerializeField] private VerticalLayoutGroup layoutGroup;
    [SerializeField] private TMP_Text text;
    [SerializeField] private TMP_Text dateName;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Color blue;

    [SerializeField] private TMP_Text attachmentText;
    [SerializeField] private RectTransform attachmentsTransform;
    [SerializeField] private ImageDisplayer attachmentPrefab;
    [SerializeField] private RectTransform attachmentParent;

    private Message message;
    /// <summary>
    /// Stored by FeedMessage so thumbnail clicks can reach the manager; FeedMessage has to run
    /// before any click.
    /// </summary>
    private TchatsManager manager;

    public void FeedMessage(Message _message, string sender, TchatsManager _manager)
    {
        manager = _manager;
        message = _message;
        text.text = message.body;
        bool isOwn = message.IsOwn();

        // Right aligned for own messages
        dateName.alignment = isOwn ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;

        CultureInfo fr = new CultureInfo("fr");
        dateName.text = "Envoyé le " + message.sentAt.ToString("d", fr) + " à " + message.sentAt.ToString("t", fr) + " par " + sender;

        // Own messages on the right, others on the left
        layoutGroup.childAlignment = isOwn ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;

        // Background color to blue for our own messages, more transparent for our user's messages
        Color c = blue;
        // Own messages get the opaque blue, others the same hue at 5% alpha as a light tint.
        c.a = isOwn ? 1f : 0.05f;
        backgroundImage.color = c;

        // Text color to white for our own messages, blue for our user's messages
        text.color = attachmentText.color = isOwn ? Color.white : blue;

        bool thereAreAttachment = message.attachmentsList.Count > 0;
        attachmentParent.gameObject.SetActive(thereAreAttachment);

        if (thereAreAttachment)
        {
            foreach (Message.MessageAttachment attachment in message.attachmentsList)
            {
                // Each attachment gets an instance, but only those with a thumbnail display it and
                // react to clicks; the lambda captures the loop's current attachment, so each
                // click passes its own id.
                ImageDisplayer thumbnail = Instantiate(attachmentPrefab, attachmentsTransform);
                if (attachment.thumbnail != null)
                {
                    thumbnail.Display(attachment.thumbnail);
                    thumbnail.AddCallback(x => ClickedAttachment(attachment.attachmentId));
                }
            }
        }

        RectTransform textTransform = text.transform as RectTransform;
        Vector2 preferredValues = text.GetPreferredValues();
        // Width stays as laid out and only the height follows the text; the background then adds
        // the attachment row's height when attachments exist, and the root adds the date line's
        // preferred height on top.
        textTransform.sizeDelta = new Vector2(textTransform.sizeDelta.x, preferredValues.y);

        // We update background position and message's text
        Vector2 desiredBackgroundSize = textTransform.sizeDelta + new Vector2(0, thereAreAttachment ? attachmentParent.sizeDelta.y : 0);

        (backgroundImage.transform as RectTransform).sizeDelta = desiredBackgroundSize;
        (this.transform as RectTransform).sizeDelta = desiredBackgroundSize + new Vector2(0, dateName.GetPreferredValues().y);
    }

    private void ClickedAttachment(int id)
    {
        manager.DownloadAndDisplayPieceJointe(id);
    }
}
