using System.Collections.Immutable;
using System.Globalization;
using System.Text;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Import;

/// <summary>
/// Decides whether a reported reading read an invoice right, against the answers a
/// person was watching the PDF for — and tells the log what the two of them are.
///
/// A reading is asked for the invoice number, the amount, the period, the payee, the
/// client, and where given the payee's tax number, the NHI number and the bank account.
///
/// The printed invoice rarely comes back exactly as the form said. It prints "01/08/2026",
/// we are told "1/08/2026" — the same date — and the amount prints as "1,840.00" where we
/// are told "1840". So every date is looked for on the page in the shapes it may be printed
/// in, every amount with its commas and without, and an account printed in spaces is
/// looked for with them taken from it.
/// </summary>
public static partial class ClaimReadReportRules
{
    /// <summary>
    /// One asked-for field. Show turns values into the text a person sees, and null there means
    /// "not given". Same judges a reading against an answer. OnPage says whether the answer can be
    /// found in the page text at all.
    /// </summary>
    private sealed record Field(
        string Key,
        string Label,
        bool Expected,
        Func<ClaimInvoiceValues, string?> Show,
        Func<ClaimInvoiceValues, ClaimInvoiceValues, bool> Same,
        Func<ClaimInvoiceValues, PagePrint, bool> OnPage);

    /// <summary>
    /// This order is the order the answer form shows its boxes (FieldKeys), the order of Compare's
    /// rows and the order Missed lists labels in. Expected marks the fields a reading must give to
    /// count as Read; the tax, NHI and bank fields are only judged when an answer gives them.
    /// </summary>
    private static readonly IReadOnlyList<Field> Fields =
    [
        new(
            "invoice",
            "Invoice number",
            Expected: true,
            Show: v => v.InvoiceNumber,
            Same: (a, b) => SameInvoiceNumber(a.InvoiceNumber, b.InvoiceNumber),
            OnPage: (a, p) => p.HasInvoiceNumber(a.InvoiceNumber)),

        new(
            "amount",
            "Amount as invoiced",
            Expected: true,
            Show: v => v.Amount is { } amount ? amount.ToString("$#,##0.00", CultureInfo.InvariantCulture) : null,
            Same: (a, b) => a.Amount == b.Amount,
            OnPage: (a, p) => p.HasAmount(a.Amount)),

        new(
            "from",
            "From",
            Expected: true,
            Show: v => Day(v.From),
            Same: (a, b) => a.From?.Date == b.From?.Date,
            OnPage: (a, p) => p.HasDay(a.From)),

        new(
            "to",
            "To",
            Expected: true,
            Show: v => Day(v.To),
            Same: (a, b) => a.To?.Date == b.To?.Date,
            OnPage: (a, p) => p.HasDay(a.To)),

        new(
            "payee",
            "From (the payee)",
            Expected: true,
            Show: v => v.PayeeName,
            Same: (a, b) => NamesAgree(a.PayeeName, b.PayeeName),
            OnPage: (a, p) => p.HasName(a.PayeeName)),

        new(
            "payeegst",
            "Payee's GST or IRD number",
            Expected: false,
            Show: v => v.PayeeGstNumber,
            Same: (a, b) => TaxNumber.Same(a.PayeeGstNumber, b.PayeeGstNumber),
            OnPage: (a, p) => p.HasNumber(a.PayeeGstNumber)),

        new(
            "client",
            "Client name",
            Expected: true,
            Show: v => v.ClientName,
            Same: (a, b) => NamesAgree(a.ClientName, b.ClientName) || ClaimImportFit.SamePerson(a.ClientName, b.ClientName),
            OnPage: (a, p) => p.HasName(a.ClientName)),

        new(
            "nhi",
            "NHI number",
            Expected: false,
            Show: v => v.NhiNumber,
            Same: (a, b) => TaxNumber.NormaliseNhi(a.NhiNumber) == TaxNumber.NormaliseNhi(b.NhiNumber),
            OnPage: (a, p) => p.HasNhi(a.NhiNumber)),

        new(
            "bank",
            "Bank account on the invoice",
            Expected: false,
            Show: v => v.BankAccount,
            Same: (a, b) => Digits(a.BankAccount) == Digits(b.BankAccount),
            OnPage: (a, p) => p.HasNumber(a.BankAccount))
    ];

    /// <summary>The keys and labels an answer form asks for, in page order.</summary>
    public static IReadOnlyList<(string Key, string Label)> FieldKeys { get; } =
        Fields.Select(f => (f.Key, f.Label)).ToList();

    /// <summary>
    /// The reading of a saved file, for a form to start from and a button to decide with.
    /// </summary>
    public static ClaimInvoiceValues FromRead(ClaimInvoicePdf parsed)
        => new()
        {
            InvoiceNumber = parsed.Reference,
            Amount = parsed.Total,
            From = parsed.PeriodStart,
            To = parsed.PeriodEnd,
            GstShown = parsed.GstShown,
            PayeeName = parsed.PayeeName,
            PayeeGstNumber = parsed.GstNumber,
            ClientName = parsed.ClientName,
            NhiNumber = parsed.NhiNumber,
            BankAccount = parsed.BankAccount
        };

    /// <summary>
    /// What the reader saw on the page, one line at a time — the same lines the form
    /// showed the person, so an answer can be matched against what it came from.
    /// </summary>
    public static string PageText(ClaimInvoicePdf parsed) => string.Join("\n", parsed.TextLines);

    /// <summary>How one reading came out — the verdict recorded against it.</summary>
    public static ClaimReadOutcome OutcomeOf(ClaimInvoicePdf? parsed)
    {
        // These checks run in order. A file that would not open is never tested for text, and a
        // file without text is never tested for being an invoice.
        if (parsed is null) return ClaimReadOutcome.Unopenable;
        if (!parsed.HasText) return ClaimReadOutcome.NeedsOcr;
        if (!parsed.IsInvoice) return ClaimReadOutcome.NotAnInvoice;

        // Only a file that is text and reads as an invoice is judged by how many fields it gave.
        return OutcomeOfValues(FromRead(parsed));
    }

    /// <summary>
    /// How one set of values — a reading, or a reading checked against the answers —
    /// came out, asking the expected fields the form does. None of them given is garbled,
    /// some of them given is a partial read, all of them given is a read.
    /// </summary>
    public static ClaimReadOutcome OutcomeOfValues(ClaimInvoiceValues read)
    {
        var expected = Fields.Where(f => f.Expected).ToList();
        // A field counts as given when its shown text is not null. An amount of 0 and any date
        // still count as given.
        var shown = expected.Count(f => f.Show(read) is not null);

        // Zero given wins over the Partial test, so an empty reading is Garbled rather than
        // Partial.
        return shown switch
        {
            0 => ClaimReadOutcome.Garbled,
            _ when shown < expected.Count => ClaimReadOutcome.Partial,
            _ => ClaimReadOutcome.Read
        };
    }

    /// <summary>
    /// Whether a situation is a read the file itself failed — one that cannot be fixed by
    /// reading it better, and so later reads do not count against a fix.
    /// </summary>
    public static bool CannotRead(ClaimReadOutcome? outcome)
        => outcome is ClaimReadOutcome.NeedsOcr or ClaimReadOutcome.Unopenable or ClaimReadOutcome.NotAnInvoice;

    /// <summary>
    /// The names of the fields a reading missed — expected, and not read at all.
    ///
    /// Given the text of a page and the answers, a field is only counted as missed when
    /// its answer can be found on that page: one whose answer reads nothing like the page
    /// is not the reader's miss. Without the page every dropped field counts.
    /// </summary>
    public static IReadOnlyList<string> Missed(
        ClaimInvoiceValues? read,
        ClaimInvoiceValues? answers = null,
        string? pageText = null)
    {
        var page = pageText is null ? null : new PagePrint(pageText);

        // A field counts only when it is expected and the reading left it out. A null reading
        // leaves out every field. The page test applies only when both page text and a non-empty
        // answer exist.
        return Fields
            .Where(f => f.Expected
                        && (read is null || f.Show(read) is null)
                        && (page is null || answers is null
                            || f.Show(answers) is null
                            || f.OnPage(answers, page)))
            .Select(f => f.Label)
            .ToList();
    }

    /// <summary>
    /// What a reading gave against what it was asked, one verdict per field. A field
    /// whose answer cannot be found on the page is marked as not on the page rather than
    /// wrong or missed.
    /// </summary>
    public static IReadOnlyList<ClaimReadFieldRow> Compare(
        ClaimInvoiceValues read,
        ClaimInvoiceValues answers,
        string? pageText = null)
    {
        // Only the reading has private-use characters mapped back, and a null reading becomes an
        // empty one so that every field reads as not given. The answers are compared as typed.
        read = Normalised(read ?? new ClaimInvoiceValues());
        var page = pageText is null ? null : new PagePrint(pageText);

        return [.. Fields.Select(f =>
        {
            var got = f.Show(read);
            var asked = answers is null ? null : f.Show(answers);

            // The verdict table. Nothing read and nothing asked gives Blank. Nothing read but an
            // answer given gives Missed. A value read with no answer gives Unchecked. A read value
            // that agrees gives Right, and one that does not gives Wrong. A Missed or Wrong whose
            // answer cannot be found on a supplied page is softened to NotOnPage. Without page
            // text it is never softened.
            var verdict = got is null
                ? asked is null
                    ? ClaimReadVerdict.Blank
                    : page is not null && !f.OnPage(answers!, page) ? ClaimReadVerdict.NotOnPage : ClaimReadVerdict.Missed
                : asked is null
                    ? ClaimReadVerdict.Unchecked
                    : f.Same(read, answers!)
                        ? ClaimReadVerdict.Right
                        : page is not null && !f.OnPage(answers!, page) ? ClaimReadVerdict.NotOnPage : ClaimReadVerdict.Wrong;

            return new ClaimReadFieldRow(f.Key, f.Label, got, asked, verdict);
        })];
    }

    /// <summary>
    /// Whether a report reads its invoice the way that invoice is allowed to be read:
    /// at least one answered field is read right, and none is read wrong or missed.
    /// A field whose answer cannot be found on its own page does not count against it.
    /// </summary>
    public static bool ReadsCorrectly(ClaimInvoiceValues? read, ClaimInvoiceValues answers, string? pageText = null)
    {
        // No answers means nothing to read right against, so this is always false.
        if (answers is null) return false;

        var rows = Compare(read!, answers, pageText);

        // A reading with no Right field fails even when nothing is wrong, so an answer set that
        // checks nothing never passes.
        return rows.Any(r => r.Verdict == ClaimReadVerdict.Right)
               && rows.All(r => r.Verdict is ClaimReadVerdict.Right or ClaimReadVerdict.Unchecked or ClaimReadVerdict.NotOnPage or ClaimReadVerdict.Blank);
    }

    /// <summary>The one-line picture of a report for the log's list.</summary>
    public static string Summary(
        ClaimReadOutcome outcome,
        ClaimInvoiceValues? read,
        ClaimInvoiceValues? answers,
        string? pageText = null)
    {
        // The refusal outcomes have a fixed line. Every other outcome falls through to the field
        // comparison below.
        switch (outcome)
        {
            case ClaimReadOutcome.NeedsOcr: return "No text in the file — a scan or a photo";
            case ClaimReadOutcome.NotAnInvoice: return "Did not read as an invoice";
            case ClaimReadOutcome.Unopenable: return "Would not open as a PDF";
            case ClaimReadOutcome.WrongClient: return "Refused as another client's invoice";
        }

        var wrong = Compare(read!, answers!, pageText)
            .Where(r => r.Verdict == ClaimReadVerdict.Wrong)
            .Select(r => r.Label)
            .ToList();

        var missed = Missed(read, answers, pageText);
        // NotOnPage and Unchecked rows are neither wrong nor missed, so a reading with only those
        // still says everything read.
        if (wrong.Count == 0 && missed.Count == 0) return "Everything read — nothing marked wrong yet";

        var parts = new List<string>();
        if (wrong.Count > 0) parts.Add("Read wrong: " + string.Join(", ", wrong));
        if (missed.Count > 0) parts.Add("Missed: " + string.Join(", ", missed));

        return string.Join(" · ", parts);
    }

    /// <summary>Where a report stands in the workflow — the filter the log is worked from.</summary>
    public static ClaimReadStage StageOf(ClaimReadReportDto report)
    {
        // The workflow status is checked before the outcome, so a fixed or dismissed report leaves
        // its stage whatever the reader said.
        if (report.Status is ClaimReadReportStatus.Fixed) return ClaimReadStage.Fixed;
        if (report.Status is ClaimReadReportStatus.Dismissed) return ClaimReadStage.Dismissed;
        // NotAnInvoice is not a stage of its own here. It goes on to the answers check like a
        // partial read.
        if (report.Outcome is ClaimReadOutcome.NeedsOcr or ClaimReadOutcome.Unopenable) return ClaimReadStage.CannotRead;
        if (report.Answers is null) return ClaimReadStage.NeedsAnswers;

        return ClaimReadStage.WaitingForFix;
    }

    /// <summary>The label a stage shows in the filter and the badge.</summary>
    public static string StageLabel(ClaimReadStage stage) => stage switch
    {
        ClaimReadStage.NeedsAnswers => "Needs answers",
        ClaimReadStage.WaitingForFix => "Waiting for a fix",
        ClaimReadStage.CannotRead => "Cannot be read",
        ClaimReadStage.Fixed => "Fixed",
        ClaimReadStage.Dismissed => "Dismissed",
        _ => stage.ToString()
    };

    /// <summary>What a report is, for telling finished reports from open ones and naming the wrong ones.</summary>
    public static ClaimReadKind KindOf(ClaimReadReportDto report)
    {
        if (report.Status is ClaimReadReportStatus.Fixed) return ClaimReadKind.Fixed;
        if (report.Status is ClaimReadReportStatus.Dismissed) return ClaimReadKind.Dismissed;

        return report.Outcome switch
        {
            ClaimReadOutcome.NeedsOcr or ClaimReadOutcome.Unopenable => ClaimReadKind.CannotRead,
            ClaimReadOutcome.NotAnInvoice => ClaimReadKind.NotAnInvoice,
            ClaimReadOutcome.WrongClient when !SameClient(report.ClientName, report.Answers?.ClientName) => ClaimReadKind.WrongClient,
            _ => ClaimReadKind.ToFix
        };
    }

    // A refused invoice is only the wrong client when the client on record and the
    // client in the answers are not the same person — by name, or as the same person
    // written another way. With either name missing it stays the wrong client.
    private static bool SameClient(string? record, string? answer)
        => !string.IsNullOrWhiteSpace(record) && !string.IsNullOrWhiteSpace(answer)
           && (NamesAgree(record, answer) || ClaimImportFit.SamePerson(record, answer));

    /// <summary>The label a kind shows in the log's list and its badge.</summary>
    public static string KindLabel(ClaimReadKind kind) => kind switch
    {
        ClaimReadKind.ToFix => "To fix",
        ClaimReadKind.NotAnInvoice => "Not an invoice",
        ClaimReadKind.WrongClient => "Wrong client",
        ClaimReadKind.CannotRead => "Cannot read",
        ClaimReadKind.Fixed => "Fixed",
        ClaimReadKind.Dismissed => "Dismissed",
        _ => kind.ToString()
    };

    /// <summary>
    /// What the last automatic read concluded, for the tab to show against a report —
    /// or null when it has never been read. "No answers to check it against" is a
    /// conclusion in its own right: a read that ran but had nothing to agree with it.
    /// </summary>
    public static string? CheckedVerdict(ClaimReadReportDto report)
    {
        if (report.CheckedAt is null) return null;

        // The file's own failure is reported before the answers are looked at, so a report with no
        // answers whose file cannot be read still says so.
        if (CannotRead(report.CheckedOutcome)) return "still cannot read it";
        if (report.Answers is null) return "no answers to check against";

        if (ReadsCorrectly(report.Checked, report.Answers, report.PageText)) return "reads it right";

        // NotOnPage rows are not counted, so the number can be 0 for a read that failed only
        // because nothing was read right.
        var wrong = Compare(report.Checked!, report.Answers, report.PageText)
            .Count(r => r.Verdict is ClaimReadVerdict.Wrong or ClaimReadVerdict.Missed);

        return $"{wrong} wrong or missed";
    }

    /// <summary>
    /// The one-line report of a background read just finished. The verdict reads against
    /// the new version; a report that reads right and was marked fixed by that read says so.
    /// One that was fixed before and does not read right now says it is open again, too.
    /// </summary>
    public static string ReadAgainLine(ClaimReadReportDto before, ClaimReadReportDto after, string version)
    {
        // CannotRead is true only for a non-null outcome, so the Value here is always present.
        if (CannotRead(after.CheckedOutcome))
            return version + " still cannot read it: " + OutcomeLabel(after.CheckedOutcome!.Value).ToLowerInvariant() + ".";

        if (after.Answers is null)
            return "Read with " + version + ". There are no answers yet to check it against.";

        if (ReadsCorrectly(after.Checked, after.Answers, after.PageText))
        {
            // A report that was already fixed before this read only confirms it. The "marked
            // fixed" wording is kept for a report this read itself fixed.
            if (before.Status == ClaimReadReportStatus.Fixed)
                return "Read with " + version + ": still right.";

            return after.Status == ClaimReadReportStatus.Fixed
                ? $"Read with {version}: every answered value is right. Marked fixed in {version}."
                : $"Read with {version}: every answered value is right.";
        }

        // This counts the same way as CheckedVerdict: wrong plus missed, leaving out rows whose
        // answer is not on the page.
        var wrong = Compare(after.Checked, after.Answers, after.PageText)
            .Count(r => r.Verdict is ClaimReadVerdict.Wrong or ClaimReadVerdict.Missed);

        var line = $"Read with {version}: {wrong} {(wrong == 1 ? "value" : "values")} still wrong or missed.";

        // The report is said to be reopened only when it went from Fixed to Open across this read.
        return before.Status == ClaimReadReportStatus.Fixed && after.Status == ClaimReadReportStatus.Open
            ? line + " It was fixed, so it is open again."
            : line;
    }

    /// <summary>
    /// What the last automatic read said for a report, one line, for the tab's line under
    /// the read — the version that wrote it and what it concluded, or "not read again"
    /// while no automatic read has run.
    /// </summary>
    public static string CheckedLine(ClaimReadReportDto report)
    {
        var verdict = CheckedVerdict(report);
        if (verdict is null) return "Not read again";

        // A check with no recorded version still shows a line, with "Read again" standing in its
        // place.
        var version = string.IsNullOrWhiteSpace(report.CheckedVersion) ? "Read again" : report.CheckedVersion;

        return version + " · " + verdict;
    }

    /// <summary>
    /// Everything a report was being judged against, for the log's copy — the reading, the
    /// row's own last read and that read against the answers, the answers, the note, what
    /// the claim form said, and the page text both readings were run off, so a read can be
    /// tried again against exactly what it read. A label reads "—" where it is empty, so a
    /// pasted message is still legible.
    /// </summary>
    public static string CopyText(ClaimReadReportDto report)
    {
        var sb = new StringBuilder();

        sb.AppendLine($"CLAIM READER — UNREAD INVOICE #{report.Id}");
        sb.AppendLine($"File: {report.FileName}");
        // No document id means the file was reported but never stored.
        sb.AppendLine($"Stored as document: {(report.DocumentId?.ToString() ?? "— (the upload did not land)")}");
        sb.AppendLine($"Reader: {OutcomeLabel(report.Outcome)}");
        sb.AppendLine($"Stage: {StageLabel(StageOf(report))}");
        sb.AppendLine($"Read by app version: {report.AppVersion ?? "not recorded"}");
        sb.AppendLine(report.CheckedAt is null
            ? "Last read again: never"
            : $"Last read again: {report.CheckedVersion ?? "version not recorded"} on {report.CheckedAt.Value:yyyy-MM-dd HH:mm} — {CheckedVerdict(report)}");
        sb.AppendLine($"Reported: {report.ReportedAt:yyyy-MM-dd HH:mm} by {report.ReportedByName ?? "unknown"}"
                      + (report.Source == ClaimReadReportSource.Captured ? " from a claim form" : " dropped on the tab"));
        sb.AppendLine("Answers: " + (report.Answers is null ? "none yet" : report.AnswersFromClaim ? "from the saved claim" : "typed on the tab"));
        sb.AppendLine();

        // The latest automatic read is compared against the answers once. Each row of the original
        // reading then finds its fresh row by field key.
        var checkedRows = report.CheckedAt is null ? null : Compare(report.Checked, report.Answers, report.PageText);

        sb.AppendLine(checkedRows is null ? "READ vs RIGHT ANSWER" : "READ vs READ NOW vs RIGHT ANSWER");
        foreach (var row in Compare(report.Read, report.Answers, report.PageText))
        {
            var fresh = checkedRows?.FirstOrDefault(r => r.Key == row.Key);
            // With a later read, the verdict shown is the later read's, not the original
            // reading's.
            sb.AppendLine(fresh is null
                ? $"{row.Label}: read {row.Read ?? "—"} | answer {row.Answer ?? "—"} | {CopyWord(row.Verdict)}"
                : $"{row.Label}: read {row.Read ?? "—"} | now {fresh.Read ?? "—"} | answer {row.Answer ?? "—"} | {CopyWord(fresh.Verdict)}");
        }

        sb.AppendLine();
        sb.AppendLine("NOTE");
        sb.AppendLine(report.Note is { Length: > 0 } note ? note : "None.");

        sb.AppendLine();
        sb.AppendLine("WHAT THE CLAIM FORM SAID");
        sb.AppendLine(report.FormSummary is { Length: > 0 } form ? form : "— (not reported from a claim form)");

        sb.AppendLine();
        sb.AppendLine("PAGE TEXT — one line per row, cells separated by two spaces");
        sb.AppendLine(report.PageText is { Length: > 0 } text ? text : "— (no text layer)");

        return sb.ToString();
    }

    /// <summary>
    /// Several reports copied into one message, each under the same banner as a
    /// single-report copy, separated by a rule — what "copy all" puts on the clipboard.
    /// </summary>
    public static string CopyAll(IEnumerable<ClaimReadReportDto> reports)
    {
        var list = reports.ToList();
        var sb = new StringBuilder();

        // The count heads the message, so a pasted batch says how many reports follow.
        sb.AppendLine($"{list.Count} UNREAD {(list.Count == 1 ? "INVOICE" : "INVOICES")} WAITING FOR A FIX");
        foreach (var report in list)
        {
            sb.AppendLine();
            // A 72-character rule between reports keeps each pasted report visibly apart.
            sb.AppendLine(new string('=', 72));
            sb.AppendLine();
            sb.Append(CopyText(report));
        }

        return sb.ToString();
    }

    private static string CopyWord(ClaimReadVerdict verdict) => verdict switch
    {
        ClaimReadVerdict.Right => "right",
        ClaimReadVerdict.Wrong => "WRONG",
        ClaimReadVerdict.Missed => "MISSED",
        ClaimReadVerdict.Unchecked => "not checked",
        ClaimReadVerdict.NotOnPage => "not on the page",
        _ => "blank"
    };

    /// <summary>The label an outcome shows in a list and a badge.</summary>
    public static string OutcomeLabel(ClaimReadOutcome outcome) => outcome switch
    {
        ClaimReadOutcome.Partial => "Partly read",
        ClaimReadOutcome.Garbled => "Nothing read",
        ClaimReadOutcome.NeedsOcr => "Scan, no text",
        ClaimReadOutcome.NotAnInvoice => "Not read as an invoice",
        ClaimReadOutcome.WrongClient => "Refused, wrong client",
        ClaimReadOutcome.Unopenable => "Would not open",
        ClaimReadOutcome.Read => "Read, but wrong",
        _ => outcome.ToString()
    };

    /// <summary>The label a workflow status shows.</summary>
    public static string StatusLabel(ClaimReadReportStatus status) => status switch
    {
        ClaimReadReportStatus.Open => "Open",
        ClaimReadReportStatus.Fixed => "Fixed",
        ClaimReadReportStatus.Dismissed => "Dismissed",
        _ => status.ToString()
    };

    /// <summary>
    /// One row of answer-form text boxes turned into the values an invoice is read as.
    /// Nothing is inferred: a box left blank is not in the values. Null when no box holds
    /// a value.
    /// </summary>
    /// <param name="typed">
    /// The text of the answer form's boxes, keyed by the same keys as
    /// <see cref="FieldKeys"/>.
    /// </param>
    /// <param name="refusal">Why the values could not be made — null when values are returned.</param>
    public static ClaimInvoiceValues? FromTyped(IReadOnlyDictionary<string, string> typed, out string? refusal)
    {
        refusal = null;

        string? Text(string key)
            => typed.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;

        // The boxes are parsed in this order and the first refusal wins: amount, then From, then
        // To. The text boxes cannot refuse.
        if (!TryAmount(Text("amount"), out var amount))
        {
            refusal = "The amount reads like 1840.00.";
            return null;
        }
        if (!TryDay(Text("from"), out var from))
        {
            refusal = "From reads like 1/08/2026.";
            return null;
        }
        if (!TryDay(Text("to"), out var to))
        {
            refusal = "To reads like 14/08/2026.";
            return null;
        }

        var values = new ClaimInvoiceValues
        {
            InvoiceNumber = Text("invoice"),
            Amount = amount,
            From = from,
            To = to,
            PayeeName = Text("payee"),
            PayeeGstNumber = Text("payeegst"),
            ClientName = Text("client"),
            NhiNumber = Text("nhi"),
            BankAccount = Text("bank")
        };

        // A form with every box blank yields null, not an empty set of values.
        return Fields.Any(f => f.Show(values) is not null) ? values : null;
    }

    private static readonly string[] DayFormats =
        ["d/M/yyyy", "d/M/yy", "yyyy-MM-dd", "d-M-yyyy", "d.M.yyyy", "d MMM yyyy", "d MMMM yyyy"];

    /// <summary>
    /// An amount as typed — "1840", "1,840.00", "$1 840.00" — as dollars, or null for empty text.
    /// </summary>
    public static bool TryAmount(string? text, out decimal? value)
    {
        value = null;
        // Blank text is accepted as "no amount", not refused.
        if (string.IsNullOrWhiteSpace(text)) return true;

        // Only digits, minus signs and dots survive, so "$1 840.00" and "1,840.00" both become
        // "1840.00". A comma used as a decimal point is dropped as a thousands separator.
        var digits = new string(text!.Where(c => char.IsDigit(c) || c is '-' or '.').ToArray());
        if (decimal.TryParse(digits, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed))
        {
            // The amount is held to cents, as the page shows it. Decimal.Round rounds a midpoint
            // to the even cent, so 1840.005 becomes 1840.00.
            value = decimal.Round(parsed, 2);
            return true;
        }

        return false;
    }

    /// <summary>
    /// A date as typed — 1/08/2026, 01/08/2026, 2026-08-01, 1 Aug 2026 — at midnight, or null
    /// for empty text.
    /// </summary>
    public static bool TryDay(string? text, out DateTime? value)
    {
        value = null;
        if (string.IsNullOrWhiteSpace(text)) return true;

        // A single "d" or "M" also parses two digits, so "01/08/2026" matches "d/M/yyyy". The
        // en-NZ culture supplies the month names for "1 Aug 2026".
        if (DateTime.TryParseExact(text.Trim(), DayFormats, CultureInfo.GetCultureInfo("en-NZ"), DateTimeStyles.None, out var parsed))
        {
            // Any time of day is dropped, so Same can compare dates alone.
            value = parsed.Date;
            return true;
        }

        return false;
    }

    /// <summary>A date the way a person reads it in New Zealand: 1/08/2026, or nothing at all.</summary>
    public static string? Day(DateTime? day) => day?.ToString("d/MM/yyyy", CultureInfo.InvariantCulture);

    /// <summary>A name in lower case, letters and digits only, its words in order and company words dropped.</summary>
    private static string NameKey(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return string.Empty;

        var letters = new string(name.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray());

        // Company words are dropped wherever they sit. For example, "The Smith Trust Ltd" keys as
        // "smith". A name made only of such words keys as "".
        return string.Join(' ', letters.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(w => !CompanyWords.Contains(w)));
    }

    // The page text reduced a few ways, so an answer can be looked for on the page
    // however it was printed.
    private sealed class PagePrint
    {
        private readonly string _text;
        private readonly string _loose;
        private readonly string _numbers;
        private readonly string _nhi;
        private readonly HashSet<string> _words;

        public PagePrint(string text)
        {
            var page = Unmapped(text)!;
            // The page is lower-cased and every run of whitespace is collapsed to one space. Line
            // breaks and the two-space cell gaps then cannot split "1 aug 2026" or "1,840.00"
            // apart. HasDay lowercases its shapes to match.
            _text = string.Join(' ', page.ToLowerInvariant().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
            _loose = Loose(page);
            // Spaces, hyphens and all other whitespace are removed, but dots and slashes stay. A
            // bank account printed "12-3456-0123456-00" is held here as its bare digits.
            _numbers = new string(page.Where(c => c is not (' ' or '-') && !char.IsWhiteSpace(c)).ToArray());
            // Upper-cased with whitespace removed, to match an NHI typed in either case or with
            // spaces.
            _nhi = new string(page.ToUpperInvariant().Where(c => !char.IsWhiteSpace(c)).ToArray());
            // Every run of letters and digits on the page becomes one lower-case word, for
            // HasName's whole-word lookups.
            _words = new string(page.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray())
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .ToHashSet();
        }

        public bool HasInvoiceNumber(string? answer)
        {
            // An empty invoice answer, or one made only of punctuation, reduces to "" and counts
            // as found, so it never marks the field not on the page.
            var ask = Loose(answer);
            return ask.Length == 0 || _loose.Contains(ask);
        }

        // The amount with its thousands commas and without, with its cents and, for a
        // whole amount, without them.
        public bool HasAmount(decimal? answer)
        {
            if (answer is not { } amount) return true;

            // 1840 gives "1,840.00", "1840.00", "1,840" and "1840". 1840.5 gives only "1,840.50"
            // and "1840.50", because a part-dollar amount is never printed without its cents.
            var prints = new List<string> { amount.ToString("#,##0.00", CultureInfo.InvariantCulture), amount.ToString("0.00", CultureInfo.InvariantCulture) };
            if (amount == decimal.Truncate(amount))
            {
                prints.Add(amount.ToString("#,##0", CultureInfo.InvariantCulture));
                prints.Add(amount.ToString("0", CultureInfo.InvariantCulture));
            }

            // This is a plain substring search, so an amount of 40 is also found inside
            // "1,840.00".
            return prints.Any(s => _text.Contains(s, StringComparison.Ordinal));
        }

        // Every shape a date is printed or typed in, the ordinals, and where September is too.
        public bool HasDay(DateTime? answer)
        {
            if (answer is not { } day) return true;

            // Some of the shapes carry no year, so an answer is found in those too.
            var prints = DayShapes.Select(f => day.ToString(f, CultureInfo.InvariantCulture)).ToList();

            // Only September gets the "Sept" spelling. The four-letter form is made from each
            // "Sep" shape, leaving the "September" shapes as they are. For example, "1 Sep 2026"
            // adds "1 Sept 2026".
            if (day.Month == 9) prints.AddRange(prints.Where(s => s.Contains("Sep") && !s.Contains("September")).Select(s => s.Replace("Sep", "Sept")).ToList());

            // The ordinal forms carry no year. For example, 1 August gives "1st Aug" and "1st
            // August", and 22 September also gives "22nd Sept".
            var ordinals = day.Day + Suffix(day.Day);
            foreach (var month in day.Month == 9 ? new[] { "MMM", "MMMM", "Sept" } : new[] { "MMM", "MMMM" })
            {
                var name = month == "Sept" ? "Sept" : day.ToString(month, CultureInfo.InvariantCulture);
                prints.Add(ordinals + " " + name);
            }

            return prints.Any(s => _text.Contains(s.ToLowerInvariant(), StringComparison.Ordinal));
        }

        // A name is on the page when any of its words of three letters or more is,
        // once case and punctuation have been set aside.
        public bool HasName(string? answer)
        {
            // Only words of three or more letters with no digits are looked for, so initials and
            // numbers in a name cannot match stray text on the page. A name with no such word
            // counts as on the page.
            var words = NameKey(answer).Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Where(w => w.Length >= 3 && w.All(char.IsLetter))
                .ToList();

            // One shared word is enough. "Jane Smith" is on a page that prints only "Smith".
            return words.Count == 0 || words.Any(_words.Contains);
        }

        // The number's digits, found in the page with its spaces and hyphens taken out —
        // or found without a leading zero the page may have left off.
        public bool HasNumber(string? answer)
        {
            var digits = Digits(answer);
            if (digits.Length == 0) return true;

            // A search on digits only, so separators on either side do not matter. For example, an
            // answer of "0123456" is also found where the page printed "123456".
            return _numbers.Contains(digits, StringComparison.Ordinal)
                   || digits[0] == '0' && digits.Length > 1 && _numbers.Contains(digits[1..], StringComparison.Ordinal);
        }

        public bool HasNhi(string? answer)
        {
            var ask = new string((answer ?? string.Empty).ToUpperInvariant().Where(c => !char.IsWhiteSpace(c)).ToArray());
            return ask.Length == 0 || _nhi.Contains(ask, StringComparison.Ordinal);
        }

        private static readonly string[] DayShapes =
            ["d/M/yyyy", "d/MM/yyyy", "dd/MM/yyyy", "d/M/yy", "d/MM/yy", "dd/MM/yy", "yyyy-MM-dd",
             "d-M-yyyy", "d-MM-yyyy", "dd-MM-yyyy", "d.M.yyyy", "d.MM.yyyy", "dd.MM.yyyy", "d.M.yy", "dd.MM.yy",
             "d MMM yyyy", "d MMMM yyyy", "d MMM", "d MMMM", "MMMM d", "d/MMM"];

        private static string Suffix(int day) => day is 1 or 21 or 31 ? "st" : day is 2 or 22 ? "nd" : day is 3 or 23 ? "rd" : "th";
    }

    private static readonly string[] CompanyWords = ["ltd", "limited", "nz", "the", "trust", "inc", "co"];

    public static bool SameInvoiceNumber(string? a, string? b)
    {
        // Two null or punctuation-only numbers both reduce to "" and agree here. Only the core
        // comparison below refuses an empty core.
        if (Loose(a) == Loose(b)) return true;

        // The same core behind different leading letters or zeros.
        var core = InvoiceCore(a);
        return core.Length > 0 && core == InvoiceCore(b);
    }

    /// <summary>
    /// Leading letters go first and then leading zeros, and nothing after them. For example,
    /// "INV-00123" reduces through "inv00123" and "00123" to "123", the same core as "123" or
    /// "A0123". Letters after the first digit stay.
    /// </summary>
    private static string InvoiceCore(string? text) => Loose(text).TrimStart("abcdefghijklmnopqrstuvwxyz".ToCharArray()).TrimStart('0');

    private static string Loose(string? text) => text is null
        ? string.Empty
        : new string(text.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

    private static string Digits(string? text) => text is null ? string.Empty : new string(text.Where(char.IsDigit).ToArray());

    /// <summary>
    /// Characters the PDF draws with private-use codes, brought back to what they stand
    /// for: <c>E088</c> to a hyphen and <c>E092</c> to a colon.
    /// </summary>
    internal static string? Unmapped(string? text)
        => text is null ? null : text.Replace('\uE088', '-').Replace('\uE092', ':');

    private static ClaimInvoiceValues Normalised(ClaimInvoiceValues v) => new()
    {
        InvoiceNumber = Unmapped(v.InvoiceNumber),
        Amount = v.Amount,
        From = v.From,
        To = v.To,
        GstShown = v.GstShown,
        PayeeName = Unmapped(v.PayeeName),
        PayeeGstNumber = Unmapped(v.PayeeGstNumber),
        ClientName = Unmapped(v.ClientName),
        NhiNumber = Unmapped(v.NhiNumber),
        BankAccount = Unmapped(v.BankAccount)
    };
}
