/*
 * Renders the detail view of one invoice run and drives the actions a user can take on it. The
 * header fragments, the alert buttons and the confirmation wording are all computed from Record
 * and from whether the run is a draft. Each Open* method clears _actError and sets _confirm to
 * choose the dialog, storing whatever line or values that dialog edits first. Line actions go
 * through ActAsync to Api calls. Outcomes reach the parent through OnChanged, OnBack and
 * OnOpenRun, which receives a neighbouring run's Id.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

public partial class InvoiceRunRecordView
{
    /// <summary>
    /// Many members below dereference Record with the null-forgiving operator, so they assume it is
    /// set before they are read.
    /// </summary>
    [Parameter, EditorRequired]
    public InvoiceRunDetailDto? Record { get; set; }

    [Parameter]
    public EventCallback OnBack { get; set; }

    /// <summary>
    /// Null means there is no earlier run, and StepRunAsync then does nothing.
    /// </summary>
    [Parameter]
    public InvoiceRunDto? PrevRun { get; set; }

    [Parameter]
    public InvoiceRunDto? NextRun { get; set; }

    /// <summary>
    /// Receives the Id of the neighbouring run to open, not the run object.
    /// </summary>
    [Parameter]
    public EventCallback<int> OnOpenRun { get; set; }

    // A negative delta opens the previous run, any other the next one.
    private Task StepRunAsync(int delta)
    {
        var target = delta < 0 ? PrevRun : NextRun;
        // With no neighbour on the chosen side this returns a completed task and no callback is
        // raised.
        return target is null ? Task.CompletedTask : OnOpenRun.InvokeAsync(target.Id);
    }

    // ---------------------------------------------------------------- user state

    [Parameter]
    public bool CanRun { get; set; }

    [Parameter]
    public bool CanFinance { get; set; }

    /// <summary>
    /// Raised with the run detail that FunderRecordedAsync receives.
    /// </summary>
    [Parameter]
    public EventCallback<InvoiceRunDetailDto> OnChanged { get; set; }

    [Parameter]
    public bool InitialLeftOut { get; set; }

    [Parameter]
    public EventCallback<bool> LeftOutChanged { get; set; }

    [Parameter]
    public bool CanAdjust { get; set; }

    // --------------------------------------------------- the header's right edge

    private decimal BankingHours =>
        Record!.LeftOut.Where(l => l.Disposition == InvoiceLineDisposition.BankedForTopUp).Sum(l => l.Volume);

    /// <summary>
    /// Reads "to invoice" while the run is a draft and "invoiced" once it is not, after the billed
    /// total and before LinesChip.
    /// </summary>
    private string HeaderCaption =>
        $"{FundingText.Cents(Record!.BilledTotal)} {(IsDraft ? "to invoice" : "invoiced")} · {LinesChip}";

    /// <summary>
    /// The sequence numbers are fixed literals, one per builder call, so Blazor's diffing can match
    /// elements across renders.
    /// </summary>
    private RenderFragment RunWho => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "pi-who");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "fp-back");
        builder.AddAttribute(5, "title", "Back to invoice runs (Alt+←)");
        builder.AddAttribute(6, "aria-label", "Back to invoice runs");
        // Wrapping OnBack through the factory with this as receiver lets the back button raise the
        // parent's callback from a click.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddContent(8, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(9, " ");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "ddb");
        builder.AddAttribute(12, "data-static", "1");
        builder.OpenElement(13, "b");
        builder.AddContent(14, Run.Reference);
        builder.CloseElement();
        builder.OpenElement(15, "i");
        builder.AddContent(16, Run.StreamLabel);
        // The funder invoice number is appended with its separator only when it is non-null and
        // non-empty; otherwise nothing is added.
        builder.AddContent(17, Run.FunderInvoiceNumber is { Length: > 0 } n ? " · " + n : "");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// The status chip uses the "good" tone only for a draft and "muted" for every other state, and
    /// is followed by Subline.
    /// </summary>
    private RenderFragment RunState => builder =>
    {
        builder.AddMarkupContent(0, " ");
        builder.OpenComponent<DsChip>(1);
        builder.AddComponentParameter(2, "Label", Run.StatusLabel);
        builder.AddComponentParameter(3, "Tone", IsDraft ? "good" : "muted");
        builder.CloseComponent();
        builder.AddMarkupContent(4, " ");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "ds-datebar-k");
        builder.AddContent(7, Subline);
        builder.CloseElement();
        builder.AddMarkupContent(8, " ");
    };

    // The lines that can go on a reinvoice.
    private List<InvoiceLineDto> Ready => Record!.Lines.Where(l => l.CanReinvoice).ToList();

    // ---------------------------------------------------------------- account

    private async Task FunderRecordedAsync(InvoiceRunDetailDto run)
    {
        // The funder panel is closed before the parent is told, so the updated run does not render
        // with the panel still open.
        _funderOpen = false;
        await OnChanged.InvokeAsync(run);
    }

    // ---------------------------------------------------------- the dialog

    private void OpenReinvoice()
    {
        // Picks from an earlier opening are cleared, then every line Ready currently returns is
        // pre-selected, so the dialog starts with all reinvoiceable lines ticked.
        _reinvoicePick.Clear();
        foreach (var l in Ready)
        {
            _reinvoicePick.Add(l.Id);
        }

        // The number and error are reset so nothing from a previous dialog carries over.
        _reinvoiceNumber = null;
        _actError = null;
        _confirm = Confirm.Reinvoice;
    }

    private void TogglePick(int lineId)
    {
        // Remove returns false when the id was absent, so one call either unticks the line or
        // falls through to tick it.
        if (!_reinvoicePick.Remove(lineId))
        {
            _reinvoicePick.Add(lineId);
        }
    }

    // ------------------------------------------------------------ lines

    private void OpenWriteOffBank(InvoiceLineDto line)
    {
        // The line is kept because the WriteOffBank arm of ConfirmLine reads it for its wording.
        _writeOffBankLine = line;
        _actError = null;
        _confirm = Confirm.WriteOffBank;
        // StateHasChanged is needed because this runs from a menu callback rather than a component
        // event handler, which would not re-render by itself.
        StateHasChanged();
    }

    /// <summary>
    /// The label shows two decimals, e.g. 3.5 banked hours gives "Write off 3.50 banked hrs";
    /// InvokeAsync moves the call onto the renderer's dispatcher.
    /// </summary>
    private GridMenuItem WriteOffBankItem(InvoiceLineDto line) => new(
        $"Write off {line.BankedHoursLeft:0.00} banked hrs",
        () => InvokeAsync(() => OpenWriteOffBank(line)));

    private void OpenDates(InvoiceLineRow row)
    {
        // The line's dates are copied into separate fields for the dialog to edit, leaving
        // row.Source as loaded.
        _datesLine = row;
        _datesStart = row.Source.LineStart;
        _datesEnd = row.Source.LineEnd;
        _actError = null;
        _confirm = Confirm.Dates;
        StateHasChanged();
    }

    // ------------------------------------------------------------ the line amount

    private void OpenAmount(InvoiceLineRow row)
    {
        _amountLine = row;
        // Invariant culture with two decimals gives e.g. 12.5 as "12.50" with a point whatever the
        // user's culture.
        _amountText = row.Source.Amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        _amountReason = row.Source.AmountReason;
        _actError = null;
        _confirm = Confirm.Amount;
        StateHasChanged();
    }

    private static string AmountNote(InvoiceLineDto line)
    {
        // A missing or non-positive rate counts as zero, which drops the step sentence below.
        var quantum = line.Rate is { } r && r > 0 ? r : 0m;

        // For a rate of 60 the step is 60 / 4 = 15, the amount one quarter unit moves the total.
        var step = quantum > 0 ? $"It bills in quarter units of {FundingText.Cents(quantum)}, so it moves in {FundingText.Cents(quantum / 4m)} steps." : string.Empty;

        // The ceiling sentence appears only when MostAmount has a value; the shortfall sentence is
        // always added.
        var room = line.MostAmount is { } most ? $" At most {FundingText.Cents(most)} can go back without passing the service authorisation's funding." : string.Empty;

        return step + room + " Anything the claims come to above the new amount stands as a shortfall, to bring forward or write off.";
    }

    private static string AmountStep(InvoiceLineDto line)
    {
        // A rate of 60 gives 15.00; a missing or non-positive rate falls back to 0.01, one cent.
        var step = line.Rate is { } r && r > 0 ? r / 4m : 0.01m;

        // Formatted with the invariant culture so the decimal separator is always a point.
        return step.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A null route is passed through as is to the Api call.
    /// </summary>
    private Task RouteAsync(InvoiceLineRow row, RejectionRoute? route) => ActAsync(() =>
        Api.SetInvoiceLineRouteAsync(row.Id, route));

    // ........................................ queue alerts: amending the subject itself ........................................

    private static string AlertActionLabel(InvoiceAlertAction action, decimal amount) => action switch
    {
        InvoiceAlertAction.CarryBeyondCap => "Carry " + FundingText.Cents(amount) + " on",
        _ => "Bring " + FundingText.Cents(amount) + " forward",
    };

    private async Task OpenAdjustAsync(InvoiceAlertDto alert)
    {
        _actError = null;
        try
        {
            // Value is read without a check; AdjustButton only offers this action when
            // ServiceDocumentId has a value.
            var subject = await Api.GetFundedAuthorisationAsync(alert.ServiceDocumentId!.Value);

            if (subject is null)
            {
                // A null subject leaves all adjust fields as they were and only shows the message.
                _actError = "That service authorisation is not one you can adjust.";
                return;
            }

            // Only CarryBeyondCap maps to CarryFunding; every other alert action maps to Bring.
            _adjustMovement = alert.Action == InvoiceAlertAction.CarryBeyondCap
                ? AdjustmentMovement.CarryFunding
                : AdjustmentMovement.Bring;
            _adjustAmount = alert.Amount;

            // The alert id and subject are set only after the fetch succeeds, together with the
            // movement and amount.
            _adjustAlertId = alert.Id;
            _adjustSubject = subject;
        }
        catch (Exception ex)
        {
            // Any failure from the fetch is turned into a message in _actError rather than thrown
            // to the renderer.
            _actError = ex.ToUserMessage();
        }
    }

    private void CloseAdjust()
    {
        // All four adjust fields are cleared together so the next OpenAdjustAsync starts from
        // nothing.
        _adjustSubject = null;
        _adjustMovement = null;
        _adjustAmount = null;
        _adjustAlertId = null;
    }

    private Task AdjustPostedAsync(string reference) => Task.CompletedTask;

    /// <summary>
    /// Renders the buttons an alert offers, or nothing when none applies to it or the user may not
    /// act.
    /// </summary>
    private RenderFragment AdjustButton(InvoiceAlertDto alert) => builder =>
    {
        // Each Button uses six sequence numbers, seq to seq + 5, so the callers' start values 0,
        // 7, 13, 20, 27, 33 and 39 never overlap with each other or the markup at 6, 19 and 26.
        void Button(int seq, string text, Func<Task> onClick)
        {
            builder.OpenElement(seq, "button");
            builder.AddAttribute(seq + 1, "type", "button");
            builder.AddAttribute(seq + 2, "class", "fp-btn");
            // Every button is disabled while _busy is true.
            builder.AddAttribute(seq + 3, "disabled", _busy);
            builder.AddAttribute(seq + 4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(seq + 5, text);
            builder.CloseElement();
        }

        switch (alert.Action)
        {
            case InvoiceAlertAction.ResolveTopUped:
            {
                // Outside a draft, or without CanRun, no line is looked up and the alert shows no
                // buttons.
                var line = CanRun && IsDraft ? BankLineOf(alert) : null;

                if (line is not null)
                {
                    // A line that can still be banked gets both choices, adding its hours to this
                    // invoice or banking them.
                    if (line.CanBankForTopUp)
                    {
                        Button(0, $"Add {line.Volume:0.00} hrs to this invoice", () => AddAsync(line, true));
                        builder.AddMarkupContent(6, " ");
                        Button(7, $"Bank {line.Volume:0.00} hrs for a later invoice", () => BankAsync(line, true));

                        // The move button appears only when the alert carries a MoveTo date.
                        if (alert.MoveTo is { } date)
                        {
                            Button(13, $"Move {alert.MoveHours:0.00} hrs to {date}",
                                () => ActAsync(() => Api.MoveEndedServiceShiftsAsync(alert.Id)));
                        }
                    }
                    else if (IsAdded(line))
                    {
                        // A line already added offers only the reverse, AddAsync with false.
                        builder.AddMarkupContent(19, "<span class=\"fp-k\">On this invoice</span> ");
                        Button(20, "Leave off this invoice", () => AddAsync(line, false));
                    }
                    else if (line.CanUnbank)
                    {
                        // A banked line offers only unbanking, BankAsync with false.
                        builder.AddMarkupContent(26, "<span class=\"fp-k\">Banked for a later invoice</span> ");
                        Button(27, "Take out of the bank", () => BankAsync(line, false));
                    }
                }

                break;
            }

            case InvoiceAlertAction.MoveEndedServiceShifts:
                // Moving shifts is offered only on a draft run the user can run.
                if (CanRun && IsDraft)
                {
                    Button(33, "Move the shifts", () => ActAsync(() => Api.MoveEndedServiceShiftsAsync(alert.Id)));
                }
                break;

            // This arm catches any remaining action; a null Amount fails the > 0m pattern, so
            // Amount.Value is non-null on the next line.
            case { } action when CanAdjust && alert.ServiceDocumentId.HasValue && alert.Amount is > 0m:
                Button(39, AlertActionLabel(action, alert.Amount.Value), () => OpenAdjustAsync(alert));
                break;
        }
    };

    // The line a top-up alert refers to: Left out first, then the lines already on the run.
    private InvoiceLineDto? BankLineOf(InvoiceAlertDto alert) =>
        Record!.LeftOut.FirstOrDefault(l => l.ClientId == alert.ClientId && l.ServiceDocumentId == alert.ServiceDocumentId && (l.CanBankForTopUp || l.CanUnbank))
        ?? Record.Lines.FirstOrDefault(l => l.ClientId == alert.ClientId && l.ServiceDocumentId == alert.ServiceDocumentId && IsAdded(l));

    /// <summary>
    /// The bool selects direction: true banks the line, false takes it out of the bank.
    /// </summary>
    private Task BankAsync(InvoiceLineDto line, bool bank) =>
        ActAsync(() => Api.BankInvoiceLineForTopUpAsync(line.Id, bank));

    /// <summary>
    /// True adds the line to this invoice, false leaves it off.
    /// </summary>
    private Task AddAsync(InvoiceLineDto line, bool add) =>
        ActAsync(() => Api.AddInvoiceLineToInvoiceAsync(line.Id, add));

    // Added to the run, as opposed to sitting in Left out waiting.
    private bool IsAdded(InvoiceLineDto line) =>
        IsSil && line.Disposition == InvoiceLineDisposition.AutoInvoicing
        && Raldalio.Core.Funding.Invoicing.SilInvoiceCalculator.IsBankable(line.Why);

    /// <summary>
    /// A run counts as a draft only when it was created online and is still Calculated; either
    /// condition failing makes it read-only here.
    /// </summary>
    private bool IsDraft => Run.Origin == InvoiceRunOrigin.Online && Run.Status == InvoiceRunStatus.Calculated;

    // A re-invoice run names the run whose rejected lines it sends again.
    private bool IsReinvoice => Run.ReinvoiceOfRunId is not null;

    // The banked hours on this run's lines, invoiced with them. Only on SIL; a session run has no
    // banked hours at all.
    private decimal BankLineHours => IsSil
        ? Record!.Lines.Where(l => l.FromBank).Sum(l => l.Volume)
        : 0m;

    /// <summary>
    /// True for a SIL run with no lines but hours waiting to be banked in Left out, e.g. zero lines
    /// and 4.00 banked hours.
    /// </summary>
    private bool OnlyBanks =>
        IsSil && Record!.Lines.Count == 0 && BankingHours > 0m;

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, SILReceive and RepCare1500 always export, while
    /// PrivateClient exports only when PdfExport.CanSavePdf is true.
    /// </summary>
    private bool Exports =>
        Stream is InvoiceStream.SILReceive or InvoiceStream.RepCare1500
        || Stream == InvoiceStream.PrivateClient && PdfExport.CanSavePdf;

    private string BilledNoun => IsSil ? "shift" : "claim";

    /// <summary>
    /// Arms are tried in order, so a reinvoice run gets its own invoice wording before OnlyBanks
    /// and the general invoice text are checked. Line counts pluralise with "s" except for exactly
    /// one. The WriteOffBank arm needs _writeOffBankLine set; otherwise, and for any other dialog,
    /// the text is empty.
    /// </summary>
    private string ConfirmLine => _confirm switch
    {
        Confirm.Invoice when IsReinvoice =>
            "Invoicing sends the funder " + Run.FunderInvoiceNumber + " for " + FundingText.Cents(Run.Total) + (Run.Gst > 0 ? " (" + FundingText.Cents(Run.SubTotal) + " before GST)" : string.Empty) + $", the {Record!.Lines.Count:N0} line{(Record.Lines.Count == 1 ? string.Empty : "s")} {Run.ReinvoiceOfNumber} had rejected. " +
            "Nothing is marked again: the claims behind them were marked when they first went out. Export the funder's files first if you have not.",
        Confirm.Invoice when OnlyBanks => "This run has no lines to send the funder. Marking it invoiced banks the " +
            $"{BankingHours:0.00} hrs banked for a later invoice and marks their shifts Processed, " +
            "so no other run picks them up. Then press Generate a top-up invoice on it to invoice them.",
        Confirm.Invoice =>
            "Invoicing sends the funder an invoice for " + FundingText.Cents(Run.Total) + (Run.Gst > 0 ? " (" + FundingText.Cents(Run.SubTotal) + " before GST)" : string.Empty) +
            $" on {Record!.Lines.Count:N0} line{(Record.Lines.Count == 1 ? string.Empty : "s")}" + (Run.FunderInvoiceNumber is { Length: > 0 } num ? " under invoice number " + num : string.Empty) +
            $", and marks every {BilledNoun} behind them {(IsSil ? "Processed" : "Invoiced")}. A {BilledNoun} marked so cannot be picked up by another run." +
            (IsSil && Record.Lines.Any(l => l.ExcessHoursBanked > 0) ? " Excess hours are banked for a later invoice." : string.Empty) +
            (BankingHours > 0 ? $" The {BankingHours:0.00} hrs banked for a later invoice in Left out are banked too." : string.Empty) +
            (BankLineHours > 0 ? $" The {BankLineHours:0.00} banked hrs on it are taken out of the bank." : string.Empty) +
            (Record.LeftOut.Any(l => l.Disposition == InvoiceLineDisposition.Excluded && l.CanPutBack) ? " The lines taken off stay off, and go on the next run." : string.Empty) +
            (Exports ? " Export the funder's files first if you have not." : string.Empty),
        Confirm.TopUp =>
            "A top-up is a second invoice over a period already invoiced. It invoices the excess hours banked for " +
            "these clients and nothing else; " + Run.Reference + " is untouched.",
        Confirm.CatchUp =>
            "A catch-up invoices, for " + FundingText.Range(Run.PeriodStart, Run.PeriodEnd) + ", the hours this " +
            "invoice could not invoice then and can now: most often shifts a new service authorisation now covers. It " +
            "reads the period as a run would read it today and keeps only what it now bills. Dates already invoiced " +
            "on the same service authorisation are not invoiced again, and " + Run.Reference + " is untouched.",
        Confirm.Discard =>
            "Throwing the draft away deletes its lines and alerts. Nothing on it was invoiced, and " +
            "no claim or shift was touched.",
        Confirm.WriteOffBank when _writeOffBankLine is { } w =>
            $"{FundingText.Or(w.ClientName)} has exited {w.SubjectLabel}. If the funder will not take the {w.BankedHoursLeft:0.00} hrs " +
            $"banked from {FundingText.Range(w.LineStart, w.LineEnd)} on a top-up, writing them off takes them out of the bank for good. " +
            $"Nothing on {Run.Reference} changes.",
        _ => string.Empty,
    };
}
