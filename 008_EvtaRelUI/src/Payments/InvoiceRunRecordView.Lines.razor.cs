/*
 * Partial Blazor component for one invoice run. It builds the step list showing how far the run
 * has got, and formats the funder's answer and warning reasons into display text. It also drives a
 * drill-down on a clicked line and chooses the lines note and grid columns for the stream. The
 * drill state (_line, _claims, _shifts, _breakdown, _error) is shared: OpenLineAsync resets it and
 * then fills it, and CloseLine empties it again. Most outputs turn on three things: IsSil versus
 * the other streams, whether the run is a re-invoice, and whether Record.Funder holds an answer.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Payments;

/// <summary>
/// An invoice run: what went out, what the funder sent back, and what is left over.
/// </summary>
public partial class InvoiceRunRecordView : ComponentBase, IDisposable
{
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] private IRecordPopout Popout { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IDocumentExport PdfExport { get; set; } = null!;
    [Inject] private IDownloadSaver Downloads { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The run's life as an invoice. A reported file has two rungs; a built run
    /// is generated, invoiced, then answered by the funder.</summary>
    private IReadOnlyList<Rung> Rungs
    {
        get
        {
            // A reported run always gets exactly two steps, both done; its stamp falls back to
            // GeneratedAt when InvoicedAt is null.
            if (Run.Origin == InvoiceRunOrigin.Reported)
                return
                [
                    new Rung("1", "Generated", "Built as a report", true),
                    new Rung("2", "Reported", FundingText.Stamp(Run.InvoicedAt ?? Run.GeneratedAt), true),
                ];

            // Any status other than Draft counts as invoiced, and that one flag sets both the
            // Invoiced step's text and whether it shows as done.
            var invoiced = Run.Status != InvoiceRunStatus.Draft;
            // A re-invoice still in draft describes its lines as copies, with the plural chosen by
            // count: 1 gives "Copies of 1 rejected line", 3 gives "Copies of 3 rejected lines".
            // The funder invoice number is appended only when it is non-empty.
            var rungs = new List<Rung>
            {
                new Rung("1", "Generated", !IsReinvoice || invoiced
                    ? $"{FundingText.Stamp(Run.GeneratedAt)} · {Record.Lines.Count:N0} lines built"
                    : $"Copies of {Record.Lines.Count:N0} rejected line{(Record.Lines.Count == 1 ? "" : "s")}", true),
                new Rung("2", "Invoiced", !invoiced ? "Nothing has been invoiced to the funder"
                    : FundingText.Stamp(Run.InvoicedAt ?? Run.GeneratedAt) + " · " + FundingText.Or(Run.InvoicedByName)
                      + (Run.FunderInvoiceNumber is { Length: > 0 } n ? " · " + n : ""), invoiced),
            };

            // Generated Key Communities runs add a third step. With a funder summary it is done
            // once ToDecide is 0; without one it is never done, and its text depends on whether
            // the run was invoiced.
            if (Stream == InvoiceStream.KeyCommunities && Run.Origin == InvoiceRunOrigin.Generated)
            {
                var f = Record.Funder;
                rungs.Add(f == null
                    ? new Rung("3", "Funder's answer",
                        invoiced ? "The funder's file has not been loaded" : "Its own file, when the funder sends it", false)
                    : new Rung("3", "Funder's answer",
                        $"{f.Paid:N0} paid · {f.Rejected:N0} rejected · {(f.ToDecide > 0 ? $"{f.ToDecide:N0} to decide" : "nothing to decide")}",
                        f.ToDecide == 0));
            }

            // Generated SIL runs also add a third step, but a loaded answer marks it done only
            // when the run's status is Reconciled, not by counts.
            if (IsSil && Run.Origin == InvoiceRunOrigin.Generated)
            {
                var f = Record.Funder;
                rungs.Add(f == null
                    ? new Rung("3", "Funder's answer",
                        invoiced ? "The funder's file has not been loaded" : "Its own file, when the funder sends it", false)
                    : new Rung("3", "Funder's answer", SilAnswer(f), Run.Status == InvoiceRunStatus.Reconciled));
            }

            return rungs;
        }
    }

    /// <summary>A SIL file's answer: what was paid, what was paid differently with its
    /// figures, what was rejected, and what was not in the file.</summary>
    private static string SilAnswer(InvoiceFunderSummaryDto f)
    {
        // The paid count is always listed, and the other parts only when above zero: Paid 10,
        // Rejected 2 and nothing else gives "10 paid · 2 rejected".
        var parts = new List<string> { $"{f.Paid:N0} paid" };
        if (f.PaidDifferently > 0)
            parts.Add($"{f.PaidDifferently:N0} paid differently, {FundingText.PaidAgainstInvoiced(f.PaidDifferentlyAmount, f.PaidDifferentlyPaid)}");
        if (f.Rejected > 0) parts.Add($"{f.Rejected:N0} rejected");
        if (f.NotInFile > 0) parts.Add($"{f.NotInFile:N0} not in the file");
        return string.Join(" · ", parts);
    }

    /// <summary>A warning's reason, with its amount after it unless it has none or its
    /// action leaves the amount out.</summary>
    private static string AlertWhy(InvoiceAlertDto alert)
    {
        // A null reason becomes empty, so a warning with only an amount shows just the formatted
        // cents.
        var why = alert.Why ?? "";
        // With no amount, or an Excluded or Deferred action, the reason alone is returned, even if
        // it is empty.
        if (alert.Amount is not { } amount
            || alert.Action is InvoiceAlertAction.Excluded or InvoiceAlertAction.Deferred)
            return why;
        return why.Length > 0
            ? why + " · " + FundingText.Cents(amount)
            : FundingText.Cents(amount);
    }

    // ── The drill ─────────────────────────────────────────────────────────
    // Open a draft line and what makes it up shows under it: its claims, or for a
    // SIL line the shifts worked in its period.
    private EventCallback<InvoiceLineRow> LineClick =>
        Drills ? EventCallback.Factory.Create<InvoiceLineRow>(this, OpenLineAsync) : default;

    /// <summary>
    /// Sets the open line and replaces the claims, shifts and breakdown before awaiting the load,
    /// so rows from the previously opened line never show under this one. SIL runs load shifts;
    /// every other stream loads claims.
    /// </summary>
    private async Task OpenLineAsync(InvoiceLineRow row)
    {
        _line = row;
        _claims = new();
        _shifts = new();
        _breakdown = null;
        if (IsSil)
            await LoadShiftsAsync(row);
        else
            await LoadClaimsAsync(row);
    }

    /// <summary>
    /// Unlike opening a line, closing one also clears _error, so an error from a failed load does
    /// not outlive the drill.
    /// </summary>
    private void CloseLine()
    {
        _line = null;
        _claims = new();
        _shifts = new();
        _breakdown = null;
        _error = null;
    }

    /// <summary>
    /// Shows the source line's date range, followed by the line's Amount exactly as stored, plus "
    /// invoiced".
    /// </summary>
    private string DrillSubline(InvoiceLineRow line)
        => FundingText.Range(line.Source.LineStart, line.Source.LineEnd) + " · " + line.Amount + " invoiced";

    /// <summary>
    /// The drill texts switch on the Sil stream: SIL lines are explained by shifts, and other
    /// streams by claims.
    /// </summary>
    private string DrillNote => Stream == InvoiceStream.Sil
        ? "The shifts worked in the period. They add up to this line, which is what the funder is invoiced."
        : "The claims behind this line, as they were invoiced. A claim credited after the invoice went out still shows what was invoiced.";

    private string DrillEmptyTitle => Stream == InvoiceStream.Sil
        ? "The timesheet behind this line is not carried here yet"
        : "No claims behind this line";

    private string DrillEmptyNote => Stream == InvoiceStream.Sil
        ? "What makes up this line's figure cannot be read here yet. The line's own total is what the funder was invoiced."
        : "Nothing links to this line.";

    // ── The lines ──────────────────────────────────────────────────────────
    private string LinesNote
    {
        get
        {
            if (IsSil)
            {
                // Write-offs are counted across both kept and left-out lines, and this note
                // outranks the funder-answer, banked-hours and default notes that follow.
                var writeOffs = Record.Lines.Concat(Record.LeftOut).Count(l => l.CanWriteOffBank);
                if (writeOffs > 0)
                    return $"{writeOffs:N0} line{(writeOffs == 1 ? " holds" : "s hold")} banked hours for a client who has exited. "
                        + "If the funder will not take them on a top-up, write them off from the line's menu.";
                if (Record.Funder != null)
                    return "The funder's file answers each line: paid, paid differently or rejected. Filter the Funder's answer column to read one kind. The run is reconciled once a file pays every line.";
                // Lines drawn from the bank are counted only while the run is a draft; otherwise
                // the count is 0 and the default note shows.
                var fromBank = IsDraft ? Record.Lines.Count(l => l.FromBank) : 0;
                if (fromBank > 0)
                    return $"{fromBank:N0} line{(fromBank == 1 ? " invoices" : "s invoice")} {BankLineHours:0.00} banked hrs from earlier invoices, marked banked hours under "
                        + "their dates. To keep a client's for a later invoice, choose Hold for the next invoice from the line's menu.";
                return "Open a line to see the shifts behind it and how its hours were worked out. Hours worked over the weekly cap are banked on the line and invoiced later, on the next draft or a top-up.";
            }

            // For other streams the checks run in this order: re-invoice, then funder answered,
            // then Key Communities, then a generic note.
            if (IsReinvoice)
                return "Copies of the rejected lines this re-invoice sends back. A line's dates can be changed, inside the service authorisation only. Nothing can be taken off or put back: to change which lines go, throw the draft away and draft it again. Invoicing it marks nothing, because the claims were marked when they first went out.";
            if (Record.Funder != null)
                return "One line per service authorisation and service week. The funder's file answers each one: paid, or rejected in full. A rejected line takes a route from its menu; the suggested one is read from the funder's code.";
            if (Stream == InvoiceStream.KeyCommunities)
                return "One line per service authorisation and service week, gathering every claim on it. A run never bills past a service authorisation's funding: the line is cut to what is left, rounded down to the quarter unit, and the rest is Left out.";
            return "Open a line to read what makes up its figure.";
        }
    }

    /// <summary>
    /// Maps the LineSet key to a column set; "claims" and any unmatched key both fall to the claim
    /// columns.
    /// </summary>
    private IReadOnlyList<GridColumn<InvoiceLineRow>> LineColumns => LineSet switch
    {
        "sil" => _silLineColumns,
        "sil-answered" => _silAnsweredLineColumns,
        "reinvoice" => _reinvoiceLineColumns,
        "answered" => _answeredLineColumns,
        _ => _claimLineColumns,
    };

    /// <summary>
    /// For example, a SIL run with a funder file gives "sil-answered", and a non-SIL,
    /// non-re-invoice run without one gives "claims".
    /// </summary>
    private string LineSet =>
        IsSil
            ? (Record.Funder == null ? "sil" : "sil-answered")
            : IsReinvoice
                ? "reinvoice"
                : Record.Funder == null ? "claims" : "answered";

    private readonly HashSet<int> _reinvoicePick = new();
    private List<InvoiceAlertGroup> _alertGroups = new();
    private List<EglInvoiceDto> _eglSheets = new();
    private readonly Dictionary<int, EglInvoiceSheetView> _eglViews = new();

    private int _shownId = -1;
    private List<InvoiceLineRow> _lines = new();
    private List<InvoiceLeftOutRow> _out = new();
    private readonly HashSet<InvoiceRules.ZeroFold> _foldsOpen = new();
    /// <summary>
    /// Opening and closing a line assign fresh lists to these fields rather than clearing them in
    /// place.
    /// </summary>
    private List<InvoiceClaimRow> _claims = new();
    private List<InvoiceShiftRow> _shifts = new();
}
