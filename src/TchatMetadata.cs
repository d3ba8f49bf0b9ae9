/*
 * Holds one chat session's summary, built from a server JSON object by FromJSON. Required fields
 * go through GetField with the shared failure handler and are parsed as integers, floats or nested
 * objects. The four dates are parsed leniently and stay at default(DateTime) when missing or
 * unreadable. NeedPayment derives the payment state from that default.
 */
using System;

[Serializable]
public class TchatMetadata
{
    public int tchatId;
    public DateTime expiredAt;
    public DateTime closedAt;
    public DateTime openedAt;
    public DateTime completedAt;
    public Owner owner;
    public Animal animal;
    public bool hasUnreadMessages;
    public string clinicName;
    public int clinicId;
    public bool isOpen;
    public float price;
    public int nbDays;

    /// <summary>
    /// For example, JSON with no usable expiredAt leaves DateTime.MinValue, so NeedPayment is true;
    /// any parsed date makes it false.
    /// </summary>
    public bool NeedPayment => expiredAt == default(DateTime);

    public static TchatMetadata FromJSON(JSONObject jsonObject)
    {
        TchatMetadata tchatMetadata = new TchatMetadata();
        jsonObject.GetField("tchatId", tchatId => { tchatMetadata.tchatId = Int32.Parse(tchatId.GetCleanString()); },
            JSONUtilities.FailedGetField);
        // Parsed with the current culture, which InterfaceManager sets to invariant, so "12.5"
        // gives 12.5f.
        jsonObject.GetField("price", price => { tchatMetadata.price = float.Parse(price.GetCleanString()); },
            JSONUtilities.FailedGetField);
        jsonObject.GetField("nbDays", nbDays => { tchatMetadata.nbDays = Int32.Parse(nbDays.GetCleanString()); },
            JSONUtilities.FailedGetField);
        // TryParse writes default(DateTime) on failure, so a bad date leaves the field at its
        // default instead of throwing.
        jsonObject.GetField("expiredAt",
            expiredAt => { DateTime.TryParse(expiredAt.GetCleanString(), out tchatMetadata.expiredAt); });
        jsonObject.GetField("closedAt",
            closedAt => { DateTime.TryParse(closedAt.GetCleanString(), out tchatMetadata.closedAt); });
        jsonObject.GetField("openedAt",
            openedAt => { DateTime.TryParse(openedAt.GetCleanString(), out tchatMetadata.openedAt); });
        jsonObject.GetField("completedAt",
            completedAt => { DateTime.TryParse(completedAt.GetCleanString(), out tchatMetadata.completedAt); });

        jsonObject.GetField("animal", animal => { tchatMetadata.animal = Animal.FromJSONObject(animal); },
            JSONUtilities.FailedGetField);
        jsonObject.GetField("owner", owner => { tchatMetadata.owner = Owner.FromJSONObject(owner); },
            JSONUtilities.FailedGetField);
        // Clinic name and id are read from the nested clinic object.
        jsonObject.GetField("clinic", clinic =>
        {
            clinic.GetField("name",
                clinicName => { tchatMetadata.clinicName = clinicName.GetCleanString(); },
                JSONUtilities.FailedGetField);
            clinic.GetField("id",
                clinicID => { tchatMetadata.clinicId = Int32.Parse(clinicID.GetCleanString()); },
                JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);
        jsonObject.GetField("hasUnreadMessages",
            hasUnreadMessages =>
            {
                // These are integer flags: "0" is false and any other integer is true, while
                // non-integer text makes Int32.Parse throw.
                tchatMetadata.hasUnreadMessages = Int32.Parse(hasUnreadMessages.GetCleanString()) != 0;
            },
            JSONUtilities.FailedGetField);
        jsonObject.GetField("isOpen", isOpen => { tchatMetadata.isOpen = Int32.Parse(isOpen.GetCleanString()) != 0; },
            JSONUtilities.FailedGetField);
        return tchatMetadata;
    }
}
