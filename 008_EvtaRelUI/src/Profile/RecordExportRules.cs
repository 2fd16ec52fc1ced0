/*
 * Builds the text and small values that a record export shows: titles, counted nouns, the "for"
 * line, applied-filter sentences, fact rows for claims and forms, answer sections for forms, and
 * the PDF file name. The single-record kinds (Note, Form, Claim) are mapped to their plural
 * family, so nouns and default titles are shared with the list exports. Title and CountNote branch
 * on the request's Kind and fall back to family-wide wording. Numbers, money and days are
 * formatted with the Nz culture, and timestamps go through NzStamp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Core;
using Raldalio.Core.Audit;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
namespace EvtaRel.UI.Profile;

public static class RecordExportRules
{
    public const string NewestFirst = "Newest first";

    /// <summary>
    /// Only Note, Form and Claim count as a single record; Sheet and the plural kinds are treated
    /// as many.
    /// </summary>
    public static bool IsOne(RecordExportKind kind) =>
        kind is RecordExportKind.Note or RecordExportKind.Form or RecordExportKind.Claim;

    /// <summary>
    /// The plural kinds, Sheet and any other kind pass through unchanged, so Family(Notes) is
    /// Notes.
    /// </summary>
    public static RecordExportKind Family(RecordExportKind kind) => kind switch
    {
        RecordExportKind.Note => RecordExportKind.Notes,
        RecordExportKind.Form => RecordExportKind.Forms,
        RecordExportKind.Claim => RecordExportKind.Claims,
        _ => kind
    };

    /// <summary>
    /// Goes through Family so that Note and Notes share nouns; Sheet and any unlisted kind get
    /// "entry"/"entries".
    /// </summary>
    private static (string One, string Many) Nouns(RecordExportKind kind) =>
        Family(kind) switch
        {
            RecordExportKind.Notes => ("note", "notes"),
            RecordExportKind.Forms => ("form", "forms"),
            RecordExportKind.Claims => ("claim", "claims"),
            _ => ("entry", "entries")
        };

    public static string Counted(RecordExportKind kind, int n)
    {
        var (one, many) = Nouns(kind);
        // Only exactly 1 takes the singular noun, so 0 gives "0 forms" and 1 gives "1 form"; N0
        // adds the culture's group separators.
        return n.ToString("N0", Nz) + " " + (n == 1 ? one : many);
    }

    /// <summary>
    /// A single kind uses its first record only when the list is non-empty; an empty Note request
    /// falls through to the family default "Notes". Sheet has its own arm because Family(Sheet)
    /// would otherwise land on "History".
    /// </summary>
    public static string Title(RecordExportRequest r) => r.Kind switch
    {
        RecordExportKind.Note when r.Notes.Count > 0 => r.Notes[0].Title,
        RecordExportKind.Form when r.Forms.Count > 0 => FormTitle(r.Forms[0]),
        RecordExportKind.Claim when r.Claims.Count > 0 => ClaimTitle(r.Claims[0]),
        RecordExportKind.Sheet => string.IsNullOrWhiteSpace(r.SheetTitle) ? "Export" : r.SheetTitle,
        _ => Family(r.Kind) switch
        {
            RecordExportKind.Notes => "Notes",
            RecordExportKind.Forms => "Forms",
            RecordExportKind.Claims => "Claims",
            _ => "History"
        }
    };

    public static string FormTitle(FormListRowDto f) =>
        string.IsNullOrWhiteSpace(f.Reference) ? f.TypeName : f.TypeName + " " + f.Reference;

    /// <summary>
    /// A reference of "—" is treated as missing, so it yields plain "Claim".
    /// </summary>
    public static string ClaimTitle(ExportClaim c) =>
        !string.IsNullOrWhiteSpace(c.Reference) && c.Reference != "—" ? "Claim " + c.Reference : "Claim";

    public static string CountNote(RecordExportRequest r)
    {
        // Single records show only the page size; lists show the count first, for example "12
        // notes · A4".
        if (r.Kind != RecordExportKind.Sheet)
            return IsOne(r.Kind) ? "A4" : Counted(r.Kind, r.Count) + " · A4";
        var t = r.Table;
        // Sheets take their noun and count from the table; with no table the note is just "A4".
        return t is null ? "A4" : Counted(t.Noun, t.Count) + " · A4";
    }

    public static string Counted((string One, string Many) noun, int n) =>
        n.ToString("N0", Nz) + " " + (n == 1 ? noun.One : noun.Many);

    public static string ForLine(string person, string? idLine, RecordExportRequest r)
    {
        var parts = new System.Collections.Generic.List<string> { person };
        if (!string.IsNullOrWhiteSpace(idLine)) parts.Add(idLine);
        // The request's Line is added only for Claim, Claims and Sheet exports.
        if (Family(r.Kind) is RecordExportKind.Claims or RecordExportKind.Sheet
            && !string.IsNullOrWhiteSpace(r.Line))
            parts.Add(r.Line);
        return "for " + string.Join(" · ", parts);
    }

    public static string? Shown(RecordExportRequest r) =>
        IsOne(r.Kind) || string.IsNullOrWhiteSpace(r.Applied) ? null : r.Applied;

    public static string? IncludesTiers(RecordExportRequest r)
    {
        if (Family(r.Kind) != RecordExportKind.Notes) return null;
        // Notes marked IsWidest and notes with an empty tier name are left out, and duplicate
        // names are kept once.
        var tiers = r.Notes.Where(n => !n.IsWidest && n.TierName.Length > 0)
            .Select(n => n.TierName).Distinct().ToList();
        if (tiers.Count == 0) return null;
        var order = r.TierOrder.ToList();
        // Tiers sort by their position in TierOrder. Tiers missing from it get int.MaxValue, so
        // they go last.
        var sorted = tiers.OrderBy(t =>
        {
            var at = order.IndexOf(t);
            return at < 0 ? int.MaxValue : at;
        }).ToList();
        // Three tiers A, B, C give "A, B and C"; two give "A and B".
        return sorted.Count == 1 ? sorted[0] : string.Join(", ", sorted.Take(sorted.Count - 1)) + " and " + sorted[^1];
    }

    public static string NotesApplied(string? category, IReadOnlyCollection<string> authors,
        string? query, bool oldestFirst)
    {
        var parts = new System.Collections.Generic.List<string>();
        if (!string.IsNullOrWhiteSpace(category)) parts.Add(category + " only");
        if (authors.Count > 0) parts.Add("written by " + string.Join(" or ", authors));
        if (!string.IsNullOrWhiteSpace(query)) parts.Add($"matching “{query.Trim()}”");
        // The sort direction is always added, so the result is never empty: with no filters it is
        // "Newest first".
        parts.Add(oldestFirst ? "oldest first" : "newest first");
        return Sentence(string.Join(", ", parts));
    }

    /// <summary>
    /// Only the first character is upper-cased, so "health only" becomes "Health only".
    /// </summary>
    private static string Sentence(string s) =>
        s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    /// <summary>
    /// A single note goes in one month group with an empty label; with no notes the result is
    /// empty. List kinds are grouped by ProfileNoteFeed.ByMonth.
    /// </summary>
    public static IReadOnlyList<ProfileNoteFeed.Month> NoteGroups(RecordExportRequest r) =>
        IsOne(r.Kind)
            ? r.Notes.Count > 0
                ? [new ProfileNoteFeed.Month(string.Empty, [r.Notes[0]])]
                : Array.Empty<ProfileNoteFeed.Month>()
            : ProfileNoteFeed.ByMonth(r.Notes);

    /// <summary>
    /// The sign goes before the dollar: -12.5 gives "−$12.50".
    /// </summary>
    public static string Money(decimal value) =>
        (value < 0 ? "−" : string.Empty) + "$" + Math.Abs(value).ToString("N2", Nz);

    public static string Day(DateTime d) => d.ToString("d MMM yyyy", Nz);

    public static string Stamp(DateTime d) => NzStamp.ToStamp(d, "d MMM yyyy");

    public static IReadOnlyList<(string Name, string Value)> ClaimFacts(ExportClaim c)
    {
        var f = new System.Collections.Generic.List<(string, string)>
        {
            ("Paid to", c.Payee),
            ("Purpose", c.Purpose)
        };
        if (!string.IsNullOrWhiteSpace(c.Period)) f.Add(("Service period", c.Period));
        f.Add(("Excl. GST", Money(c.Excl)));
        f.Add(("GST", c.GstUnsplit ? "Not split on this record" : Money(c.Gst)));
        // The invoiced total appears only when GST is split, for example 100 + 15 gives "$115.00".
        if (!c.GstUnsplit) f.Add(("Invoiced", Money(c.Excl + c.Gst)));
        if (!string.IsNullOrWhiteSpace(c.ToIrd)) f.Add(("To IRD", c.ToIrd));
        f.Add(("Entered", Stamp(c.Entered)));
        // A claim with no Paid date shows "Not yet".
        f.Add(("Paid", c.Paid is { } p ? Stamp(p) : "Not yet"));
        if (!string.IsNullOrWhiteSpace(c.Note)) f.Add(("Note", c.Note.Trim()));
        return f;
    }

    public static string ClaimGstCell(ExportClaim c) => c.GstUnsplit ? "Not split" : Money(c.Gst);

    public static (decimal Excl, decimal Gst) ClaimTotals(IEnumerable<ExportClaim> claims)
    {
        var all = claims.ToList();
        // Claims with unsplit GST still add their Excl amount, but their Gst is left out of the
        // GST total.
        return (all.Sum(c => c.Excl), all.Where(c => !c.GstUnsplit).Sum(c => c.Gst));
    }

    public static IReadOnlyList<(string Name, string Value)> FormFacts(FormListRowDto f, bool staff)
    {
        var items = new System.Collections.Generic.List<(string, string)>();
        if (!string.IsNullOrWhiteSpace(f.Detail)) items.Add(("Detail", f.Detail!));
        if (staff)
        {
            // The subject is shown to staff only. ClientName wins over SubjectName, and an empty
            // name is skipped.
            var about = f.ClientName ?? f.SubjectName;
            if (about is { Length: > 0 }) items.Add(("About", about));
        }
        // Happened wins over SubmittedAt; staff see the label "Date" and others see "Happened".
        if ((f.Happened ?? f.SubmittedAt) is { } d)
            items.Add((staff ? "Date" : "Happened", Stamp(d)));
        items.Add(("Filed by", f.AuthorName));
        if (!string.IsNullOrWhiteSpace(f.Level)) items.Add(("Level", f.Level!));
        return items;
    }

    /// <summary>"Waiting on X" when the form waits on someone, else the
    /// form's own status.</summary>
    public static string FormStatus(FormListRowDto f) =>
        f.WaitingOn is { } w ? "Waiting on " + w : f.Status;

    /// <summary>
    /// Skips photo fields, secret fields, fields hidden by the answers, unanswered or empty values,
    /// and values whose words are blank. Sections with no rows left are dropped.
    /// </summary>
    public static IReadOnlyList<ExportSection> FormSections(FormDefinitionBody body,
        IReadOnlyDictionary<string, FormValue> answers)
    {
        var sections = new System.Collections.Generic.List<ExportSection>();
        foreach (var section in body.Sections)
        {
            var rows = new System.Collections.Generic.List<(string Name, string Value)>();
            foreach (var field in section.Fields)
            {
                if (field.Kind == FormFieldKind.Photo) continue;
                if (FormRules.IsSecret(field)) continue;
                if (!FormRules.IsShown(field, answers)) continue;
                if (!answers.TryGetValue(field.Key, out var value) || value.IsEmpty) continue;
                // Rating fields are read through FormRatings, which also gets the whole form body.
                var words = field.Kind == FormFieldKind.Rating
                    ? FormRatings.ReadWords(body, field, value)
                    : FormRules.ReadWords(field, value);
                if (string.IsNullOrWhiteSpace(words)) continue;
                // The label is worked out with the answers, since LabelOf takes them as well as
                // the field.
                rows.Add((FormRules.LabelOf(field, answers), words.Trim()));
            }
            if (rows.Count > 0) sections.Add(new ExportSection(section.Title, rows));
        }
        return sections;
    }

    public static IReadOnlyList<PersonHistoryRow> HistoryNewestFirst(IEnumerable<PersonHistoryRow> rows) =>
        rows.OrderByDescending(r => r.OccurredAt).ToList();

    public static string HistoryApplied(AuditScope scope) => scope switch
    {
        AuditScope.Attempts => "Attempts only, newest first",
        AuditScope.All => "Changes and attempts, newest first",
        _ => "Changes only, newest first"
    };

    /// <summary>
    /// Sheet has its own wording; every other kind uses its plural noun, for example "No claims to
    /// export."
    /// </summary>
    public static string EmptyLine(RecordExportKind kind) =>
        kind == RecordExportKind.Sheet ? "Nothing to export." : "No " + Nouns(kind).Many + " to export.";

    public static string FooterLeft(string person, string title) => person + " · " + title;

    /// <summary>
    /// Only a Sheet adds its Line, so two sheets with the same title can still get different file
    /// names.
    /// </summary>
    public static string FileTitle(RecordExportRequest r) =>
        r.Kind == RecordExportKind.Sheet && !string.IsNullOrWhiteSpace(r.Line)
            ? Title(r) + " " + r.Line
            : Title(r);

    public static string FileName(string person, string title, DateTime today)
    {
        // Splits on characters that are invalid in file names, plus space, the separators and
        // slash, drops empty pieces and joins with "_". "Jo · Smith" becomes "Jo_Smith".
        static string Part(string s) => string.Join("_",
            s.Split(Path.GetInvalidFileNameChars().Concat(new[] { ' ', '·', '—', '–', '/' }).ToArray(),
                StringSplitOptions.RemoveEmptyEntries));

        var p = Part(person);
        var t = Part(title);
        // The title is cut to 60 characters, and trailing underscores left by the cut are trimmed.
        if (t.Length > 60) t = t[..60].TrimEnd('_');
        // For person "Jo Smith", title "Claims" and today 2 Mar, the name is Jo_Smith_Claims_
        // followed by the yyyy-MM-dd date and ".pdf".
        return $"{p}_{t}_{today:yyyy-MM-dd}.pdf";
    }

    private static readonly System.Globalization.CultureInfo Nz = NzCulture.Nz;
}
