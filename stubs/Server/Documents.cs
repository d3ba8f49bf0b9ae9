// Stand-in for the app's REST API server: the report, prescription and invoice documents (a plain
// one-page PDF of the fields, Helvetica, no layout) and the attachment inspection (type read from
// the bytes, PNG thumbnail of images through StbImageSharp / StbImageWriteSharp).
using System.Globalization;
using System.Text;
using Newtonsoft.Json.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace GalraVo.Server;

internal static class Documents
{
    static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");
    static readonly Dictionary<string, string> TypeNames = new() { ["CONSLT"] = "Consultation", ["POSTOP"] = "Suivi", ["PREVNT"] = "Conseil", ["URGNCY"] = "Urgence" };

    static List<string> Header(Store s, Consult k, string title)
    {
        var clinic = s.Clinics[k.ClinicId];
        var a = s.Animals[k.AnimalId];
        var o = s.OwnerOf(a);
        var vet = k.VetId is int v ? s.Vets[v] : null;
        var lines = new List<string>
        {
            title, "",
            $"Clinique : {clinic.Fields["name"]}  {clinic.Fields["address_1"]} {clinic.Fields["zipCode"]} {clinic.Fields["city"]}".TrimEnd(),
            $"Téléphone : {clinic.Fields["phone"]}",
        };
        if (vet != null) lines.Add($"Vétérinaire : Dr. {vet.Firstname} {vet.Lastname}" + (vet.CouncilNumber != "" ? $" (ordre n° {vet.CouncilNumber})" : ""));
        lines.Add($"Propriétaire : {(o.Civility == 1 ? "M." : "Mme")} {o.Lastname} {o.Firstname}, {o.Phone}");
        lines.Add($"Animal : {a.Name} ({a.Species}{(a.Breed != "" ? ", " + a.Breed : "")}{(a.Weight != null ? $", {a.Weight} kg" : "")})");
        lines.Add($"Consultation n° {k.Id} ({k.Reference}) : {k.Label ?? TypeNames.GetValueOrDefault(k.Type, k.Type)}, le {(k.StartedAt ?? k.ScheduledAt)?.ToString("g", Fr) ?? "-"}");
        lines.Add("");
        return lines;
    }

    /// <summary>Stored (or previewed) report text: the app sends line breaks as literal "\r\n".</summary>
    static IEnumerable<string> Field(JObject report, string key, string heading)
    {
        var text = report[key]?.Type == JTokenType.String ? (string)report[key]! : null;
        if (string.IsNullOrWhiteSpace(text)) yield break;
        yield return heading;
        foreach (var line in text.Replace("\\r", "").Replace("\\n", "\n").Replace("\\\"", "\"").Split('\n'))
            if (line.Trim().Length > 0) yield return "  " + (key == "reportTakeActions" ? line.Split('|')[0] : line).Trim();
    }

    public static byte[] Report(Store s, Consult k, JObject? preview)
    {
        var r = preview ?? k.Report;
        var lines = Header(s, k, preview != null ? "Compte rendu de consultation (aperçu)" : "Compte rendu de consultation");
        lines.AddRange(Field(r, "reportReasons", "Motifs :"));
        lines.AddRange(Field(r, "reportExamination", "Examen :"));
        lines.AddRange(Field(r, "reportHypotheses", "Hypothèses :"));
        lines.AddRange(Field(r, "reportTakeActions", "Conduite à tenir :"));
        lines.AddRange(Field(r, "reportRecommandations", "Recommandations :"));
        if (r["examShots"] is JArray shots && shots.Count > 0)
        {
            lines.Add($"Photos d'examen : {shots.Count}");
            foreach (var shot in shots.OfType<JObject>())
                lines.Add($"  - {shot["annotation"]} (zone {shot["zoneX1"]},{shot["zoneY1"]} - {shot["zoneX2"]},{shot["zoneY2"]})");
        }
        return Pdf(lines);
    }

    public static byte[] Prescription(Store s, Consult k, JObject? preview)
    {
        var r = preview ?? k.Report;
        var lines = Header(s, k, preview != null ? "Ordonnance (aperçu)" : "Ordonnance");
        if (r["medicines"] is JArray meds && meds.Count > 0)
        {
            lines.Add("Traitement :");
            lines.AddRange(meds.Select(m => "  - " + m.ToString().Replace("\\r\\n", " ")));
        }
        lines.AddRange(Field(r, "reportRecommandations", "Recommandations :"));
        return Pdf(lines);
    }

    public static byte[] Invoice(Store s, Consult k)
    {
        var clinic = s.Clinics[k.ClinicId];
        var lines = Header(s, k, $"Facture {k.Reference}");
        string Eur(decimal v) => v.ToString("0.00", CultureInfo.InvariantCulture) + " €";
        lines.Add($"SIRET / immatriculation : {clinic.Fields["registrationNumber"]}");
        lines.Add($"Prix HT : {Eur(k.Price)}");
        lines.Add($"TVA 20 % : {Eur(k.Ttc - k.Price)}");
        lines.Add($"Prix TTC : {Eur(k.Ttc)}");
        if (k.Discount > 0) lines.Add($"Remise : {Eur(k.Discount / 100m)}");
        lines.Add($"Total : {Eur(k.Amount)}");
        lines.Add(k.PaidAt != null ? $"Payé le {k.PaidAt.Value.ToString("g", Fr)}" : k.Price == 0 ? "Gratuit" : "À régler");
        return Pdf(lines);
    }

    /// <summary>A one-page PDF 1.4 with one Helvetica line per entry (long lines wrapped, the rest cut).</summary>
    public static byte[] Pdf(IEnumerable<string> entries)
    {
        var lines = entries.SelectMany(l => Wrap(l, 95)).Take(62).ToList();
        var content = new StringBuilder("BT\n/F1 11 Tf\n13 TL\n50 800 Td\n");
        for (int i = 0; i < lines.Count; i++)
            content.Append(i == 0 ? "/F1 15 Tf (" + Escape(lines[i]) + ") Tj /F1 11 Tf T*\n" : "(" + Escape(lines[i]) + ") Tj T*\n");
        content.Append("ET\n");
        var stream = Encoding.Latin1.GetBytes(content.ToString());
        var objects = new List<byte[]>
        {
            Latin("<< /Type /Catalog /Pages 2 0 R >>"),
            Latin("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
            Latin("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>"),
            Latin("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"),
            Latin($"<< /Length {stream.Length} >>\nstream\n").Concat(stream).Concat(Latin("endstream")).ToArray(),
        };
        using var pdf = new MemoryStream();
        pdf.Write(Latin("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n"));
        var offsets = new List<long>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Position);
            pdf.Write(Latin($"{i + 1} 0 obj\n"));
            pdf.Write(objects[i]);
            pdf.Write(Latin("\nendobj\n"));
        }
        long xref = pdf.Position;
        var tail = new StringBuilder($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) tail.Append($"{o:D10} 00000 n \n");
        tail.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        pdf.Write(Latin(tail.ToString()));
        return pdf.ToArray();
    }

    static byte[] Latin(string s) => Encoding.Latin1.GetBytes(s);

    static string Escape(string s)
    {
        var sb = new StringBuilder();
        foreach (char ch in s)
        {
            char c = ch switch { '\u2019' => '\'', '\u20ac' => '\u0080', _ => ch };   // € is 0x80 in WinAnsi
            if (c is '(' or ')' or '\\') sb.Append('\\');
            sb.Append(c > '\u00ff' || c < ' ' ? '?' : c);
        }
        return sb.ToString();
    }

    static IEnumerable<string> Wrap(string line, int width)
    {
        while (line.Length > width)
        {
            int cut = line.LastIndexOf(' ', width);
            if (cut <= 0) cut = width;
            yield return line[..cut];
            line = "    " + line[cut..].TrimStart();
        }
        yield return line;
    }

    /// <summary>The attachment's type from its first bytes, and a base64 PNG thumbnail (max 128 px) for images.</summary>
    public static (string mime, string? thumbnail) Inspect(byte[] b)
    {
        bool Starts(params byte[] sig) => b.Length >= sig.Length && sig.Select((x, i) => b[i] == x).All(x => x);
        string mime =
            Starts(0x89, 0x50, 0x4E, 0x47) ? "image/png" :
            Starts(0xFF, 0xD8, 0xFF) ? "image/jpeg" :
            Starts(0x47, 0x49, 0x46, 0x38) ? "image/gif" :
            Starts(0x42, 0x4D) ? "image/bmp" :
            Starts(0x25, 0x50, 0x44, 0x46) ? "application/pdf" :
            Starts(0x50, 0x4B, 0x03, 0x04) ? "application/zip" :
            IsText(b) ? "text/plain" : "application/octet-stream";
        if (!mime.StartsWith("image/")) return (mime, null);
        try
        {
            var img = ImageResult.FromMemory(b, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            double scale = Math.Min(1.0, 128.0 / Math.Max(img.Width, img.Height));
            int w = Math.Max(1, (int)(img.Width * scale)), h = Math.Max(1, (int)(img.Height * scale));
            var px = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    Array.Copy(img.Data, ((int)(y / scale) * img.Width + (int)(x / scale)) * 4, px, (y * w + x) * 4, 4);
            using var png = new MemoryStream();
            new ImageWriter().WritePng(px, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return (mime, Convert.ToBase64String(png.ToArray()));
        }
        catch (Exception) { return ("application/octet-stream", null); }   // not a readable image after all
    }

    static bool IsText(byte[] b)
    {
        try { return new UTF8Encoding(false, true).GetString(b).All(c => c >= ' ' || c is '\n' or '\r' or '\t'); }
        catch (DecoderFallbackException) { return false; }
    }
}
