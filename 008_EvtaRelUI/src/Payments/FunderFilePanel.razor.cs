/*
 * Runs a four-stage panel that reads a funder's CSV in the browser, asks the API for a preview,
 * shows that preview, and only on a button press asks the API to apply the same request. ReadAsync
 * moves the panel from Drop to Read or Bad. RecordAsync moves it from Read to Done, or back to
 * Drop inside a run. Again and CancelAsync return it to Drop. The FunderFileRequest built for the
 * preview is kept in _request and sent unchanged to ApplyFunderFileAsync, so what is recorded
 * comes from the content that was previewed. _busy is set around each API call and disables the
 * pickers, guarded buttons and drop zone.
 */
namespace EvtaRel.UI.Payments;

using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding.Invoicing;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// Loads the funder's results CSV against a run, and records the funder's answer.
///
/// It lives in two places and does two different things. On <c>/payments/funding</c> it
/// finds the right run itself: the file names the invoice it answers. Inside a run it
/// applies the file to <em>that</em> run and answers only for its lines.
///
/// The file is read in the browser and previewed first; nothing is recorded until the
/// reader presses the button, so the screen says what is about to happen before anything
/// is recorded.
/// </summary>
public partial class FunderFilePanel : ComponentBase
{
    /// <summary>
    /// A funder's results file: rows of claims, so a run's file stays small. Anything far
    /// larger is the wrong file, and reading it into memory to prove that would cost more
    /// than the warning.
    /// </summary>
    private const long MaxBytes = 4L * 1024 * 1024;

    /// <summary>
    /// Which of the four cards BuildRenderTree draws. It starts at the drop zone, and every reset
    /// returns it there.
    /// </summary>
    private Stage _stage = Stage.Drop;
    /// <summary>
    /// Set as soon as a file is chosen, even an oversized one, so the Bad card can name the file it
    /// refuses.
    /// </summary>
    private string _fileName = string.Empty;
    /// <summary>
    /// The request sent for the preview, kept so that RecordAsync can apply exactly that content.
    /// It is cleared after a successful record so a second press cannot apply it again.
    /// </summary>
    private FunderFileRequest? _request;
    /// <summary>
    /// Only a preview that can be applied is stored here. The Read stage renders nothing unless
    /// this is set.
    /// </summary>
    private FunderFilePreviewDto? _preview;
    /// <summary>
    /// The run returned by the apply call, kept only off-run so the Done card and OpenAsync can use
    /// it.
    /// </summary>
    private InvoiceRunDetailDto? _recorded;
    /// <summary>
    /// Shown one per line on the Bad card. Each failure path in ReadAsync, RecordAsync and their
    /// catch blocks fills it through Bad.
    /// </summary>
    private List<string> _reasons = [];
    /// <summary>
    /// True while a file is being read or an API call is in flight. The pickers, the drop zone and
    /// every guarded button render disabled from it.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// The run the file is applied to. <c>null</c> on <c>/payments/funding</c>, where the
    /// file finds its own.
    /// </summary>
    [Parameter] public int? RunId { get; set; }

    /// <summary>Fires with the refreshed run once the funder's answer is recorded.</summary>
    [Parameter] public EventCallback<InvoiceRunDetailDto> OnRecorded { get; set; }

    /// <summary>Fires once the funder's answer is recorded and the screen offers to open it.</summary>
    [Parameter] public EventCallback OnSaved { get; set; }

    /// <summary>Fires when the reader backs out.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>Opened from one invoice run, whose answer it records.</summary>
    private bool InRun => RunId is not null;

    /// <summary>
    /// Supplied by dependency injection. Its preview and apply calls return a result paired with an
    /// error string, and either one is checked before the other is used.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The hint under the drop zone, worded for the two places the panel lives. Inside a run, rows
    /// match that run's lines. On the funding page, the file name picks the run.
    /// </summary>
    private string DropSub => InRun
        ? "The funder's CSV for this invoice. Each row is matched to a line on this run, and nothing is recorded until you press Record the funder's answer."
        : "The funder's CSV of paid and rejected lines, for DSS QUAVAVAN or DSS SIL. Its name carries the invoice it answers (…_MOH4531-22_IHVariation_CSV.CSV), so it finds its own run.";

    /// <summary>
    /// Builds the one-line "what this file answers" caption used on the Read card and in the Excel
    /// summary. The reference always leads, and each optional part is added only when present.
    /// Start and end must both be set for the period to appear. With only a reference and an
    /// invoiced date, the caption has two parts joined by " · ".
    /// </summary>
    private static string Answers(FunderFilePreviewDto p)
    {
        var parts = new List<string>
        {
            "Answers " + FundingText.Or(p.RunReference),
        };
        if (p.FunderInvoiceNumber is { Length: > 0 } number) parts.Add(number);
        if (p.StreamLabel is { Length: > 0 } stream) parts.Add(stream);
        if (p.PeriodStart is { } from && p.PeriodEnd is { } to)
        {
            parts.Add(FundingText.Range(from, to));
        }
        if (p.InvoicedAt is { } sent) parts.Add("invoiced " + FundingText.Day(sent));
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Singular only for exactly one. Zero reads "0 lines", and 1234 reads "1,234 lines" under a
    /// culture that groups digits with commas, because of the N0 format.
    /// </summary>
    private static string Lines(int n) => n == 1 ? "1 line" : $"{n:N0} lines";

    /// <summary>
    /// A missing amount renders as nothing rather than as zero, so rows without a value show a
    /// blank money cell.
    /// </summary>
    private static string Money(decimal? amount) => amount is { } a ? FundingText.Cents(a) : string.Empty;

    /// <summary>
    /// The difference between the amount the invoice bills for a line and what the funder
    /// paid against it, signed.
    /// </summary>
    private static string Difference(FunderFileRowDto row) => row.Amount is { } a && row.PaidAmount is { } b
        ? FundingText.PaidAgainstInvoiced(a, b)
        : string.Empty;

    /// <summary>
    /// The file as Excel: every row of the funder's results file, not only the ones that
    /// matched a line on the invoice. The unmatched rows are the ones someone has to chase,
    /// so a sheet of matched rows alone would not export the file.
    /// </summary>
    private static Task<byte[]> ExcelAsync(FunderFilePreviewDto p)
    {
        // Fifteen columns in file order. Optional dates and the suggested route become null when
        // absent, so the cell is left empty. The flags are spelled out as Yes or No.
        IReadOnlyList<GridExportPart<FunderFileRowDto>> columns =
        [
            XlsxSheet.Column<FunderFileRowDto>("Row in file", r => r.RowNumber),
            XlsxSheet.Column<FunderFileRowDto>("NHI", r => r.Nhi),
            XlsxSheet.Column<FunderFileRowDto>("Client", r => r.ClientName),
            XlsxSheet.Column<FunderFileRowDto>("Bills against", r => r.Subject),
            XlsxSheet.Column<FunderFileRowDto>("From", r => r.Start is { } d ? FundingText.Day(d) : null),
            XlsxSheet.Column<FunderFileRowDto>("To", r => r.End is { } d ? FundingText.Day(d) : null),
            XlsxSheet.Money<FunderFileRowDto>("Claimed", r => r.Claimed, true),
            XlsxSheet.Money<FunderFileRowDto>("Amount", r => r.Amount, true),
            XlsxSheet.Money<FunderFileRowDto>("Funder paid", r => r.PaidAmount, true),
            XlsxSheet.Column<FunderFileRowDto>("Funder says", r => r.Status),
            XlsxSheet.Column<FunderFileRowDto>("Error code", r => r.ErrorCode),
            XlsxSheet.Column<FunderFileRowDto>("Paid", r => r.Paid ? "Yes" : "No"),
            XlsxSheet.Column<FunderFileRowDto>("Matched a line", r => r.Matched ? "Yes" : "No"),
            XlsxSheet.Column<FunderFileRowDto>("Problem", r => r.Problem),
            XlsxSheet.Column<FunderFileRowDto>("Suggested route", r => r.SuggestedRoute is { } route ? XlsxSheet.Words(route) : null),
        ];

        // The sheet's summary line repeats the Read card's counts. The paid-differently count
        // appears only for SIL files, matching the extra tile the card shows for them.
        var summary = Answers(p) + " · paid " + Lines(p.Paid)
            + (p.IsSil ? ", paid differently " + Lines(p.PaidDifferently) : string.Empty)
            + ", rejected " + Lines(p.Rejected)
            + ", not in the file " + Lines(p.NotInFile);

        // The workbook is built synchronously and wrapped in a completed task to fit the
        // Func<Task<byte[]>> the Excel button takes. Rows are sorted by their row number in the
        // file, so the sheet reads in file order whatever order the preview returned.
        return Task.FromResult(XlsxSheet.Build(
            "Funder results · " + p.FileName, summary, "Funder results", columns,
            p.Rows.OrderBy(r => r.RowNumber).ToList()));
    }

    /// <summary>
    /// The secondary text for a matched row, combining its period and what it bills against. With
    /// both present it reads "period · subject". With either one missing, the other stands alone
    /// with no separator. With neither, it is empty.
    /// </summary>
    private static string Where(FunderFileRowDto row)
    {
        var period = row.Start is { } from && row.End is { } to
            ? FundingText.Range(from, to)
            : string.Empty;
        return row.Subject is { Length: > 0 } subject && period.Length > 0
            ? period + " · " + subject
            : period + (row.Subject ?? string.Empty);
    }

    /// <summary>
    /// Starts with its own separator because it is appended after "NHI …". A row without both dates
    /// adds nothing.
    /// </summary>
    private static string Week(FunderFileRowDto row)
        => row.Start is { } from && row.End is { } to ? " · " + FundingText.Range(from, to) : string.Empty;

    /// <summary>
    /// Ends with its own separator because it is prepended to the funder's status text. An empty or
    /// missing code adds nothing.
    /// </summary>
    private static string Code(FunderFileRowDto row)
        => row.ErrorCode is { Length: > 0 } code ? code + " · " : string.Empty;

    /// <summary>
    /// Picks the Done card's second line from whether the run carries a funder summary and whether
    /// it is SIL. The four tuple cases cover every combination. Only SIL counts include paid
    /// differently, and only non-SIL wording mentions routing rejected lines.
    /// </summary>
    private static string DoneSub(InvoiceRunDetailDto run) => (run.Funder, run.Run.IsSil) switch
    {
        ({ } f, true) => $"{f.Paid:N0} paid, {f.PaidDifferently:N0} paid differently, {f.Rejected:N0} rejected, {f.NotInFile:N0} not in the file.",
        ({ } f, false) => $"{f.Paid:N0} paid, {f.Rejected:N0} rejected, {f.NotInFile:N0} not in the file. The rejected lines wait on the run for a route.",
        (null, true) => "Each line on the run says what the funder answered.",
        (null, false) => "The rejected lines wait on the run for a route.",
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // One wrapper div, whatever the stage. data-compact lets the styles shrink the panel when
        // it sits inside a run.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pi-funder");
        builder.AddAttribute(2, "data-compact", InRun ? "1" : "0");
        // Each stage gets its own sequence number so the diffing never mistakes one card for
        // another. Read and Done also require their data; if it is missing, the stage falls
        // through and only the empty wrapper renders.
        switch (_stage)
        {
            case Stage.Drop:
                RenderDrop(builder, 3);
                break;
            case Stage.Read when _preview is { } preview:
                RenderRead(builder, 4, preview);
                break;
            case Stage.Bad:
                RenderBad(builder, 5);
                break;
            case Stage.Done when _recorded is { } run:
                RenderDone(builder, 6, run);
                break;
        }
        builder.CloseElement();
    }

    private void RenderDrop(RenderTreeBuilder builder, int sequence)
    {
        // Each helper opens a region so its own sequence numbers can restart at 0 without clashing
        // with the caller's.
        builder.OpenRegion(sequence);
        builder.OpenComponent<DsFileDrop>(0);
        builder.AddComponentParameter(1, "Class", "pi-funder-drop");
        // The drop zone is turned off while a read is in progress, so a second file cannot start
        // over the first.
        builder.AddComponentParameter(2, "Enabled", !_busy);
        builder.AddComponentParameter(3, "data-drop-hint", "Drop the funder's results file");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "span");
            content.AddAttribute(1, "class", "pi-funder-drop-text");
            content.AddMarkupContent(2, "<span class=\"pi-funder-drop-t\">Drop the funder's results file here</span>");
            content.OpenElement(3, "span");
            content.AddAttribute(4, "class", "fp-k");
            content.AddContent(5, DropSub);
            content.CloseElement();
            content.CloseElement();
            // The file input sits inside the label, so clicking anywhere on the label text opens
            // the browser's file chooser.
            content.OpenElement(6, "label");
            content.AddAttribute(7, "class", "fp-btn pi-funder-file");
            content.AddContent(8, _busy ? "Reading…" : "Choose the file");
            FilePicker(content, 9, "Choose the funder's results file");
            content.CloseElement();
            // Cancel is offered only inside a run. On the funding page CancelAsync would just
            // reset to Drop, which is where the panel already is.
            if (InRun)
            {
                Button(content, 10, "Cancel", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync), primary: false, guarded: true);
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderRead(RenderTreeBuilder builder, int sequence, FunderFilePreviewDto preview)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pi-funder-card");
        builder.AddAttribute(2, "role", "status");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "pi-funder-id");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "pi-funder-name");
        builder.AddContent(7, preview.FileName);
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "fp-k");
        builder.AddContent(10, Answers(preview));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pi-funder-tiles");
        // The tiles split the file by outcome, each showing a line count and its total. Rejected
        // is always toned as a warning. Paid differently is shown only for SIL files and is toned
        // only when it has at least one line.
        Tile(builder, 13, "Paid", null,
            Lines(preview.Paid) + " · " + FundingText.Cents(preview.PaidAmount));
        if (preview.IsSil)
        {
            Tile(builder, 14, "Paid differently", preview.PaidDifferently > 0 ? "warn" : null,
                Lines(preview.PaidDifferently) + " · " + FundingText.Cents(preview.PaidDifferentlyPaid)
                + " of " + FundingText.Cents(preview.PaidDifferentlyAmount));
        }
        Tile(builder, 15, "Rejected", "warn",
            Lines(preview.Rejected) + " · " + FundingText.Cents(preview.RejectedAmount));
        Tile(builder, 16, "Not in the file", null,
            Lines(preview.NotInFile) + " · " + FundingText.Cents(preview.NotInFileAmount));
        // An empty flexible span pushes the Excel button to the right end of the tile row.
        builder.AddMarkupContent(17, "<span style=\"flex:1\"></span>");
        builder.OpenComponent<DsExcelButton>(18);
        builder.AddComponentParameter(19, "Label", "Funder results file");
        builder.AddComponentParameter(20, "Note", $"{preview.Rows.Count} rows");
        builder.AddComponentParameter(21, "FileName", "Funder results " + Path.GetFileNameWithoutExtension(preview.FileName));
        // A delegate is passed rather than bytes, so no workbook is built while rendering;
        // ExcelAsync runs only when the button asks for it.
        builder.AddComponentParameter(22, "Build", new Func<Task<byte[]>>(() => ExcelAsync(preview)));
        // A file with no rows has nothing to export, so the button is disabled.
        builder.AddComponentParameter(23, "Disabled", preview.Rows.Count == 0);
        builder.AddComponentParameter(24, "Title", "Export every row in the file to Excel, as read and matched");
        builder.CloseComponent();
        builder.CloseElement();

        // Three lists follow, each drawn only if it has rows. Paid-differently rows show what the
        // funder paid as their amount. Rejected and unmatched rows show the invoiced amount.
        Rows(builder, 25, "Paid differently",
            preview.Rows.Where(r => r.Outcome == InvoiceMatchResult.PaidDifferently).ToList(),
            r => FundingText.Or(r.ClientName),
            Where,
            (detail, r) =>
            {
                detail.OpenElement(0, "span");
                detail.AddAttribute(1, "class", "fp-k");
                detail.AddContent(2, "Paid " + Money(r.PaidAmount) + " of " + Money(r.Amount) + " · " + Difference(r));
                detail.CloseElement();
            },
            r => r.PaidAmount);

        Rows(builder, 26, "Rejected, in the funder's words",
            preview.Rows.Where(r => r.Outcome == InvoiceMatchResult.Rejected).ToList(),
            r => FundingText.Or(r.ClientName),
            Where,
            (detail, r) =>
            {
                detail.OpenElement(0, "span");
                detail.AddAttribute(1, "class", "pi-funder-rw");
                detail.AddContent(2, Code(r) + r.Status);
                detail.CloseElement();
                if (r.SuggestedRoute is { } route)
                {
                    detail.OpenElement(3, "span");
                    detail.AddAttribute(4, "class", "fp-k");
                    // The route's display label is lower-cased to sit inside the sentence after
                    // "Suggested:".
                    detail.AddContent(5, "Suggested: " + FunderRejectionRules.Choice(route).ToLowerInvariant());
                    detail.CloseElement();
                }
            },
            r => r.Amount);

        Rows(builder, 27, "Matching no line",
            preview.Rows.Where(r => !r.Matched).ToList(),
            r => "Row " + r.RowNumber,
            r => "NHI " + r.Nhi + Week(r),
            (detail, r) =>
            {
                detail.OpenElement(0, "span");
                detail.AddAttribute(1, "class", "fp-k");
                // Any trailing periods are trimmed before ". It is not recorded." is added, so
                // "Unknown NHI." becomes "Unknown NHI. It is not recorded." with a single full
                // stop. A row with no stated problem gets the generic wording.
                detail.AddContent(2, (r.Problem ?? "It matches no line on the invoice").TrimEnd('.') + ". It is not recorded.");
                detail.CloseElement();
            },
            r => r.Amount);

        // Each warning gets its own footer with the same fixed tag. Reusing sequence numbers
        // inside a loop is allowed, because the diff compares each iteration's frames in order.
        foreach (var warning in preview.Warnings)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "pi-funder-foot");
            builder.AddMarkupContent(30, "<span class=\"pi-funder-tag\">File total differs</span>");
            builder.OpenElement(31, "span");
            builder.AddContent(32, warning);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "fp-decide");
        // Both decision buttons are guarded, so neither can fire while the apply call is in
        // flight.
        Button(builder, 35, "Record the funder's answer", EventCallback.Factory.Create<MouseEventArgs>(this, RecordAsync), primary: true, guarded: true);
        Button(builder, 36, "Cancel", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync), primary: false, guarded: true);
        builder.AddMarkupContent(37, "<span class=\"pgap\"></span>");
        builder.AddMarkupContent(38, "<span class=\"fp-k\">Nothing is recorded until you press Record.</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderBad(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pi-funder-card");
        builder.AddAttribute(2, "data-bad", "1");
        builder.AddAttribute(3, "role", "alert");

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "pi-funder-id");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "pi-funder-name");
        builder.AddContent(8, _fileName);
        builder.CloseElement();
        builder.AddMarkupContent(9, "<span class=\"pi-funder-rt\">This file cannot be recorded</span>");
        // Lists every reason collected by Bad. One API error gives one line, and preview problems
        // give one line each.
        foreach (var reason in _reasons)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "fp-k");
            builder.AddContent(12, reason);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "fp-decide");
        // The Bad card offers a fresh picker directly, so a new file goes straight back through
        // ReadAsync without a return to the drop zone.
        builder.OpenElement(15, "label");
        builder.AddAttribute(16, "class", "fp-btn pi-funder-file");
        builder.AddContent(17, "Choose another file");
        FilePicker(builder, 18, "Choose another file");
        builder.CloseElement();
        // Unlike the drop zone, the Bad card offers Cancel in both places. Off-run it simply
        // clears back to the drop zone.
        Button(builder, 19, "Cancel", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync), primary: false, guarded: true);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderDone(RenderTreeBuilder builder, int sequence, InvoiceRunDetailDto run)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pi-funder-drop");
        builder.AddAttribute(2, "data-done", "1");
        builder.AddAttribute(3, "role", "status");
        builder.AddMarkupContent(4, "<span class=\"pi-funder-done\" aria-hidden=\"true\">✓</span>");

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "pi-funder-drop-text");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "pi-funder-drop-t");
        // The heading names both the run's reference and the funder's invoice number, so the
        // reader can see which run the file found for itself.
        builder.AddContent(9, "Funder's answer recorded on " + run.Run.Reference + " · " + run.Run.FunderInvoiceNumber);
        builder.CloseElement();
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "fp-k");
        builder.AddContent(12, DoneSub(run));
        builder.CloseElement();
        builder.CloseElement();

        // The Done buttons are not guarded: nothing is in flight by the time this card shows.
        Button(builder, 13, "Open the run", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync), primary: false, guarded: false);
        Button(builder, 14, "Load another file", EventCallback.Factory.Create<MouseEventArgs>(this, Again), primary: false, guarded: false);

        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void Tile(RenderTreeBuilder builder, int sequence, string label, string? tone, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "pi-funder-tile");
        // With no tone, the attribute is left off altogether, so the styles apply their default
        // look.
        if (tone is not null) builder.AddAttribute(2, "data-tone", tone);
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "fp-k");
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "pi-funder-tv");
        builder.AddContent(8, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws a headed list of rows. The caller supplies how each row's title, location text, detail
    /// and right-hand amount are produced. An empty list draws nothing, not even the heading.
    /// </summary>
    private static void Rows(
        RenderTreeBuilder builder,
        int sequence,
        string heading,
        List<FunderFileRowDto> rows,
        Func<FunderFileRowDto, string> title,
        Func<FunderFileRowDto, string> where,
        Action<RenderTreeBuilder, FunderFileRowDto> detail,
        Func<FunderFileRowDto, decimal?> amount)
    {
        if (rows.Count == 0) return;

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pi-funder-rows");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "pi-funder-sh");
        builder.AddContent(4, heading);
        builder.CloseElement();
        foreach (var row in rows)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "pi-funder-row");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "pi-funder-rb");
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "pi-funder-rt");
            builder.AddContent(11, title(row));
            builder.AddContent(12, " ");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "fp-k");
            builder.AddContent(15, where(row));
            builder.CloseElement();
            builder.CloseElement();
            // The detail callback writes with its own sequence numbers starting at 0. The inner
            // region keeps those numbers apart from the row's frames around it.
            builder.OpenRegion(16);
            detail(builder, row);
            builder.CloseRegion();
            builder.CloseElement();
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "pi-funder-rm");
            // The amount selector differs per list; a null amount leaves the money column blank
            // through Money.
            builder.AddContent(19, Money(amount(row)));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void FilePicker(RenderTreeBuilder builder, int sequence, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<InputFile>(0);
        builder.AddComponentParameter(1, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ReadAsync));
        // The accept filter only steers the browser's chooser. The content is still checked by the
        // preview call.
        builder.AddComponentParameter(2, "accept", ".csv,text/csv");
        builder.AddComponentParameter(3, "disabled", _busy);
        builder.AddComponentParameter(4, "aria-label", label);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void Button(RenderTreeBuilder builder, int sequence, string text, EventCallback<MouseEventArgs> onClick, bool primary, bool guarded)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "fp-btn");
        if (primary) builder.AddAttribute(3, "data-primary", "1");
        // Blazor omits a boolean attribute whose value is false, so a guarded button is disabled
        // only while _busy is true.
        if (guarded) builder.AddAttribute(4, "disabled", _busy);
        builder.AddAttribute(5, "onclick", onClick);
        builder.AddContent(6, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private async Task ReadAsync(InputFileChangeEventArgs e)
    {
        // Recorded before the size check so that even a refused file is named on the Bad card.
        _fileName = e.File.Name;

        // Rejects from the size the browser reports, without reading a byte. MaxBytes is 4 × 1024
        // × 1024 = 4,194,304 bytes.
        if (e.File.Size > MaxBytes)
        {
            Bad(["That file is far larger than the funder's results file. Check it is the right one."]);
            return;
        }

        // Blazor re-renders when an async handler first yields, so "Reading…" and the disabled
        // controls appear while the file is read and previewed.
        _busy = true;
        try
        {
            string content;
            // The limit is passed again because OpenReadStream otherwise refuses anything above
            // its own much smaller default of 512,000 bytes.
            await using (var stream = e.File.OpenReadStream(MaxBytes))
            using (var reader = new StreamReader(stream))
            {
                content = await reader.ReadToEndAsync();
            }

            // The request carries RunId, which is null on the funding page. That is how the same
            // API call either applies to one run or finds the run from the file.
            _request = new FunderFileRequest { FileName = e.File.Name, Content = content, RunId = RunId };
            (var preview, var error) = await Api.PreviewFunderFileAsync(_request);

            // A transport or server error is shown as the only reason, and the preview is
            // discarded.
            if (error is not null)
            {
                Bad([error]);
                return;
            }

            // A preview that cannot be applied shows its own problems if it lists any. Otherwise,
            // or if no preview came back, a single generic reason is shown.
            if (preview is null || !preview.CanApply)
            {
                Bad(preview?.Problems is { Count: > 0 } taken
                    ? taken
                    : ["Nothing in the file matches a line on the invoice."]);
                return;
            }

            _preview = preview;
            _stage = Stage.Read;
        }
        catch (Exception ex)
        {
            // Any failure while reading or calling the API, including one from the stream, lands
            // on the Bad card instead of escaping the handler.
            Bad([ex.ToUserMessage()]);
        }
        finally
        {
            // Cleared on every path, so the controls come back however the read ended.
            _busy = false;
        }
    }

    /// <summary>
    /// Clears the preview as it sets the stage, so a later render cannot fall back to an old
    /// preview.
    /// </summary>
    private void Bad(List<string> reasons)
    {
        _reasons = reasons;
        _preview = null;
        _stage = Stage.Bad;
    }

    private async Task RecordAsync()
    {
        // Without a previewed request there is nothing to apply.
        if (_request is null) return;

        _busy = true;
        try
        {
            (var detail, var error) = await Api.ApplyFunderFileAsync(_request);
            // An apply error shows the Bad card, which drops the preview, so the reader has to
            // choose the file again before another attempt.
            if (error is not null)
            {
                Bad([error]);
                return;
            }

            // Both are cleared before the callbacks run, so a repeated press or a re-render during
            // them cannot apply the same file twice.
            _request = null;
            _preview = null;

            // Inside a run the page takes over with the refreshed run; elsewhere the panel
            // says what was recorded and offers to open the run.
            if (InRun)
            {
                _stage = Stage.Drop;
                // The stage is reset before the parent is told, so the panel is back at its drop
                // zone when the page redraws with the refreshed run.
                await OnRecorded.InvokeAsync(detail!);
            }
            else
            {
                // Kept for the Done card and for OpenAsync, which hands this run onward.
                _recorded = detail;
                _stage = Stage.Done;
                await OnSaved.InvokeAsync();
            }
        }
        catch (Exception ex)
        {
            Bad([ex.ToUserMessage()]);
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task OpenAsync()
    {
        // The run is captured before Again clears _recorded, since OpenAsync still needs it to
        // pass to OnRecorded afterwards.
        if (_recorded is not { } run) return;
        Again();
        await OnRecorded.InvokeAsync(run);
    }

    /// <summary>
    /// Resets everything a stage depends on and returns to the drop zone. _fileName and _reasons
    /// are left as they are, because only the Bad card reads them and each failure sets them again.
    /// </summary>
    private void Again()
    {
        _recorded = null;
        _request = null;
        _preview = null;
        _stage = Stage.Drop;
    }

    private async Task CancelAsync()
    {
        Again();
        // Only inside a run is there a parent waiting to close the panel. Off-run, the reset is
        // the whole response.
        if (InRun) await OnCancel.InvokeAsync();
    }

    /// <summary>
    /// Drop waits for a file, Read shows an appliable preview, Bad shows why a file was refused,
    /// and Done confirms a recording made off-run.
    /// </summary>
    private enum Stage { Drop, Read, Bad, Done }
}
