using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Funding.Invoicing;
using Raldalio.Core.Time;
using Raldalio.Client;
using Raldalio.Client.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
using System.Text;

namespace EvtaRel.UI.Payments;

/// <summary>
/// An invoice run, in full: the lines on the invoice, the running total, and what was left
/// out with the reason. A draft is invoiced or thrown away from here; an invoiced run is read
/// here, and topped up, caught up or re-invoiced.
/// </summary>
public partial class InvoiceRunRecordView : ComponentBase, IDisposable
{
    // What the confirm button says for the step being confirmed.
    private string ConfirmAction => _confirm switch
    {
        Confirm.Invoice => OnlyBanks
            ? $"Bank {BankingHours:0.00} hrs"
            : $"Invoice {Record!.Lines.Count:N0} line{(Record.Lines.Count == 1 ? "" : "s")}",
        Confirm.TopUp => "Generate a top-up",
        Confirm.CatchUp => "Generate a catch-up",
        Confirm.Reinvoice => $"Draft the re-invoice of {_reinvoicePick.Count:N0} line{(_reinvoicePick.Count == 1 ? "" : "s")}",
        Confirm.Dates => "Save the dates",
        Confirm.Amount => "Save the amount",
        Confirm.WriteOffBank => "Write off the hours",
        _ => "Throw it away"
    };

    // What the step confirmed cannot take back, shown beside the button.
    private string ConfirmGate => _confirm switch
    {
        Confirm.Invoice => OnlyBanks
            ? "Marking it invoiced cannot be undone."
            : "The run keeps what it invoiced. Invoicing cannot be undone.",
        Confirm.TopUp => "It becomes its own run with its own number.",
        Confirm.CatchUp => "It becomes its own draft run. Open a line to check the shifts behind it before invoicing.",
        Confirm.WriteOffBank => "Hours written off are not invoiced, now or later.",
        _ => "A new draft can be generated at any time."
    };

    private string NumberNote
    {
        get
        {
            var next = Record!.NextReinvoiceNumber ?? "";
            // When the next number does not parse, a fixed sample is shown instead, so the note
            // still demonstrates the spreadsheet problem.
            var example = ReinvoiceNumbers.Parse(next) is { } parts ? parts.Item1 + "e" + parts.Item3 : "4531e-22";
            return $"Blank takes {next}, the next free letter. The letter e is never used: a spreadsheet reads {example} as a number.";
        }
    }

    private static string DatesNote(InvoiceLineDto line)
    {
        var note = line.AuthorisationStart is { } start && line.AuthorisationEnd is { } end
            ? "Inside the service authorisation only: it runs " + FundingText.Range(start, end) + "."
            : "Inside the service authorisation only.";
        return line.OriginalCode is { Length: > 0 } code ? note + " The funder rejected it as " + code + "." : note;
    }

    // The invoiced week the dates being typed run into, if any.
    private InvoicedWeekDto? Overlap(InvoiceLineDto line) =>
        _datesEnd < _datesStart
            ? null
            : line.InvoicedWeeks.FirstOrDefault(w => w.Start.Date <= _datesEnd.Date && w.End.Date >= _datesStart.Date);

    private string TopUpPlaceholder => Run.FunderInvoiceNumber is { Length: > 0 } n ? n + "-TU" : "Funder invoice number";

    private async Task ConfirmAsync()
    {
        switch (_confirm)
        {
            case Confirm.Invoice:
                await ActAsync(() => Api.InvoiceRunAsync(Run.Id));
                break;
            case Confirm.TopUp:
                await ActAsync(() => Api.TopUpInvoiceRunAsync(Run.Id, new InvoiceTopUpRequest { FunderInvoiceNumber = _topUpNumber }));
                break;
            case Confirm.CatchUp:
                await ActAsync(() => Api.CatchUpInvoiceRunAsync(Run.Id, new InvoiceCatchUpRequest { FunderInvoiceNumber = _catchUpNumber }));
                break;
            case Confirm.Reinvoice:
                await ActAsync(() => Api.ReinvoiceRunAsync(Run.Id, new InvoiceReinvoiceRequest
                {
                    LineIds = _reinvoicePick.ToList(),
                    FunderInvoiceNumber = string.IsNullOrWhiteSpace(_reinvoiceNumber) ? null : _reinvoiceNumber.Trim()
                }));
                break;
            case Confirm.Dates:
                if (_datesLine is { } dates)
                    await ActAsync(() => Api.SetInvoiceLineDatesAsync(dates.Source.Id, new InvoiceLineDatesRequest { Start = _datesStart, End = _datesEnd }));
                break;
            case Confirm.Amount:
                if (_amountLine is { } line)
                {
                    // Uses the invariant culture, so the amount must use a point for decimals
                    // whatever the machine's culture is; "4,910.00" is accepted because
                    // NumberStyles.Number allows group separators.
                    if (!decimal.TryParse(_amountText, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
                        _actError = "Type the amount as a number, such as 4910.00.";
                    else
                        await ActAsync(() => Api.SetInvoiceLineAmountAsync(line.Source.Id, new InvoiceLineAmountRequest { Amount = amount, Reason = _amountReason }));
                }
                break;
            case Confirm.WriteOffBank:
                if (_writeOffBankLine is { } banked)
                    await ActAsync(() => Api.WriteOffBankedHoursAsync(banked.Id));
                break;
            case Confirm.Discard:
                // A discard returns no run, so it is handled here instead of in ActAsync, and
                // OnChanged gets null. It begins no save status.
                _busy = true;
                _actError = null;
                try
                {
                    var error = await Api.DiscardInvoiceDraftAsync(Run.Id);
                    // This break exits the switch from inside the try. The finally block still
                    // clears _busy.
                    if (error is not null) { _actError = error; break; }
                    _confirm = Confirm.None;
                    await OnChanged.InvokeAsync(null);
                }
                catch (Exception ex) { _actError = ex.ToUserMessage(); }
                finally { _busy = false; }
                break;
        }
    }

    // The title the save status shows for the step under way.
    private string StatusTitle => _confirm switch
    {
        Confirm.Invoice => "Invoice the run",
        Confirm.TopUp => "Top up the invoice",
        Confirm.CatchUp => "Catch up the invoice",
        Confirm.Reinvoice => "Re-invoice the lines",
        Confirm.Dates => "Change the dates",
        Confirm.Amount => "Change the amount",
        Confirm.WriteOffBank => "Write off the banked hours",
        _ => "The invoice run"
    };

    private async Task ActAsync(Func<Task<(InvoiceRunDetailDto Run, string? Error)>> act)
    {
        _busy = true;
        _actError = null;
        // Renders before the await, so the busy state shows while the call is still in progress.
        StateHasChanged();
        using var status = SaveStatus.Begin(StatusTitle);
        try
        {
            // The API gives back the refreshed run together with an error text. A non-null error
            // counts as a failure even when nothing was thrown, and it leaves the confirm step
            // open so the typed values remain.
            var (run, error) = await act();
            if (error is not null)
            {
                _actError = error;
                await status.FailedAsync(error);
                return;
            }
            await status.SucceededAsync();
            // Closes the confirm step before the parent is told, so the new run does not open with
            // a stale confirmation.
            _confirm = Confirm.None;
            await OnChanged.InvokeAsync(run);
        }
        catch (Exception ex)
        {
            _actError = ex.ToUserMessage();
            await status.FailedAsync(_actError);
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>Registers against the freshness tracker cascaded from the surface that hosts this window, so a record it shows re-reads when the tracker sweeps.</summary>
    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>The window this view lives in, cascaded by the title bar's popout body. When the window closes, its claim on this view's fields lets go.</summary>
    [CascadingParameter] public EvtaRel.UI.Services.WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// A null return means there is nothing to guard. The tracking ends when the window closes, or
    /// with the default token when there is no window.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => HoldsTyping ? "Invoice run" : null, Lifetime?.Closed ?? default);

    /// <summary>Everything on the fields below, which work is done from without saving: the number under a top-up, the lines under a re-invoice, or a line being edited. Losing those is the loss this guard exists for.</summary>
    private bool HoldsTyping => _confirm switch
    {
        Confirm.TopUp => !string.IsNullOrWhiteSpace(_topUpNumber),
        Confirm.CatchUp => !string.IsNullOrWhiteSpace(_catchUpNumber),
        Confirm.Reinvoice => !string.IsNullOrWhiteSpace(_reinvoiceNumber) || !_reinvoicePick.SetEquals(Ready.Select(l => l.Id)),
        Confirm.Dates => _datesLine is { } d && (_datesStart != d.Source.LineStart || _datesEnd != d.Source.LineEnd),
        Confirm.Amount => _amountLine is { } a && ((_amountText ?? "") != a.Source.Amount.ToString("0.00", CultureInfo.InvariantCulture)
                                                   || (_amountReason ?? "") != (a.Source.AmountReason ?? "")),
        _ => false
    };

    // When the refresh that fits this one changed something underneath it, so a line or claim
    // being reviewed reads what the run now holds rather than what it held when drilled into.
    private async Task RefreshForPillAsync()
    {
        if (_line is null) return;
        await LoadClaimsAsync(_line);
        await InvokeAsync(StateHasChanged);
    }

    private InvoiceRunDto Run => Record!.Run;
    private InvoiceStream Stream => Run.Stream;
    // True on a stream the funder reconciles.
    private bool IsSil => InvoiceRules.FunderReconciles(Stream);

    // Every line drills, whatever stream the run sits on.
    private bool Drills => true;

    private void Show(View view)
    {
        // Tells the parent only when the view actually changes, so choosing the same tab again
        // raises no event.
        if (_view != view) _ = LeftOutChanged.InvokeAsync(view == View.LeftOut);
        _view = view;
        _line = null;
        _claims = new();
        _error = null;
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // Registers once only. ??= keeps a second registration from being added on each parameter
        // set, and Dispose releases the one made here.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // Parameters are set again on every parent render. Returning early unless Record is a new
        // object keeps rebuilding the rows and re-folding limited to times when the data has
        // changed.
        if (ReferenceEquals(_shownRecord, Record)) return;

        // A refresh re-reads the same run and changes nothing about it, so what was
        // drilled into stays open. Only opening a different run starts again.
        var sameRun = _shownId == Run.Id;
        _shownRecord = Record;
        _shownId = Run.Id;
        if (!sameRun)
        {
            // The left out view opens only when asked for and when something was left out, so an
            // empty tab is never the first thing shown.
            _view = InitialLeftOut && Record.LeftOut.Count > 0 ? View.LeftOut : View.Lines;
            _line = null;
            _claims = new();
            _error = null;
            _foldsOpen.Clear();
        }

        // The rows are rebuilt on every new record, even for the same run, so a refresh shows the
        // current figures while the view and open folds are kept.
        _lines = Record.Lines.Select(l => new InvoiceLineRow(l, Stream)).ToList();
        _out = InvoiceLeftOutRow.Fold(Record.LeftOut, _foldsOpen);
        _alertGroups = InvoiceAlertGroup.Group(Record.Alerts);
    }

    private FundingTone StatusTone =>
        Run.Origin == InvoiceRunOrigin.Reported ? FundingTone.Neutral
        : Run.Status switch
        {
            InvoiceRunStatus.Draft => FundingTone.Info,
            InvoiceRunStatus.Invoiced => FundingTone.Warning,
            _ => FundingTone.Success
        };

    private string Subline
    {
        get
        {
            var funder = Run.FunderInvoiceNumber is { Length: > 0 } n ? " · funder invoice number " + n : " · no funder invoice number recorded";
            if (Record!.Reinvoices.Count > 0) funder += " · re-invoiced on " + string.Join(", ", Record.Reinvoices);
            // A catch-up is not a reinvoice: it prices the hours an invoice omitted, so it
            // names the invoice it catches up on and not the shifts it amends.
            if (Run.CatchUpOfNumber is { Length: > 0 } catchUp)
                return Run.Status == InvoiceRunStatus.Draft
                    ? $"Catch-up of {catchUp}{funder} · drafted {FundingText.Stamp(Run.GeneratedAt)} by {FundingText.Or(Run.GeneratedByName)} · nothing is invoiced yet"
                    : $"Catch-up of {catchUp}{funder} · invoiced {FundingText.Stamp(Run.InvoicedAt ?? Run.GeneratedAt)} by {FundingText.Or(Run.InvoicedByName)}";
            if (Run.ReinvoiceOfNumber is { Length: > 0 } reinvoiceOf)
                return Run.Status == InvoiceRunStatus.Draft
                    ? $"Re-invoice of {reinvoiceOf}{funder} · drafted {FundingText.Stamp(Run.GeneratedAt)} by {FundingText.Or(Run.GeneratedByName)} · nothing is invoiced yet"
                    : $"Re-invoice of {reinvoiceOf}{funder} · invoiced {FundingText.Stamp(Run.InvoicedAt ?? Run.GeneratedAt)} by {FundingText.Or(Run.InvoicedByName)}";
            if (Run.Origin != InvoiceRunOrigin.Reported)
                return Run.Status == InvoiceRunStatus.Draft
                    ? $"Generated {FundingText.Stamp(Run.GeneratedAt)} by {FundingText.Or(Run.GeneratedByName)} · nothing is invoiced yet{funder}"
                    : $"Invoiced {FundingText.Stamp(Run.InvoicedAt ?? Run.GeneratedAt)} by {FundingText.Or(Run.InvoicedByName)}{funder}";
            // Reported runs have no drafted or invoiced wording, so they fall through to a single
            // line with the time stamp.
            return "Reported " + FundingText.Stamp(Run.InvoicedAt ?? Run.GeneratedAt) + funder;
        }
    }
    /// <summary>Whose words they are is part of the record, so a run someone reported is not read as one the administrator invoiced.</summary>
    private string TotalLabel =>
        Run.Origin == InvoiceRunOrigin.Reported ? "Reported"
        : Run.Status == InvoiceRunStatus.Draft ? "To be invoiced" : "Invoiced to the funder";

    private async Task ExportAsync()
    {
        // An EGL invoice is exported as the printed invoice, a PDF each, whatever stream the run is on.
        if (Stream == InvoiceStream.Egl) { await ExportEglAsync(); return; }

        _busy = true;
        _actError = null;
        try
        {
            var files = await Api.ExportInvoiceRunAsync(Run.Id);
            // An empty export returns early, and the finally block still clears _busy.
            if (files.Count == 0) { _actError = "There is nothing on this run to export."; return; }

            // Written without a byte order mark, so the exported files begin with their first
            // field and not with an encoding marker.
            var utf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
            var saved = await Downloads.SaveAsync(files.Select(f => (f.FileName, utf8.GetBytes(f.Content))).ToList());
            // The folder the invoice files went into and their names.
            _exported = saved.Length > 0 ? "Saved to " + saved + ": " + string.Join(", ", files.Select(f => f.FileName)) : null;
        }
        catch (SaveCancelledException) { }
        catch (Exception ex) { _actError = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private void OpenTimesheet() => Popout.OpenPage($"/payments/invoices/{Run.Id}/timesheet", Run.Reference + " · Timesheet");

    /// <summary>
    /// An EGL invoice's output is a PDF each, not a CSV. Each invoice is drawn on the page for
    /// the run's period and saved as its own PDF into the export folder. A file that cannot be
    /// written is reported, and the others are still saved.
    /// </summary>
    private async Task ExportEglAsync()
    {
        _busy = true;
        _actError = null;
        _exported = null;
        StateHasChanged();
        try
        {
            var invoices = await Api.GetEglInvoicesAsync(Run.Id);
            if (invoices.Count == 0) { _actError = "There is nothing on this run to export."; return; }

            // Rendered first, so the client reads each one's size before the first picture is taken.
            _eglDate = NzClock.Today;
            _eglViews.Clear();
            // A fresh source for each export, so a render from an earlier export cannot release
            // this wait.
            _eglRendered = new(TaskCreationOptions.RunContinuationsAsynchronously);
            _eglSheets = invoices;
            StateHasChanged();
            // Waits until OnAfterRender has run with the sheets on the page, so every client's
            // view is in _eglViews before any is prepared; RunContinuationsAsynchronously keeps
            // the wait from resuming inside the render callback.
            await _eglRendered.Task;

            var saved = new List<string>();
            var unsaved = new List<string>();
            await using var module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/egl-invoice.js");
            try
            {
                foreach (var invoice in invoices)
                {
                    var name = EglInvoiceSheet.FileName(invoice.ClientName, invoice.InvoiceNumber);
                    // Looks the view up by ClientId, so two invoices for the same client would
                    // share one element, and an invoice with no rendered view throws and ends the
                    // export.
                    await module.InvokeVoidAsync("prepare", _eglViews[invoice.ClientId].Element);
                    // A file locked by a reader that has it open is skipped and reported,
                    // rather than stopping the others.
                    try { saved.Add(await PdfExport.SavePdfAsync(name)); }
                    catch (IOException) { unsaved.Add(name); }
                }
            }
            finally
            {
                // Runs even when a save throws, so the page is always returned from the print
                // state that prepare put it in.
                try { await module.InvokeVoidAsync("finish"); }
                catch (JSException) { /* The error banner is only for the invoicing error, not the cleanup. */ }
            }

            // Every PDF goes into the same export folder, so the first saved path names the folder
            // for all of them.
            if (saved.Count > 0) _exported = "Saved to " + Path.GetDirectoryName(saved[0]) + ": " + string.Join(", ", saved.Select(Path.GetFileName));
            if (unsaved.Count > 0) _actError = $"Not saved: {string.Join(", ", unsaved)}. If {(unsaved.Count == 1 ? "it is" : "they are")} open in a PDF reader, close {(unsaved.Count == 1 ? "it" : "them")} and export again.";
        }
        catch (Exception ex) { _actError = ex.ToUserMessage(); }
        finally { _eglSheets = new(); _eglRendered = null; _busy = false; StateHasChanged(); }
    }

    /// <summary>
    /// Every render completes the pending EGL wait. TrySetResult makes the renders after the first
    /// harmless, and a null source means no export is waiting.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) => _eglRendered?.TrySetResult();

    /// <summary>
    /// Under a draft a left out row is put back, added to the invoice, banked for a later
    /// invoice or taken out of the bank; under one that is invoiced, banked hours are written
    /// off. A zero-net group has no line to act on.
    /// </summary>
    private IReadOnlyList<GridMenuItem> OutActions(InvoiceLeftOutRow row)
    {
        // Returns no actions while an action is running, so a second action cannot start before
        // the first one ends.
        if (row.IsZeroGroup || !CanRun || _busy) return [];
        if (!IsDraft)
            return row.Source.CanWriteOffBank ? [WriteOffBankItem(row.Source)] : [];

        var items = new List<GridMenuItem>();
        if (row.Source.CanPutBack)
            items.Add(new GridMenuItem("Put back on the invoice", () => _ = InvokeAsync(() => ActAsync(() => Api.PutBackInvoiceLineAsync(row.Id)))));
        if (row.Source.CanBankForTopUp)
        {
            items.Add(new GridMenuItem("Add to this invoice", () => _ = InvokeAsync(() => AddAsync(row.Source, add: true))));
            items.Add(new GridMenuItem("Bank for a later invoice", () => _ = InvokeAsync(() => BankAsync(row.Source, bank: true))));
        }
        if (row.Source.CanUnbank)
            items.Add(new GridMenuItem("Take out of the bank", () => _ = InvokeAsync(() => BankAsync(row.Source, bank: false))));
        return items;
    }

    /// <summary>
    /// What a line on the invoice offers, as the line allows it: its dates and amount, the route
    /// of a line the funder rejected, leaving an added line off, and writing off banked hours.
    /// </summary>
    private IReadOnlyList<GridMenuItem> LineActions(InvoiceLineRow row)
    {
        // No actions while one is running, so a second cannot start before the first ends.
        if (!CanRun || _busy) return [];
        var line = row.Source;
        var items = new List<GridMenuItem>();
        if (line.CanChangeDates) items.Add(new GridMenuItem("Change the dates", () => OpenDates(row)));
        if (line.CanChangeAmount) items.Add(new GridMenuItem("Change the amount", () => OpenAmount(row)));
        if (line.CanChooseRoute)
        {
            foreach (var route in Enum.GetValues<RejectionRoute>().Where(r => r != line.RejectionRoute))
                items.Add(new GridMenuItem(FunderRejectionRules.State(route), () => _ = InvokeAsync(() => RouteAsync(row, route))));
            if (line.RejectionRoute is not null)
                items.Add(new GridMenuItem(FunderRejectionRules.State(null), () => _ = InvokeAsync(() => RouteAsync(row, null))));
        }
        if (IsDraft && IsAdded(line))
            items.Add(new GridMenuItem("Leave off this invoice", () => _ = InvokeAsync(() => AddAsync(line, add: false))));
        if (line.CanWriteOffBank) items.Add(WriteOffBankItem(line));
        return items;
    }

    /// <summary>
    /// A zero-net fold opens or closes in place on a click; any other row does nothing here.
    /// </summary>
    private void OutClick(InvoiceLeftOutRow row)
    {
        if (!row.IsZeroGroup) return;
        // Remove returns false when the fold was shut, which is when it is added, so a single
        // click toggles it.
        if (!_foldsOpen.Remove(row.FoldKind)) _foldsOpen.Add(row.FoldKind);
        // The rows are folded again from the record, because whether a zero-net group shows its
        // members depends on _foldsOpen.
        _out = InvoiceLeftOutRow.Fold(Record!.LeftOut, _foldsOpen);
    }

    private string PeriodLine => FundingText.Range(Run.PeriodStart, Run.PeriodEnd);

    // What the lines are, for the count line under them.
    private string LinesChip
    {
        get
        {
            var noun = InvoiceRules.LineNoun(Stream);
            return Record!.Lines.Count == 1 ? "1 " + noun : $"{Record.Lines.Count:N0} {noun}s";
        }
    }
    private string LeftOutChip => Record!.LeftOut.Count == 0 ? "nothing left out" : $"{Record.LeftOut.Count:N0} left out · {FundingText.Cents(Record.LeftOutTotal)}";
}
