/*
 * One row in a chat list, filled from TchatMetadata. FeedCapsule writes the names, the expiry line
 * and the status with its colour, and stores the callback that Select invokes. SelectFeedback and
 * DeselectFeedback switch the row between white on blue and blue on faint blue, using
 * InterfaceManager's shared blue. Several text fields are optional and null-checked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class TchatCapsule : MonoBehaviour
{
    [SerializeField]
    TMP_Text animalName;
    [SerializeField]
    TMP_Text ownerName;
    [SerializeField]
    GameObject newMessagesNotification;
    [SerializeField]
    private TMP_Text expirationDate;
    [SerializeField]
    private Image logo1;
    [SerializeField]
    private Image logo2;
    [SerializeField]
    private Image background;

    [SerializeField]
    private Color actif;
    [SerializeField]
    private Color needsPayment;
    [SerializeField]
    private Color expired;
    [SerializeField]
    Image pastilleNotif;
    [SerializeField]
    private TMP_Text status;
    
    public TchatMetadata data;
    System.Action<TchatCapsule> selectCallback;

    [SerializeField]
    public bool bypassVisualFeedback = false;

    Color blue;
    
    public void FeedCapsule( TchatMetadata metadata, Action<TchatCapsule> callback)
    {
        data = metadata;
        selectCallback = callback;

        if (ownerName != null)
        {
            // A civility of 1 gives "Mr" and any other value gives "Mme". The last name comes
            // before the first name.
            ownerName.text = (metadata.owner.civility == 1 ? "Mr" : "Mme") + " " + metadata.owner.lastname + " " + metadata.owner.firstname;
        }
        
        // Unlike the text fields, this object is not null-checked and must be assigned.
        newMessagesNotification.SetActive(metadata.hasUnreadMessages);

        if (animalName != null)
        {
            animalName.text = metadata.animal.name;
        }

        if (expirationDate != null)
        {
            // French culture formats "d" as a short date and "t" as a short time. The line reads
            // as pending payment, or as "Expiré le" when expiredAt is before the local time, or
            // otherwise as "Expire le".
            var culture = new System.Globalization.CultureInfo("fr");
            expirationDate.text = metadata.NeedPayment ? "En attente de règlement" : "Expir" + (metadata.expiredAt < System.DateTime.Now ? "é" : "e") + " le " + metadata.expiredAt.ToString("d", culture) + " à " + metadata.expiredAt.ToString("t", culture);
        }

        if (status != null)
        {
            // Payment status takes precedence over expiry, so an unpaid, expired chat shows "En
            // attente". pastilleNotif is used only here and must be assigned whenever status is.
            if (metadata.NeedPayment)
            {
                pastilleNotif.color = needsPayment;
                status.text = "En attente";
            } 
            else if (metadata.expiredAt < System.DateTime.Now)
            {
                pastilleNotif.color = expired;
                status.text = "Expiré";
            }
            else
            {
                pastilleNotif.color = actif;
                status.text = "Actif";
            }
        }
    }
    
    public void SelectFeedback()
    {
        // When set, this skips everything, including hiding the new-messages badge.
        if (bypassVisualFeedback == true)
        {
            return;
        }

        newMessagesNotification.SetActive(false);

        if (animalName != null)
        {
            animalName.color = Color.white;
        }
        if (ownerName != null)
        {
            ownerName.color = Color.white;
        }
        if (logo1 != null)
        {
            logo1.color = Color.white;
        }
        if (logo2 != null)
        {
            logo2.color = Color.white;
        }
        if (background != null)
        {
            background.color = InterfaceManager.Instance.blueColorGalraVo;
        }
    }

    public void DeselectFeedback()
    {        
        // The background gets the blue at 10% alpha. None of these four references is null-checked
        // here, unlike in SelectFeedback.
        Color c = InterfaceManager.Instance.blueColorGalraVo;
        c.a = 0.1f;
        animalName.color = InterfaceManager.Instance.blueColorGalraVo;
        ownerName.color = InterfaceManager.Instance.blueColorGalraVo;
        logo1.color = InterfaceManager.Instance.blueColorGalraVo;
        logo2.color = InterfaceManager.Instance.blueColorGalraVo;
        background.color = c;
    }

    /// <summary>
    /// Does nothing until FeedCapsule has supplied a callback.
    /// </summary>
    public void Select()
    {
        selectCallback?.Invoke(this);
    }
}
