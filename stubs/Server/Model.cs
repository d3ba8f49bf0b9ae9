// Stand-in for the app's REST API server: the records it keeps in memory (starting empty) and the
// JSON shapes it answers, written from what the app's parsers read (Animal, Consultation,
// Veterinary, Message, TchatMetadata, ClinicManager, OwnerManager). Ids and flags are JSON numbers,
// prices are numbers with two decimals, dates are local "yyyy-MM-ddTHH:mm:ss" strings or null.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace GalraVo.Server;

/// <summary>An HTTP 4xx answer: {"errors":{"code":status,"message":…}}.</summary>
internal sealed class ApiError : Exception
{
    public int Status { get; }
    public ApiError(int status, string message) : base(message) { Status = status; }
}

internal sealed class User { public int Id, EntityId; public string Email = "", Password = "", Role = ""; public DateTime? ResetRequestedAt; }

internal sealed class Clinic
{
    public int Id, UserId;
    public string Code = "";
    public string? Partner;
    public readonly Dictionary<string, string> Fields = new();
    public readonly Dictionary<string, decimal> Prices = new();
    public readonly Dictionary<string, string?> Labels = new();
}

internal sealed class Vet { public int Id, ClinicId; public string Firstname = "", Lastname = "", CouncilNumber = "", Photo = "", Signature = ""; public bool Deleted; }

internal sealed class Owner { public int Id, UserId; public int? ClinicId; public string Firstname = "", Lastname = "", Phone = ""; public int Civility; }

internal sealed class Pet
{
    public int Id, OwnerId;
    public string Name = "", Species = "", Breed = "", CoatColour = "", Sex = "", IsSterilized = "";
    public decimal? Weight;
    public DateTime? BirthDate;
    public string? Photo;
    public bool Deleted;
}

internal sealed class Consult
{
    public int Id, ClinicId, AnimalId, Discount;
    public int? VetId;
    public string Type = "", Token = "", Reference = "";
    public string? Label;
    public decimal Price;
    public decimal? Refund;
    public bool ByClinic;
    public DateTime CreatedAt;
    public DateTime? ScheduledAt, ConnectedAt, StartedAt, HungUpAt, FinishedAt, PaidAt, RefusedAt, CanceledAt;
    public JObject Report = new();
    public decimal Ttc => Store.Ttc(Price);
    public decimal Amount => Math.Max(0m, Ttc - Discount / 100m);
    /// <summary>An owner's paid request is shown to nobody until the billing stand-in says paid.</summary>
    public bool Listed => ByClinic || Price == 0 || PaidAt != null;
}

internal sealed class Tchat
{
    public int Id, ClinicId, AnimalId, VetId, NbDays;
    public decimal Price;
    public DateTime CreatedAt;
    public DateTime? OpenedAt, ExpiredAt, CompletedAt;
    public bool IsOpen(DateTime now) => OpenedAt != null && now < ExpiredAt;
}

internal sealed class Msg { public int Id, TchatId; public bool FromVet; public string Body = ""; public DateTime SentAt; public DateTime? ReadAt, EditedAt; public readonly List<int> Attachments = new(); }

internal sealed class Attachment { public int Id, MessageId; public byte[] Bytes = Array.Empty<byte>(); public string Mime = ""; public string? Thumbnail; }

internal sealed class Payment { public string Key = ""; public string Kind = ""; public int TargetId, UserId; public decimal Amount; public bool Paid; }

internal sealed class Store
{
    int lastId;
    /// <summary>One sequence for every record, so a clinic id is never mistaken for a user id.</summary>
    public int NewId() => ++lastId;

    public readonly Dictionary<int, User> Users = new();
    public readonly Dictionary<int, Clinic> Clinics = new();
    public readonly Dictionary<int, Vet> Vets = new();
    public readonly Dictionary<int, Owner> Owners = new();
    public readonly Dictionary<int, Pet> Animals = new();
    public readonly Dictionary<int, Consult> Consults = new();
    public readonly Dictionary<int, Tchat> Tchats = new();
    public readonly Dictionary<int, Msg> Messages = new();
    public readonly Dictionary<int, Attachment> Attachments = new();
    public readonly Dictionary<string, Payment> Payments = new();
    public readonly Dictionary<string, int> Tokens = new();

    public static readonly string[] ClinicFields = { "name", "phone", "bankName", "bankAccountName", "bankAccountIBAN", "bankAccountBIC",
        "address_1", "address_2", "zipCode", "city", "timezone", "logo", "registrationNumber" };
    public static readonly string[] PriceKeys = { "priceConsultation", "pricePostoperative", "pricePrevention", "priceUrgency", "priceTchat" };
    public static readonly string[] LabelKeys = { "labelConsultation", "labelPostoperative", "labelPrevention", "labelUrgency" };
    /// <summary>Consultation type → (price key, label key), as EditTarifs and OwnerManager pair them.</summary>
    public static readonly Dictionary<string, (string Price, string Label)> Types = new()
    {
        ["CONSLT"] = ("priceConsultation", "labelConsultation"),
        ["POSTOP"] = ("pricePostoperative", "labelPostoperative"),
        ["PREVNT"] = ("pricePrevention", "labelPrevention"),
        ["URGNCY"] = ("priceUrgency", "labelUrgency"),
    };

    /// <summary>Price with 20% tax, rounded to cents (Consultation.GetTTCPrice).</summary>
    public static decimal Ttc(decimal price) => price > 0 ? Math.Round(price * 1.2m, 2, MidpointRounding.AwayFromZero) : price;
    public static JValue Money(decimal v) => new(Math.Round(v * 1.00m, 2, MidpointRounding.AwayFromZero));
    public static JValue Date(DateTime? d) => d == null ? JValue.CreateNull() : new JValue(d.Value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));

    public User? UserByEmail(string email) => Users.Values.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
    public Owner OwnerOf(Pet a) => Owners[a.OwnerId];
    public IEnumerable<Vet> VetsOf(Clinic c) => Vets.Values.Where(v => v.ClinicId == c.Id && !v.Deleted).OrderBy(v => v.Id);

    public JObject UserJson(int userId) => new() { ["id"] = userId, ["email"] = Users[userId].Email };

    /// <summary>GET clinics/{userId}/account: what ClinicManager reads under "data".</summary>
    public JObject AccountJson(Clinic c)
    {
        var j = new JObject { ["id"] = c.Id, ["clinicCode"] = c.Code, ["partner"] = c.Partner };
        foreach (var f in ClinicFields) j[f] = c.Fields[f];
        AddPrices(j, c);
        j["user"] = UserJson(c.UserId);
        return j;
    }

    /// <summary>GET clinics/{id}/prices: what OwnerManager reads (prices as numbers, labels).</summary>
    public JObject PricesJson(Clinic c) { var j = new JObject { ["clinicId"] = c.Id, ["name"] = c.Fields["name"] }; AddPrices(j, c); return j; }

    static void AddPrices(JObject j, Clinic c)
    {
        foreach (var k in PriceKeys) j[k] = Money(c.Prices[k]);
        foreach (var k in LabelKeys) j[k] = c.Labels[k];
    }

    public JObject ClinicShort(Clinic c) => new()
    {
        ["id"] = c.Id, ["name"] = c.Fields["name"], ["phone"] = c.Fields["phone"], ["partner"] = c.Partner,
    };

    public static JObject VetJson(Vet v) => new()
    {
        ["id"] = v.Id, ["firstname"] = v.Firstname, ["lastname"] = v.Lastname, ["councilNumber"] = v.CouncilNumber,
        ["photo"] = v.Photo, ["signature"] = v.Signature,
    };

    /// <summary>
    /// Animal.FromJSONObject: weight and birthDate are left out when unknown (the parser would throw
    /// on null); without "photo" the app fetches GET animals/{id}/photo.
    /// </summary>
    public static JObject AnimalJson(Pet a, bool withPhoto)
    {
        var j = new JObject
        {
            ["id"] = a.Id, ["ownerId"] = a.OwnerId, ["name"] = a.Name, ["species"] = a.Species, ["breed"] = a.Breed,
            ["coatColour"] = a.CoatColour, ["sex"] = a.Sex, ["isSterilized"] = a.IsSterilized,
        };
        if (a.Weight != null) j["weight"] = a.Weight.Value;
        if (a.BirthDate != null) j["birthDate"] = a.BirthDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        if (withPhoto) j["photo"] = a.Photo ?? "";
        return j;
    }

    /// <summary>The owner as a consultation, a chat or GET clients carries it (Owner / Client).</summary>
    public JObject OwnerJson(Owner o) => new()
    {
        ["id"] = o.Id, ["firstname"] = o.Firstname, ["lastname"] = o.Lastname, ["phone"] = o.Phone,
        ["email"] = Users[o.UserId].Email, ["civility"] = o.Civility, ["user"] = UserJson(o.UserId),
    };

    public JArray AnimalsOf(Owner o, bool withPhoto) =>
        new(Animals.Values.Where(a => a.OwnerId == o.Id && !a.Deleted).OrderBy(a => a.Id).Select(a => AnimalJson(a, withPhoto)));

    /// <summary>GET owners/{userId}: what OwnerManager reads under "data".</summary>
    public JObject OwnerProfileJson(Owner o)
    {
        var j = OwnerJson(o);
        var clinic = o.ClinicId is int cid ? Clinics[cid] : null;
        j["clinicCode"] = clinic?.Code ?? "";
        j["clinic"] = clinic == null ? new JObject() : ClinicShort(clinic);
        j["animals"] = AnimalsOf(o, false);
        return j;
    }

    /// <summary>Consultation.FromJSONObject (ids are the keys of the list; "scheduldedAt" spelled as read).</summary>
    public JObject ConsultJson(Consult k)
    {
        var a = Animals[k.AnimalId];
        var clinic = Clinics[k.ClinicId];
        return new JObject
        {
            ["id"] = k.Id, ["type"] = k.Type, ["label"] = k.Label, ["animal"] = AnimalJson(a, false), ["owner"] = OwnerJson(OwnerOf(a)),
            ["clinic"] = ClinicShort(clinic), ["vet"] = k.VetId is int v ? VetJson(Vets[v]) : null,
            ["scheduldedAt"] = Date(k.ScheduledAt), ["connectedAt"] = Date(k.ConnectedAt), ["startedAt"] = Date(k.StartedAt),
            ["hungUpAt"] = Date(k.HungUpAt), ["finishedAt"] = Date(k.FinishedAt), ["refusedAt"] = Date(k.RefusedAt),
            ["canceledAt"] = Date(k.CanceledAt), ["paymentPaidAt"] = Date(k.PaidAt), ["createdAt"] = Date(k.CreatedAt),
            ["price"] = Money(k.Price), ["priceTTC"] = Money(k.Ttc), ["discount"] = k.Discount, ["paymentAmount"] = Money(k.Amount),
            ["paymentRefundAmount"] = k.Refund is decimal r ? Money(r) : null,
            ["requestedByClinic"] = k.ByClinic ? 1 : 0, ["token"] = k.Token, ["reference"] = k.Reference,
        };
    }

    /// <summary>TchatMetadata.FromJSON; flags are numbers, the unread flag is seen from the caller's side.</summary>
    public JObject MetadataJson(Tchat t, bool callerIsClinic, DateTime now)
    {
        var a = Animals[t.AnimalId];
        bool unread = MessagesOfPair(t.AnimalId, t.ClinicId).Any(m => m.FromVet != callerIsClinic && m.ReadAt == null);
        return new JObject
        {
            ["tchatId"] = t.Id, ["price"] = Money(t.Price), ["priceTTC"] = Money(Ttc(t.Price)), ["nbDays"] = t.NbDays,
            ["createdAt"] = Date(t.CreatedAt), ["openedAt"] = Date(t.OpenedAt), ["expiredAt"] = Date(t.ExpiredAt),
            ["closedAt"] = Date(t.OpenedAt != null && now >= t.ExpiredAt ? t.ExpiredAt : null), ["completedAt"] = Date(t.CompletedAt),
            ["isOpen"] = t.IsOpen(now) ? 1 : 0, ["hasUnreadMessages"] = unread ? 1 : 0,
            ["animal"] = AnimalJson(a, false), ["owner"] = OwnerJson(OwnerOf(a)), ["clinic"] = ClinicShort(Clinics[t.ClinicId]),
            ["vet"] = VetJson(Vets[t.VetId]),
        };
    }

    public IEnumerable<Msg> MessagesOfPair(int animalId, int clinicId)
    {
        var ids = Tchats.Values.Where(t => t.AnimalId == animalId && t.ClinicId == clinicId).Select(t => t.Id).ToHashSet();
        return Messages.Values.Where(m => ids.Contains(m.TchatId));
    }

    /// <summary>Message.FromJSON: isFromVet is 0/1, attachments always present (maybe empty).</summary>
    public JObject MessageJson(Msg m) => new()
    {
        ["id"] = m.Id, ["tchatId"] = m.TchatId, ["isFromVet"] = m.FromVet ? 1 : 0, ["body"] = m.Body,
        ["sentAt"] = Date(m.SentAt), ["readAt"] = Date(m.ReadAt), ["editedAt"] = Date(m.EditedAt),
        ["attachments"] = new JArray(m.Attachments.Select(id => AttachmentJson(Attachments[id]))),
    };

    public static JObject AttachmentJson(Attachment a)
    {
        var j = new JObject { ["attachmentId"] = a.Id, ["messageId"] = a.MessageId, ["mime"] = a.Mime, ["size"] = a.Bytes.Length };
        if (a.Thumbnail != null) j["thumbnail"] = a.Thumbnail;
        return j;
    }
}
