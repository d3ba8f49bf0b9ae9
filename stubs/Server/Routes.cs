// Stand-in for the app's REST API server: the routes under /api/, each computed from the stored
// state. Written from the calls in src/GalraVoRequests.cs and src/OwnerRequests.cs and from what
// their callers read. Clinics and owners are addressed by their user id in clinics/{userId}/… and
// owners/{userId}; every other id is the record's own id.
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalraVo.Server;

public sealed partial class ApiServer
{
    /// <summary>
    /// Registers verb and path-template routes that map each request to a handler, and each handler
    /// reads the JSON body through the shared field readers, which trim, parse and reject bad input
    /// by throwing ApiError with an HTTP status. Handlers take path ids by position from the call
    /// and resolve them through the access helpers, which look the record up first (404 when absent
    /// or deleted) and only then compare it with the caller's role and EntityId (403). State lives
    /// in the in-memory store's dictionaries, which handlers change in place before answering with
    /// JSON or PDF bytes.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    void AddRoutes()
    {
        On("POST", "auth/login", Login, auth: false);
        On("POST", "auth/logout", Logout);
        On("POST", "auth/resetPassword", ResetPassword, auth: false);
        On("POST", "clinics", SignUpClinic, auth: false);
        On("POST", "owners", SignUpOwner, auth: false);
        On("GET", "partners", _ => Json(new JArray(Partners.Select(p => new JObject { ["code"] = p.Key, ["name"] = p.Value }))), auth: false);

        On("GET", "clinics/{userId}/account", c => Json(store.AccountJson(ClinicOfUser(c, c[0]))));
        On("PATCH", "clinics/{userId}", EditClinic);
        On("GET", "clinics/{id}/prices", GetPrices);
        On("GET", "clinics/{userId}/vets", c => Json(new JArray(store.VetsOf(ClinicOfUser(c, c[0])).Select(Store.VetJson))));
        On("POST", "vets", AddVet);
        On("PATCH", "vets/{id}", EditVet);
        On("DELETE", "vets/{id}", c => { var v = VetOf(CallerClinic(c), c[0]); v.Deleted = true; return Json(Store.VetJson(v)); });
        On("GET", "clients", GetClients);
        On("PATCH", "users/{id}/password", ChangePassword);

        On("GET", "owners/{userId}", c => Json(store.OwnerProfileJson(OwnerOfUser(c, c[0]))));
        On("PATCH", "owners/{userId}", EditOwner);
        On("POST", "animals", AddAnimal);
        On("GET", "animals/{id}", c => Json(Store.AnimalJson(AnimalFor(c, c[0]), true)));
        On("PATCH", "animals/{id}", c => { var a = OwnAnimal(c, c[0]); ApplyAnimal(a, c.Data); return Json(Store.AnimalJson(a, false)); });
        On("DELETE", "animals/{id}", c => { var a = OwnAnimal(c, c[0]); a.Deleted = true; return Json(Store.AnimalJson(a, false)); });
        On("GET", "animals/{id}/photo", c => { var a = AnimalFor(c, c[0]); return Json(new JObject { ["id"] = a.Id, ["photo"] = a.Photo }); });

        On("GET", "consultations", ListConsultations);
        On("POST", "consultations", RequestConsultation);
        On("POST", "consultations/myself", BookConsultation);
        On("PATCH", "consultations/{id}", AssignConsultation);
        On("DELETE", "consultations/{id}", CancelConsultation);
        On("GET", "consultations/{id}/newPayment", ConsultationPayment);

        On("PATCH", "live/connect/{id}", c => Live(c, k => k.ConnectedAt ??= Clock()));
        On("PATCH", "live/call/{id}", c => Live(c, k => k.StartedAt ??= Clock()));
        On("PATCH", "live/hangup/{id}", c => Live(c, k => k.HungUpAt = Clock()));
        On("PATCH", "live/finish/{id}", FinishConsultation);
        On("POST", "live/reportPreview/{id}", c => Pdf(Documents.Report(store, ClinicConsult(c, c[0]), c.Data)));
        On("POST", "live/prescriptionPreview/{id}", c => Pdf(Documents.Prescription(store, ClinicConsult(c, c[0]), c.Data)));
        On("GET", "reports/{id}", c => Pdf(Documents.Report(store, FinishedConsult(c), null)));
        On("GET", "prescriptions/{id}", c => Pdf(Documents.Prescription(store, FinishedConsult(c), null)));
        On("GET", "invoices/{id}", c => Pdf(Documents.Invoice(store, FinishedConsult(c))));

        On("POST", "talks/tchats", CreateTchat);
        On("GET", "talks/metadata", TchatsMetadata);
        On("GET", "talks/{animalId}/{clinicId}", TchatMessages);
        On("POST", "talks/messages", SendMessage);
        On("PATCH", "talks/messages/{id}", EditMessage);
        On("POST", "talks/messages/{id}/attachments", AddAttachment);
        On("GET", "talks/attachments/{id}", GetAttachment);
        On("DELETE", "talks/{animalId}/{clinicId}", DeleteConversation);
        On("GET", "talks/tchats/{id}/payment", TchatPayment);
    }

    // ---------------------------------------------------------------- field readers

    static string? Str(JObject d, string k) => d[k] is JToken t && t.Type != JTokenType.Null
        ? (t.Type == JTokenType.String ? (string)t! : t.ToString(Formatting.None)) : null;

    static string Need(JObject d, string k) =>
        Str(d, k) is string s && s.Trim().Length > 0 ? s.Trim() : throw new ApiError(400, $"Champ requis : {k}");

    static decimal? Dec(JObject d, string k)
    {
        var s = Str(d, k)?.Trim();
        if (string.IsNullOrEmpty(s)) return null;
        if (decimal.TryParse(s.Replace(',', '.'), NumberStyles.Float, Inv, out var v)) return v;
        throw new ApiError(400, $"Valeur non valide pour {k}");
    }

    static int? Int(JObject d, string k) => Dec(d, k) is decimal v
        ? (v == Math.Floor(v) && Math.Abs(v) < int.MaxValue ? (int)v : throw new ApiError(400, $"Entier attendu pour {k}")) : null;

    static decimal Price(JObject d, string k) =>
        Dec(d, k) is decimal v ? (v >= 0 ? Math.Round(v, 2, MidpointRounding.AwayFromZero) : throw new ApiError(400, $"Prix négatif : {k}")) : 0m;

    /// <summary>"yyyy-MM-ddTHH:mm:sszzz" (a '+' that arrived as a space is mended) or a plain local date.</summary>
    static DateTime ParseDate(string? s, string field)
    {
        s = Regex.Replace((s ?? "").Trim(), @" (\d\d:?\d\d)$", "+$1");
        if (DateTimeOffset.TryParse(s, Inv, DateTimeStyles.AssumeLocal, out var dto)) return dto.LocalDateTime;
        if (s.Length >= 19 && DateTime.TryParse(s[..19], Inv, DateTimeStyles.None, out var dt)) return dt;   // offset out of range (year 1)
        if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out dt)) return dt;
        throw new ApiError(400, $"Date non valide pour {field}");
    }

    static void CheckPassword(string pw)
    {
        if (pw.Length < 8 || !pw.Any(char.IsDigit))
            throw new ApiError(400, "Le mot de passe doit faire au moins 8 caractères dont un chiffre");
    }

    static string Email(JObject d)
    {
        var e = Need(d, "email");
        return Regex.IsMatch(e, @"^[^@\s]+@[^@\s]+$") ? e : throw new ApiError(400, "Adresse email non valide");
    }

    void CheckFreeEmail(string email, User? self = null)
    {
        var other = store.UserByEmail(email);
        if (other != null && other != self) throw new ApiError(409, "Cette adresse email est déjà utilisée");
    }

    string? PartnerCode(string? p) => string.IsNullOrWhiteSpace(p) ? null
        : Partners.Keys.FirstOrDefault(k => k.Equals(p.Trim(), StringComparison.OrdinalIgnoreCase)) ?? throw new ApiError(400, "Partenaire inconnu");

    // ---------------------------------------------------------------- who may see what

    Clinic CallerClinic(Call c) => c.Me.Role == "clinic" ? store.Clinics[c.Me.EntityId] : throw new ApiError(403, "Réservé aux cliniques");
    Owner CallerOwner(Call c) => c.Me.Role == "owner" ? store.Owners[c.Me.EntityId] : throw new ApiError(403, "Réservé aux propriétaires");

    Clinic ClinicOfUser(Call c, int userId)
    {
        if (!store.Users.TryGetValue(userId, out var u) || u.Role != "clinic") throw new ApiError(404, "Clinique introuvable");
        return u == c.Me ? store.Clinics[u.EntityId] : throw new ApiError(403, "Accès refusé");
    }

    Owner OwnerOfUser(Call c, int userId)
    {
        if (!store.Users.TryGetValue(userId, out var u) || u.Role != "owner") throw new ApiError(404, "Propriétaire introuvable");
        return u == c.Me ? store.Owners[u.EntityId] : throw new ApiError(403, "Accès refusé");
    }

    Vet VetOf(Clinic clinic, int id) =>
        store.Vets.TryGetValue(id, out var v) && v.ClinicId == clinic.Id && !v.Deleted ? v : throw new ApiError(404, "Vétérinaire introuvable");

    /// <summary>An animal its owner, or the owner's clinic, may see.</summary>
    Pet AnimalFor(Call c, int id)
    {
        if (!store.Animals.TryGetValue(id, out var a) || a.Deleted) throw new ApiError(404, "Animal introuvable");
        var owner = store.OwnerOf(a);
        bool mine = c.Me.Role == "owner" ? owner.Id == c.Me.EntityId : owner.ClinicId == c.Me.EntityId;
        return mine ? a : throw new ApiError(403, "Accès refusé");
    }

    Pet OwnAnimal(Call c, int id) { CallerOwner(c); return AnimalFor(c, id); }

    Consult ConsultFor(Call c, int id, bool evenUnlisted = false)
    {
        if (!store.Consults.TryGetValue(id, out var k) || (!k.Listed && !evenUnlisted)) throw new ApiError(404, "Consultation introuvable");
        bool mine = c.Me.Role == "clinic" ? k.ClinicId == c.Me.EntityId : store.Animals[k.AnimalId].OwnerId == c.Me.EntityId;
        return mine ? k : throw new ApiError(403, "Accès refusé");
    }

    Consult ClinicConsult(Call c, int id) { CallerClinic(c); return ConsultFor(c, id); }

    Consult FinishedConsult(Call c) =>
        ConsultFor(c, c[0]) is { FinishedAt: not null } k ? k : throw new ApiError(404, "Document disponible à la fin de la consultation");

    Tchat TchatFor(Call c, int id)
    {
        if (!store.Tchats.TryGetValue(id, out var t)) throw new ApiError(404, "Tchat introuvable");
        bool mine = c.Me.Role == "clinic" ? t.ClinicId == c.Me.EntityId : store.Animals[t.AnimalId].OwnerId == c.Me.EntityId;
        return mine ? t : throw new ApiError(403, "Accès refusé");
    }

    // ---------------------------------------------------------------- auth and sign-ups

    Reply Login(Call c)
    {
        var d = c.Data;
        var u = store.UserByEmail(Need(d, "email"));
        if (u == null || u.Password != Need(d, "password")) throw new ApiError(401, "Email ou mot de passe incorrect");
        var body = new JObject { ["id"] = u.Id, ["role"] = u.Role, ["email"] = u.Email, [u.Role + "Id"] = u.EntityId };
        return Json(body) with { Authorization = NewSession(u) };
    }

    Reply Logout(Call c)
    {
        foreach (var t in store.Tokens.Where(p => p.Value == c.Me.Id).Select(p => p.Key).ToList()) store.Tokens.Remove(t);
        return Json(new JObject { ["id"] = c.Me.Id });
    }

    Reply ResetPassword(Call c)
    {
        var u = store.UserByEmail(Need(c.Data, "email")) ?? throw new ApiError(404, "Aucun compte avec cette adresse email");
        u.ResetRequestedAt = Clock();
        return Json(new JObject { ["email"] = u.Email, ["requestedAt"] = Store.Date(u.ResetRequestedAt) });
    }

    User NewUser(JObject d, string role)
    {
        var email = Email(d);
        var pw = Need(d, "password");
        CheckPassword(pw);
        CheckFreeEmail(email);
        var u = new User { Id = store.NewId(), Email = email, Password = pw, Role = role };
        store.Users[u.Id] = u;
        return u;
    }

    Reply SignUpClinic(Call c)
    {
        var d = c.Data;
        Need(d, "name");
        var partner = PartnerCode(Str(d, "partner"));
        var u = NewUser(d, "clinic");
        var clinic = new Clinic { Id = store.NewId(), UserId = u.Id, Partner = partner, Code = NewClinicCode() };
        u.EntityId = clinic.Id;
        foreach (var f in Store.ClinicFields) clinic.Fields[f] = Str(d, f)?.Trim() ?? (f == "timezone" ? "Europe/Paris" : "");
        foreach (var k in Store.PriceKeys) clinic.Prices[k] = Price(d, k);
        foreach (var k in Store.LabelKeys) clinic.Labels[k] = Label(d, k);
        store.Clinics[clinic.Id] = clinic;
        return Json(store.AccountJson(clinic), 201);
    }

    string NewClinicCode()
    {
        const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        string code;
        do code = new string(Enumerable.Range(0, 6).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
        while (store.Clinics.Values.Any(k => k.Code == code));
        return code;
    }

    static string? Label(JObject d, string k)
    {
        var s = Str(d, k)?.Trim();
        if (string.IsNullOrEmpty(s)) return null;
        return s.Length <= 20 ? s : throw new ApiError(400, "Un intitulé fait de 1 à 20 caractères");
    }

    Clinic ClinicByCode(string code) =>
        store.Clinics.Values.FirstOrDefault(k => k.Code.Equals(code.Trim(), StringComparison.OrdinalIgnoreCase)) ?? throw new ApiError(404, "Code clinique inconnu");

    Reply SignUpOwner(Call c)
    {
        var d = c.Data;
        Need(d, "firstname"); Need(d, "lastname");
        var code = Str(d, "clinicCode");
        var clinic = string.IsNullOrWhiteSpace(code) ? null : ClinicByCode(code);
        var u = NewUser(d, "owner");
        var o = new Owner { Id = store.NewId(), UserId = u.Id, ClinicId = clinic?.Id };
        u.EntityId = o.Id;
        ApplyOwner(o, d);
        store.Owners[o.Id] = o;
        return Json(store.OwnerProfileJson(o), 201);
    }

    static void ApplyOwner(Owner o, JObject d)
    {
        if (d.ContainsKey("firstname")) o.Firstname = Need(d, "firstname");
        if (d.ContainsKey("lastname")) o.Lastname = Need(d, "lastname");
        if (d.ContainsKey("phone")) o.Phone = Str(d, "phone")?.Trim() ?? "";
        if (Int(d, "civility") is int civ) o.Civility = civ;
    }

    // ---------------------------------------------------------------- clinic

    Reply EditClinic(Call c)
    {
        var clinic = ClinicOfUser(c, c[0]);
        var d = c.Data;
        var pw = Str(d, "password") ?? throw new ApiError(400, "Mot de passe requis");
        if (pw != c.Me.Password) throw new ApiError(403, "Mot de passe incorrect");
        if (d.ContainsKey("email")) { var e = Email(d); CheckFreeEmail(e, c.Me); c.Me.Email = e; }
        if (d.ContainsKey("partner")) clinic.Partner = PartnerCode(Str(d, "partner"));
        foreach (var f in Store.ClinicFields.Where(d.ContainsKey))
            clinic.Fields[f] = f == "name" ? Need(d, f) : Str(d, f)?.Trim() ?? "";
        foreach (var k in Store.PriceKeys.Where(d.ContainsKey)) clinic.Prices[k] = Price(d, k);
        foreach (var k in Store.LabelKeys.Where(d.ContainsKey)) clinic.Labels[k] = Label(d, k);
        return Json(store.AccountJson(clinic));
    }

    Reply GetPrices(Call c)
    {
        if (!store.Clinics.TryGetValue(c[0], out var clinic)) throw new ApiError(404, "Clinique introuvable");
        bool mine = c.Me.Role == "clinic" ? clinic.Id == c.Me.EntityId : store.Owners[c.Me.EntityId].ClinicId == clinic.Id;
        return mine ? Json(store.PricesJson(clinic)) : throw new ApiError(403, "Accès refusé");
    }

    Reply AddVet(Call c)
    {
        var clinic = CallerClinic(c);
        var v = new Vet { Id = store.NewId(), ClinicId = clinic.Id };
        ApplyVet(v, c.Data, true);
        store.Vets[v.Id] = v;
        return Json(Store.VetJson(v), 201);
    }

    Reply EditVet(Call c)
    {
        var v = VetOf(CallerClinic(c), c[0]);
        ApplyVet(v, c.Data, false);
        return Json(Store.VetJson(v));
    }

    static void ApplyVet(Vet v, JObject d, bool create)
    {
        if (create || d.ContainsKey("firstname")) v.Firstname = Need(d, "firstname");
        if (create || d.ContainsKey("lastname")) v.Lastname = Need(d, "lastname");
        if (d.ContainsKey("councilNumber")) v.CouncilNumber = Str(d, "councilNumber")?.Trim() ?? "";
        if (d.ContainsKey("photo")) v.Photo = Str(d, "photo") ?? "";
        if (d.ContainsKey("signature")) v.Signature = Str(d, "signature") ?? "";
    }

    static readonly string[] OwnerFilterKeys = { "firstname", "lastname", "phone", "email", "civility" };
    static readonly Dictionary<string, string> AnimalFilterKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["name"] = "name", ["species"] = "species", ["breed"] = "breed",
        ["coatColour"] = "coatColour", ["sex"] = "sex",
    };

    /// <summary>GET clients[?field=value…]: the clinic's owners keyed by id, each with its animals.</summary>
    Reply GetClients(Call c)
    {
        var clinic = CallerClinic(c);
        var filters = c.Query.Where(q => q.Value.Trim().Length > 0).ToList();
        static string Norm(string s) => s.Replace("+33-", "0").Replace(" ", "");
        static bool Has(string? field, string value) => (field ?? "").Contains(value.Trim(), StringComparison.OrdinalIgnoreCase)
            || Norm(field ?? "").Contains(Norm(value.Trim()), StringComparison.OrdinalIgnoreCase);
        var result = new JObject();
        foreach (var o in store.Owners.Values.Where(o => o.ClinicId == clinic.Id).OrderBy(o => o.Id))
        {
            var json = store.OwnerJson(o);
            if (!filters.Where(f => OwnerFilterKeys.Contains(f.Key, StringComparer.OrdinalIgnoreCase))
                    .All(f => Has(json[OwnerFilterKeys.First(k => k.Equals(f.Key, StringComparison.OrdinalIgnoreCase))]!.ToString(), f.Value)))
                continue;
            var animalFilters = filters.Where(f => AnimalFilterKeys.ContainsKey(f.Key)).ToList();
            var animals = store.AnimalsOf(o, false).Cast<JObject>()
                .Where(a => animalFilters.All(f => Has(a[AnimalFilterKeys[f.Key]]?.ToString(), f.Value))).ToList();
            if (animalFilters.Count > 0 && animals.Count == 0) continue;
            json["animals"] = new JArray(animals);
            result[o.Id.ToString(Inv)] = json;
        }
        return Json(result);
    }

    Reply ChangePassword(Call c)
    {
        if (c[0] != c.Me.Id) throw new ApiError(403, "Accès refusé");
        var d = c.Data;
        if (Need(d, "oldPassword") != c.Me.Password) throw new ApiError(403, "Ancien mot de passe incorrect");
        var pw = Need(d, "newPassword");
        CheckPassword(pw);
        c.Me.Password = pw;
        return Json(store.UserJson(c.Me.Id));
    }

    // ---------------------------------------------------------------- owners and animals

    Reply EditOwner(Call c)
    {
        var o = OwnerOfUser(c, c[0]);
        var d = c.Data;
        if (d.ContainsKey("email") && !Email(d).Equals(c.Me.Email, StringComparison.OrdinalIgnoreCase))
        {
            var pw = Str(d, "password") ?? throw new ApiError(400, "Mot de passe requis pour changer d'adresse email");
            if (pw != c.Me.Password) throw new ApiError(403, "Mot de passe incorrect");
            CheckFreeEmail(Email(d), c.Me);
            c.Me.Email = Email(d);
        }
        if (!string.IsNullOrWhiteSpace(Str(d, "clinicCode"))) o.ClinicId = ClinicByCode(Str(d, "clinicCode")!).Id;
        ApplyOwner(o, d);
        return Json(store.OwnerProfileJson(o));
    }

    Reply AddAnimal(Call c)
    {
        var o = CallerOwner(c);
        var a = new Pet { Id = store.NewId(), OwnerId = o.Id };
        Need(c.Data, "name");
        ApplyAnimal(a, c.Data);
        store.Animals[a.Id] = a;
        return Json(Store.AnimalJson(a, false), 201);
    }

    /// <summary>
    /// Takes the fields Animal.GetDictionary names (kilos/grammes, mois/annee) as well as weight and
    /// birthDate; sex and isSterilized are kept as the "1"/"0" strings the app compares.
    /// </summary>
    static void ApplyAnimal(Pet a, JObject d)
    {
        static string Flag(string? s) => s?.Trim().ToLowerInvariant() switch { "true" => "1", "false" => "0", null => "", var v => v };
        if (d.ContainsKey("name")) a.Name = Need(d, "name");
        if (d.ContainsKey("species")) a.Species = (Str(d, "species") ?? "").Trim().ToUpperInvariant();
        if (d.ContainsKey("breed")) a.Breed = Str(d, "breed")?.Trim() ?? "";
        if (d.ContainsKey("coatColour")) a.CoatColour = Str(d, "coatColour")?.Trim() ?? "";
        if (d.ContainsKey("sex")) a.Sex = Flag(Str(d, "sex"));
        if (d.ContainsKey("isSterilized")) a.IsSterilized = Flag(Str(d, "isSterilized"));
        if (d.ContainsKey("photo")) a.Photo = string.IsNullOrEmpty(Str(d, "photo")) ? null : Str(d, "photo");
        if (Dec(d, "weight") is decimal w) a.Weight = w;
        else if (d.ContainsKey("kilos") || d.ContainsKey("grammes"))
        {
            decimal kilos = Dec(d, "kilos") ?? Math.Floor(a.Weight ?? 0), grams = Dec(d, "grammes") ?? ((a.Weight ?? 0) - Math.Floor(a.Weight ?? 0)) * 100;
            a.Weight = kilos + grams / 100m;
        }
        if (a.Weight < 0) throw new ApiError(400, "Poids non valide");
        if (Str(d, "birthDate") is string bd && bd.Trim().Length > 0) a.BirthDate = ParseDate(bd, "birthDate").Date;
        else if (d.ContainsKey("annee") || d.ContainsKey("mois"))
        {
            int year = Int(d, "annee") ?? a.BirthDate?.Year ?? 0, month = Int(d, "mois") ?? a.BirthDate?.Month ?? 1;
            if (year < 1900 || year > 9999 || month < 1 || month > 12) throw new ApiError(400, "Date de naissance non valide");
            a.BirthDate = new DateTime(year, month, 1);
        }
    }

    // ---------------------------------------------------------------- consultations

    static readonly string[] NullableDates = { "finishedAt", "refusedAt", "canceledAt" };

    /// <summary>
    /// GET consultations?…: the caller's own, keyed by id. "field=%00" means not set (any other
    /// value: set); finishedAtMin/Max bound finishedAt (a bare midnight max takes the whole day);
    /// vets=1,2 keeps those vets.
    /// </summary>
    Reply ListConsultations(Call c)
    {
        IEnumerable<Consult> list = c.Me.Role == "clinic"
            ? store.Consults.Values.Where(k => k.ClinicId == c.Me.EntityId)
            : store.Consults.Values.Where(k => store.Animals[k.AnimalId].OwnerId == c.Me.EntityId);
        list = list.Where(k => k.Listed);
        var json = list.OrderBy(k => k.Id).Select(k => (k, j: store.ConsultJson(k))).ToList();
        foreach (var (key, value) in c.Query)
        {
            if (NullableDates.Contains(key))
            {
                bool wantNull = value.Trim('\0', ' ').Length == 0;
                json = json.Where(p => (p.j[key]!.Type == JTokenType.Null) == wantNull).ToList();
            }
            else if (key is "finishedAtMin" or "finishedAtMax" && value.Trim().Length > 0)
            {
                var bound = ParseDate(value, key);
                if (key == "finishedAtMax" && bound.TimeOfDay == TimeSpan.Zero) bound = bound.AddDays(1).AddTicks(-1);
                json = json.Where(p => p.k.FinishedAt is DateTime f && (key == "finishedAtMin" ? f >= bound : f <= bound)).ToList();
            }
            else if (key == "vets" && value.Trim().Length > 0)
            {
                var vets = value.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => int.TryParse(v.Trim(), out int id) ? id : throw new ApiError(400, "vets : liste d'identifiants attendue")).ToHashSet();
                json = json.Where(p => p.k.VetId is int v && vets.Contains(v)).ToList();
            }
        }
        var result = new JObject();
        foreach (var (k, j) in json) result[k.Id.ToString(Inv)] = j;
        return Json(result);
    }

    static string Type(JObject d)
    {
        var t = Need(d, "type").ToUpperInvariant();
        return Store.Types.ContainsKey(t) ? t : throw new ApiError(400, "Type de consultation inconnu");
    }

    Consult NewConsult(Clinic clinic, Pet animal, string type, bool byClinic)
    {
        var k = new Consult
        {
            Id = store.NewId(), ClinicId = clinic.Id, AnimalId = animal.Id, Type = type, ByClinic = byClinic, CreatedAt = Clock(),
            Price = clinic.Prices[Store.Types[type].Price], Label = clinic.Labels[Store.Types[type].Label], Token = RandomKey(16),
        };
        k.Reference = $"GV-{k.CreatedAt:yyyyMMdd}-{k.Id:D5}";
        store.Consults[k.Id] = k;
        return k;
    }

    Reply ConsultCreated(Consult k) { var j = store.ConsultJson(k); j["consultationId"] = k.Id; return Json(j, 201); }

    /// <summary>POST consultations: the owner asks; the price is the clinic's for that type.</summary>
    Reply RequestConsultation(Call c)
    {
        var o = CallerOwner(c);
        var d = c.Data;
        var type = Type(d);
        var a = AnimalFor(c, Int(d, "animalId") ?? Int(d, "animal") ?? throw new ApiError(400, "Champ requis : animalId"));
        if (o.ClinicId is not int cid) throw new ApiError(409, "Aucune clinique associée à ce compte");
        return ConsultCreated(NewConsult(store.Clinics[cid], a, type, false));
    }

    /// <summary>POST consultations/myself: the clinic books a date, a vet and an animal.</summary>
    Reply BookConsultation(Call c)
    {
        var clinic = CallerClinic(c);
        var d = c.Data;
        var type = Type(d);
        var a = AnimalFor(c, Int(d, "animalId") ?? throw new ApiError(400, "Champ requis : animalId"));
        var vet = VetOf(clinic, Int(d, "vetId") ?? throw new ApiError(400, "Champ requis : vetId"));
        var date = ParseDate(Need(d, "scheduldedAt"), "scheduldedAt");
        var k = NewConsult(clinic, a, type, true);
        k.ScheduledAt = date;
        k.VetId = vet.Id;
        return ConsultCreated(k);
    }

    static void CheckOpen(Consult k)
    {
        if (k.CanceledAt != null || k.RefusedAt != null) throw new ApiError(409, "Consultation annulée");
        if (k.FinishedAt != null) throw new ApiError(409, "Consultation terminée");
    }

    /// <summary>PATCH consultations/{id}: the clinic assigns a date and a vet.</summary>
    Reply AssignConsultation(Call c)
    {
        var k = ClinicConsult(c, c[0]);
        CheckOpen(k);
        var d = c.Data;
        if (Int(d, "vetId") is int vetId) k.VetId = VetOf(store.Clinics[k.ClinicId], vetId).Id;
        if (Str(d, "scheduldedAt") is string s) k.ScheduledAt = ParseDate(s, "scheduldedAt");
        if (k.ScheduledAt == null || k.VetId == null) throw new ApiError(400, "Date et vétérinaire requis");
        return Json(store.ConsultJson(k));
    }

    /// <summary>DELETE consultations/{id}: cancel (a clinic turning down an unscheduled request refuses it).</summary>
    Reply CancelConsultation(Call c)
    {
        var k = ConsultFor(c, c[0]);
        CheckOpen(k);
        if (k.StartedAt != null) throw new ApiError(409, "La consultation a déjà commencé");
        if (c.Me.Role == "clinic" && !k.ByClinic && k.ScheduledAt == null) k.RefusedAt = Clock();
        else k.CanceledAt = Clock();
        if (k.PaidAt != null) k.Refund = k.Ttc;
        return Json(store.ConsultJson(k));
    }

    Reply ConsultationPayment(Call c)
    {
        CallerOwner(c);
        var k = ConsultFor(c, c[0], evenUnlisted: true);
        CheckOpen(k);
        if (k.Price == 0) throw new ApiError(409, "Consultation gratuite");
        if (k.PaidAt != null) throw new ApiError(409, "Consultation déjà payée");
        return Json(new JObject { ["href"] = NewPayment("consultation", k.Id, c.Me, k.Ttc), ["amount"] = Store.Money(k.Ttc) });
    }

    /// <summary>live/connect, call, hangup: either side, on a scheduled consultation whose payment is not pending.</summary>
    Reply Live(Call c, Action<Consult> step)
    {
        var k = ConsultFor(c, c[0]);
        CheckOpen(k);
        if (k.ScheduledAt == null || k.VetId == null) throw new ApiError(409, "Consultation non planifiée");
        if (k.ByClinic && k.Price > 0 && k.PaidAt == null) throw new ApiError(409, "Paiement en attente");
        step(k);
        return Json(store.ConsultJson(k));
    }

    /// <summary>live/finish: report fields stored, discount (cents off the price with tax) applied, finishedAt set.</summary>
    Reply FinishConsultation(Call c)
    {
        var k = ClinicConsult(c, c[0]);
        CheckOpen(k);
        if (k.StartedAt == null) throw new ApiError(409, "L'appel n'a pas commencé");
        var d = c.Data;
        int discount = Int(d, "discount") ?? 0;
        if (discount < 0 || discount > k.Ttc * 100) throw new ApiError(400, "Remise non valide");
        var report = (JObject)d.DeepClone();
        report.Remove("discount");
        k.Report = report;
        k.Discount = discount;
        var now = Clock();
        k.HungUpAt ??= now;
        k.FinishedAt = now;
        return Json(store.ConsultJson(k));
    }

    static Reply Pdf(byte[] pdf) => Bytes(pdf, "application/pdf");

    // ---------------------------------------------------------------- chats

    IEnumerable<Tchat> TchatsOfPair(int animalId, int clinicId) => store.Tchats.Values.Where(t => t.AnimalId == animalId && t.ClinicId == clinicId);

    /// <summary>POST talks/tchats: free chats open at once, paid ones wait for the owner's payment.</summary>
    Reply CreateTchat(Call c)
    {
        var clinic = CallerClinic(c);
        var d = c.Data;
        var a = AnimalFor(c, Int(d, "animalId") ?? throw new ApiError(400, "Champ requis : animalId"));
        var vet = VetOf(clinic, Int(d, "vetId") ?? throw new ApiError(400, "Champ requis : vetId"));
        int days = Int(d, "nbDays") ?? throw new ApiError(400, "Champ requis : nbDays");
        if (days < 1 || days > 3650) throw new ApiError(400, "Durée non valide");
        var now = Clock();
        if (TchatsOfPair(a.Id, clinic.Id).Any(t => t.OpenedAt == null || t.IsOpen(now)))
            throw new ApiError(409, "Un tchat est déjà ouvert ou en attente de paiement pour cet animal");
        var tchat = new Tchat { Id = store.NewId(), ClinicId = clinic.Id, AnimalId = a.Id, VetId = vet.Id, NbDays = days, Price = Price(d, "price"), CreatedAt = now };
        if (tchat.Price == 0) { tchat.OpenedAt = now; tchat.ExpiredAt = now.AddDays(days); }
        store.Tchats[tchat.Id] = tchat;
        return Json(store.MetadataJson(tchat, true, now), 201);
    }

    /// <summary>GET talks/metadata: the caller's conversations, the latest chat of each animal and clinic pair.</summary>
    Reply TchatsMetadata(Call c)
    {
        bool isClinic = c.Me.Role == "clinic";
        var now = Clock();
        var mine = store.Tchats.Values.Where(t => isClinic ? t.ClinicId == c.Me.EntityId : store.Animals[t.AnimalId].OwnerId == c.Me.EntityId);
        var latest = mine.GroupBy(t => (t.AnimalId, t.ClinicId)).Select(g => g.MaxBy(t => t.Id)!);
        DateTime Activity(Tchat t) => store.MessagesOfPair(t.AnimalId, t.ClinicId).Select(m => m.SentAt).DefaultIfEmpty(t.CreatedAt).Max();
        return Json(new JArray(latest.OrderByDescending(Activity).ThenByDescending(t => t.Id).Select(t => store.MetadataJson(t, isClinic, now))));
    }

    (Pet animal, Clinic clinic) Pair(Call c)
    {
        if (!store.Clinics.TryGetValue(c[1], out var clinic)) throw new ApiError(404, "Clinique introuvable");
        if (!store.Animals.TryGetValue(c[0], out var a)) throw new ApiError(404, "Animal introuvable");
        bool mine = c.Me.Role == "clinic" ? clinic.Id == c.Me.EntityId : a.OwnerId == c.Me.EntityId;
        return mine ? (a, clinic) : throw new ApiError(403, "Accès refusé");
    }

    /// <summary>GET talks/{animalId}/{clinicId}?offset&amp;limit: newest first (limit 0 = all); the other side's messages are marked read.</summary>
    Reply TchatMessages(Call c)
    {
        var (a, clinic) = Pair(c);
        bool isClinic = c.Me.Role == "clinic";
        int offset = int.TryParse(c.Query.GetValueOrDefault("offset"), out int o) ? Math.Max(0, o) : 0;
        int limit = int.TryParse(c.Query.GetValueOrDefault("limit"), out int l) ? Math.Max(0, l) : 0;
        var all = store.MessagesOfPair(a.Id, clinic.Id).OrderByDescending(m => m.SentAt).ThenByDescending(m => m.Id).ToList();
        var page = all.Skip(offset);
        if (limit > 0) page = page.Take(limit);
        var json = new JArray(page.Select(store.MessageJson));
        var now = Clock();
        foreach (var m in all.Where(m => m.FromVet != isClinic && m.ReadAt == null)) m.ReadAt = now;
        return Json(json);
    }

    Reply SendMessage(Call c)
    {
        var d = c.Data;
        var t = TchatFor(c, Int(d, "tchatId") ?? throw new ApiError(400, "Champ requis : tchatId"));
        if (!t.IsOpen(Clock())) throw new ApiError(403, "Ce tchat est fermé");
        var m = new Msg { Id = store.NewId(), TchatId = t.Id, FromVet = c.Me.Role == "clinic", Body = Str(d, "body") ?? "", SentAt = Clock() };
        store.Messages[m.Id] = m;
        return Json(store.MessageJson(m), 201);
    }

    Msg OwnMessage(Call c, int id)
    {
        if (!store.Messages.TryGetValue(id, out var m)) throw new ApiError(404, "Message introuvable");
        var t = TchatFor(c, m.TchatId);
        if (m.FromVet != (c.Me.Role == "clinic")) throw new ApiError(403, "Ce message n'est pas le vôtre");
        if (!t.IsOpen(Clock())) throw new ApiError(403, "Ce tchat est fermé");
        return m;
    }

    Reply EditMessage(Call c)
    {
        var m = OwnMessage(c, c[0]);
        m.Body = Str(c.Data, "body") ?? throw new ApiError(400, "Champ requis : body");
        m.EditedAt = Clock();
        return Json(store.MessageJson(m));
    }

    /// <summary>POST talks/messages/{id}/attachments: the raw bytes; the type is read from them, images get a PNG thumbnail.</summary>
    Reply AddAttachment(Call c)
    {
        var m = OwnMessage(c, c[0]);
        if (c.Raw.Length == 0) throw new ApiError(400, "Fichier vide");
        var (mime, thumb) = Documents.Inspect(c.Raw);
        var att = new Attachment { Id = store.NewId(), MessageId = m.Id, Bytes = c.Raw, Mime = mime, Thumbnail = thumb };
        store.Attachments[att.Id] = att;
        m.Attachments.Add(att.Id);
        return Json(Store.AttachmentJson(att), 201);
    }

    Reply GetAttachment(Call c)
    {
        if (!store.Attachments.TryGetValue(c[0], out var att)) throw new ApiError(404, "Pièce jointe introuvable");
        TchatFor(c, store.Messages[att.MessageId].TchatId);
        return Bytes(att.Bytes, att.Mime);
    }

    /// <summary>DELETE talks/{animalId}/{clinicId}: the clinic deletes the whole conversation.</summary>
    Reply DeleteConversation(Call c)
    {
        CallerClinic(c);
        var (a, clinic) = Pair(c);
        var tchats = TchatsOfPair(a.Id, clinic.Id).ToList();
        var messages = store.MessagesOfPair(a.Id, clinic.Id).ToList();
        foreach (var m in messages) { foreach (var id in m.Attachments) store.Attachments.Remove(id); store.Messages.Remove(m.Id); }
        foreach (var t in tchats) store.Tchats.Remove(t.Id);
        return Json(new JObject { ["animalId"] = a.Id, ["clinicId"] = clinic.Id, ["deletedTchats"] = tchats.Count, ["deletedMessages"] = messages.Count });
    }

    Reply TchatPayment(Call c)
    {
        CallerOwner(c);
        var t = TchatFor(c, c[0]);
        if (t.Price == 0) throw new ApiError(409, "Tchat gratuit");
        if (t.OpenedAt != null) throw new ApiError(409, "Tchat déjà payé");
        var ttc = Store.Ttc(t.Price);
        return Json(new JObject { ["href"] = NewPayment("tchat", t.Id, c.Me, ttc), ["amount"] = Store.Money(ttc) });
    }
}
