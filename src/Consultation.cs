/*
 * Data model for a consultation, built from server JSON by FromJSONObject and queried for its
 * tax-inclusive price and payment state. Parsing fills each field through callbacks, sending
 * missing required fields to one handler and missing optional fields to another. It then derives
 * the status from whichever timestamps were set. Dates that are absent or cannot be parsed stay at
 * DateTime.MinValue, which the status and payment checks read as not set.
 */
using System;
using System.Globalization;
using UnityEngine;

// Data Model
[Serializable]
public class Consultation
{
    /// <summary>
    /// FromJSONObject picks the latest stage whose date is set. With startedAt and finishedAt both
    /// set, the status is FINISHED; with no dates it is REQUESTED.
    /// </summary>
    public enum STATUS
    {
        REQUESTED,
        SCHEDULED,
        STARTED,
        HANGED,
        FINISHED
    }

    public enum PAYMENT_STATUS
    {
        FREE,
        PAID,
        PENDING
    }

    /// <summary>
    /// Not read from the JSON; the caller passes it in.
    /// </summary>
    public int id;
    public string type;
    public Animal animal;
    /// <summary>
    /// DateTime.MinValue means the date was missing or could not be parsed.
    /// </summary>
    public DateTime scheduledAt;
    public DateTime startedAt;
    public DateTime hungUpAt;
    public DateTime finishedAt;
    public DateTime paymentPaidAt;
    public string vetFirstname;
    public string vetLastname;
    public string clinicName;
    public Veterinary veterinary;
    public Owner owner;
    /// <summary>
    /// Price before tax; GetTTCPrice adds the tax.
    /// </summary>
    public float price;
    /// <summary>
    /// Amount charged after the discount, set by CompteRenduManager.FinishCall when the call ends.
    /// </summary>
    public float paymentAmount;
    public float refundAmount;
    public string token;
    public string reference;
    public bool requestedByClinic;
    public STATUS status;
    public string label;

    public static Consultation FromJSONObject(JSONObject consult, int id)
    {
        Consultation consultation = new Consultation();
        consultation.id = id;
        consult.GetField("type", (JSONObject type) =>
        {
            consultation.type = JSONUtilities.GetCleanString(type);
        }, JSONUtilities.FailedGetField);
        consult.GetField("animal", (JSONObject animal) =>
        {
            consultation.animal = Animal.FromJSONObject(animal);
        }, JSONUtilities.FailedGetField);
        // The key is scheduldedAt. The vet block is read only when this date parses, so a
        // consultation without a valid scheduled date has no veterinary or vet names.
        consult.GetField("scheduldedAt", (JSONObject date) =>
        {
            if (DateTime.TryParse(JSONUtilities.GetCleanString(date), out consultation.scheduledAt))
            {
                consult.GetField("vet", (JSONObject vet) =>
                {
                    consultation.veterinary = Veterinary.FromJSONObject(vet);
                    vet.GetField("firstname", (JSONObject firstname) =>
                    {
                        consultation.vetFirstname = JSONUtilities.GetCleanString(firstname);
                    }, JSONUtilities.FailedGetField);
                    vet.GetField("lastname", (JSONObject lastname) =>
                    {
                        consultation.vetLastname = JSONUtilities.GetCleanString(lastname);
                    }, JSONUtilities.FailedGetField);
                }, JSONUtilities.FailedGetField);
            }
        }, JSONUtilities.FailedGetField);
        consult.GetField("startedAt", (JSONObject startedAt) =>
        {
            // TryParse leaves MinValue on failure, so a bad date reads as a stage not reached.
            DateTime.TryParse(JSONUtilities.GetCleanString(startedAt), out consultation.startedAt);
        }, JSONUtilities.FailedOptionalField);
        consult.GetField("hungUpAt", (JSONObject hungUpAt) =>
        {
            DateTime.TryParse(JSONUtilities.GetCleanString(hungUpAt), out consultation.hungUpAt);
        }, JSONUtilities.FailedOptionalField);
        consult.GetField("finishedAt", (JSONObject finishedAt) =>
        {
            DateTime.TryParse(JSONUtilities.GetCleanString(finishedAt), out consultation.finishedAt);
        }, JSONUtilities.FailedOptionalField);
        consult.GetField("paymentPaidAt", (JSONObject paymentPaidAt) =>
        {
            DateTime.TryParse(JSONUtilities.GetCleanString(paymentPaidAt), out consultation.paymentPaidAt);
        }, JSONUtilities.FailedOptionalField);

        //Compute status
        if (consultation.finishedAt > DateTime.MinValue)
        {
            consultation.status = STATUS.FINISHED;
        }
        else if (consultation.hungUpAt > DateTime.MinValue)
        {
            consultation.status = STATUS.HANGED;
        }
        else if (consultation.startedAt > DateTime.MinValue)
        {
            consultation.status = STATUS.STARTED;
        }
        else if (consultation.scheduledAt > DateTime.MinValue)
        {
            consultation.status = STATUS.SCHEDULED;
        }
        else
        {
            consultation.status = STATUS.REQUESTED;
        }

        consult.GetField("owner", (JSONObject owner) =>
        {
            consultation.owner = Owner.FromJSONObject(owner);
        }, JSONUtilities.FailedGetField);
        consult.GetField("price", (JSONObject price) =>
        {
            // A JSON null price counts as free. Any other value must parse with a dot decimal
            // separator, or float.Parse throws.
            if (!price.IsNull)
            {
                consultation.price = float.Parse(JSONUtilities.GetCleanString(price), CultureInfo.InvariantCulture);
            }
            else
            {
                Debug.Log("consult price = 0f");
                consultation.price = 0f;
            }
        }, JSONUtilities.FailedGetField);
        Debug.Log("Price ok");
        consult.GetField("clinic", (JSONObject clinic) =>
        {
            clinic.GetField("name", (JSONObject clinicName) =>
            {
                consultation.clinicName = JSONUtilities.GetCleanString(clinicName);
            }, JSONUtilities.FailedGetField);
        }, JSONUtilities.FailedGetField);
        Debug.Log("Clinic ok");
        consult.GetField("token", (JSONObject token) =>
        {
            consultation.token = JSONUtilities.GetCleanString(token);
        }, JSONUtilities.FailedOptionalField);
        Debug.Log("Token ok");
        // The refund is read only when the field is present and numeric; otherwise refundAmount
        // stays 0.
        if (consult.HasField("paymentRefundAmount"))
        {
            consult.GetField("paymentRefundAmount", (JSONObject refund) =>
            {
                if (float.TryParse(JSONUtilities.GetCleanString(refund), NumberStyles.Float, CultureInfo.InvariantCulture, out float res))
                {
                    consultation.refundAmount = res;
                }
            }, JSONUtilities.FailedOptionalField);
        }

        Debug.Log("Payment Refund ok");
        consult.GetField("reference", (JSONObject reference) =>
        {
            consultation.reference = JSONUtilities.GetCleanString(reference);
        }, JSONUtilities.FailedOptionalField);
        consult.GetField("requestedByClinic", (JSONObject requested_by_clinic) =>
        {
            // Only the integer 1 means true, and a non-integer value makes int.Parse throw.
            consultation.requestedByClinic = int.Parse(JSONUtilities.GetCleanString(requested_by_clinic)) == 1;
        }, JSONUtilities.FailedGetField);
        Debug.Log("Reference ok");
        consult.GetField("label", (JSONObject label) =>
        {
            consultation.label = JSONUtilities.GetCleanString(label);
        }, JSONUtilities.FailedGetField);
        return consultation;
    }

    /// <summary>
    /// Adds 20% tax and rounds to cents: 19.99 gives 23.988, stored as 23.99. Zero or negative
    /// values are returned unchanged.
    /// </summary>
    public static float GetTTCPrice(float value)
    {
        if (value > 0)
        {
            value = value * 1.2f;
            // Math.Round with no mode rounds an exact midpoint to the even neighbour.
            value = (float)Math.Round(value * 100.0f) / 100.0f;
        }

        return value;
    }

    public float GetTTCPrice()
    {
        return GetTTCPrice(price);
    }

    public string GetFormattedPrice()
    {
        // Two decimals, using the current culture's separator, followed by a euro sign; 24 gives
        // 24.00€ under the invariant culture.
        return string.Format("{0:0.00}", GetTTCPrice()) + "€";
    }

    // Status for payment
    public PAYMENT_STATUS GetPaymentStatus()
    {
        // A free consultation takes priority. A clinic-requested consultation without a payment
        // date is pending. All others count as paid, including any not requested by the clinic.
        if (price == 0)
        {
            return PAYMENT_STATUS.FREE;
        }
        else if (requestedByClinic && paymentPaidAt == DateTime.MinValue)
        {
            return PAYMENT_STATUS.PENDING;
        }
        else
        {
            return PAYMENT_STATUS.PAID;
        }
    }
}
