/*
 * Works out what a client's funding tab shows and how it reacts when its parameters change.
 * Computed properties choose the visible panes and readings, the list title, count and scope, the
 * ledger columns, the missing-provider prompt and the deposit exit text, all from state that the
 * loaders (LoadAsync, LoadPaymentsAsync and the rest) fill in. Each failed load gets its own
 * inline error with a Try again button that reruns only that load. OnParametersSetAsync runs in
 * this order: it handles a returned saved payment, rebinds when a new Services object arrives,
 * then opens any claim the address names.
 */
using System.Globalization;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Client.Funding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Profile;

public partial class ProfileFundingTab : ComponentBase
{
    /// <summary>
    /// Only the reference is compared: OnParametersSetAsync reloads when a different object is
    /// passed, so changing the same instance in place does not trigger a reload.
    /// </summary>
    [Parameter, EditorRequired] public ProfileServices Services { get; set; } = null!;
    /// <summary>
    /// Its permission flags decide which panes, readings and prompts appear.
    /// </summary>
    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;

    /// <summary>The payment row a detail closed on.</summary>
    [Parameter] public int? SavedPaymentId { get; set; }

    /// <summary>The page's stamp for a save - a new one opens the payments pane on <see cref="SavedPaymentId"/>.</summary>
    [Parameter] public int SavedToken { get; set; }

    /// <summary>The address scope naming a claim to open - a client's notification deep-links it.</summary>
    [Parameter] public string? OpenScope { get; set; }

    /// <summary>Whose ledger rows are drawn - and therefore which form of the ledger is had.</summary>
    private LedgerViewer Viewer => Ctx.ReadsFundingAsFinance
        ? LedgerViewer.Finance
        : LedgerViewer.Manager;

    /// <summary>
    /// The ledger columns include the balance column only when _readsLedger is set.
    /// </summary>
    private IReadOnlyList<GridColumn<LedgerGridRow>> LedgerColumns => _readsLedger
        ? _ledgerColumns
        : _ledgerColumnsNoBalance;

    /// <summary>
    /// Recomputed on every read from _payments and the archive toggle, so Panes and ListCount
    /// always agree with what the list draws.
    /// </summary>
    private List<FundingPaymentRow> ShownPayments => ProfileFunding.Shown(_payments, _showArchived);

    /// <summary>
    /// Counts archived rows whatever the toggle, so the count is there even while they are hidden.
    /// </summary>
    private int ArchivedPayments => _payments.Count(p => p.IsArchived);

    private bool ShowsMissingProvider
    {
        get
        {
            // No prompt while payments are unread or failed, because an empty or broken list would
            // look like a missing provider.
            if (!_paymentsRead || _paymentsFailure is not null) return false;
            if (!(Ctx.ReadsFundingTerms || Ctx.CanManageFunding)) return false;
            // Also false while _chips is still null, since the null case falls back to false.
            if (!(_chips?.Any(c => c.AllowsClaims) ?? false)) return false;
            return ProfileFunding.MissesProvider(_payments);
        }
    }

    // Adds the missing provider payee, then flashes its card.
    private async Task AddProviderAsync()
    {
        // The busy flag is set and any earlier error cleared before the call, so the button cannot
        // start a second add.
        _addingProvider = true;
        _providerFailure = null;

        int id;
        try
        {
            // Creates the arrangement with only its type set to Provider; the other fields are
            // left for the user to fill in later.
            id = await Api.CreatePaymentArrangementAsync(
                Services.ClientId,
                new SavePaymentArrangementRequest { Type = PaymentInformationType.Provider });
        }
        catch (Exception ex)
        {
            // The busy flag is reset here because the return skips the reset further down; the
            // selection and the list stay as they were.
            _providerFailure = ex.ToUserMessage();
            _addingProvider = false;
            return;
        }

        // The new id is selected before the reload, so the redrawn list already has the new row
        // selected.
        _selectedPaymentId = id;
        await LoadPaymentsAsync();
        // Cleared before the flash, because FlashPaymentCardAsync waits about 2.1 s before it
        // returns.
        _addingProvider = false;
        await FlashPaymentCardAsync();
    }

    /// <summary>
    /// An empty chip list stands in until the chips load; the panel facts are null for a line id
    /// that has no entry in Services.Source.
    /// </summary>
    private FundingBar Bar => ProfileFunding.Bar(
        _chips ?? [], _selected, ChipLine,
        lineId => Services.Source.FirstOrDefault(l => l.Id == lineId) is { } entry
            ? ClientServicesRules.PanelFacts(entry) : null);

    private async Task PickChipAsync(string key)
    {
        // Chip keys are document ids written in invariant culture. An unknown key, or the chip
        // already selected, does nothing.
        var chip = _chips?.FirstOrDefault(c =>
            c.DocumentId.ToString(CultureInfo.InvariantCulture) == key);
        if (chip is not null && chip.DocumentId != _selected?.DocumentId)
            await SelectAsync(chip);
    }

    private async Task BackToCurrentAsync()
    {
        // Does nothing when ProfileFunding.BackToCurrent finds no chip to return to.
        var chip = ProfileFunding.BackToCurrent(_chips ?? [], _selected);
        if (chip is not null) await SelectAsync(chip);
    }

    // Stroke lengths for the ring, written with one decimal and a dot whatever the culture.
    private static string Num(double value) => value.ToString("0.0", CultureInfo.InvariantCulture);
    /// <summary>
    /// Gives the ring's stroke pair of arc then full length, e.g. Dash(120) gives "120.0 339.3".
    /// </summary>
    private static string Dash(double arc) => $"{Num(arc)} {Num(339.29200658769764)}";

    /// <summary>
    /// Information always comes first. Spend is dropped only once claims have loaded with Spendable
    /// at or below zero, so it shows while _claimsDto is null. A badge stays null until its data
    /// has been read.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> Panes { get {
        var panes = new List<DsSegmentScope.Segment>();
        panes.Add(new("information", "Information", null));
        panes.AddRange(_claimsDto is { Pots.Spendable: <= 0 }
            ? []
            : [new DsSegmentScope.Segment("spend", "Spend by week", null)]);
        panes.Add(new("ledger", "Transactions", _claimsDto is not null ? LedgerMovementCount : null));
        panes.AddRange(Ctx.ReadsFunderBilling ? [new DsSegmentScope.Segment("billing", "Funder billing", null)] : []);
        panes.AddRange(ShowsDeposits ? [new DsSegmentScope.Segment("deposits", "Deposits", null)] : []);
        panes.AddRange(!_readsLedger ? [] : [new("payments", "Payment information", _paymentsRead ? ShownPayments.Count : null), new("planned", "Planned purchases", _plannedRead ? _planned.Count : null), new DsSegmentScope.Segment("costing", "Costing", null)]);
        return panes; } }
    /// <summary>
    /// Transactions and Accrual always appear; Administration needs ReadsFundingTerms and Statement
    /// needs _readsLedger.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> Readings =>
        [new("ledger", "Transactions", null), ..(Ctx.ReadsFundingTerms ? new[] { new DsSegmentScope.Segment("admin", "Administration", null) } : []), ..(_readsLedger ? new[] { new DsSegmentScope.Segment("statement", "Statement", null) } : []), new("accrual", "Accrual", null)];

    /// <summary>
    /// The pane is checked before the reading, e.g. pane "ledger" with reading "statement" gives
    /// "Statement", but pane "payments" wins whatever the reading is.
    /// </summary>
    private string ListTitle => _pane switch
    {
        "payments" => "Payment information",
        "planned" => "Planned purchases",
        "deposits" => "Deposit",
        _ when _reading == "statement" => "Statement",
        _ when _reading == "admin" => "Administration",
        _ when _reading == "accrual" => "Accrual statement",
        _ => "Transactions",
    };

    /// <summary>
    /// Follows the same branches as ListTitle so each title gets its matching count; the deposits
    /// pane shows no count.
    /// </summary>
    private string ListCount => _pane switch
    {
        "payments" => ShownPayments.Count.ToString(),
        "planned" => _planned.Count.ToString(),
        "deposits" => string.Empty,
        _ when _reading == "statement" => _statementRows.Count.ToString(),
        _ when _reading == "admin" => _adminClaims.Count.ToString(),
        _ when _reading == "accrual" => _accrual.Count.ToString(),
        _ => LedgerMovementCount.ToString(),
    };

    /// <summary>
    /// Projected weeks are left out, so the count covers only real movements.
    /// </summary>
    private int LedgerMovementCount => _ledger.Count(r => !r.Projected);
    /// <summary>
    /// With 3 projected rows this reads "…, 3 of them weeks not claimed yet"; with 1 it reads "…, 1
    /// of them a week not claimed yet".
    /// </summary>
    private string LedgerTotalNote
    {
        get
        {
            var projected = _ledger.Count(r => r.Projected);
            return projected > 0
                ? $"rows on this service authorisation, {projected} of them "
                  + (projected == 1 ? "a week" : "weeks") + " not claimed yet"
                : "movements on this service authorisation";
        }
    }
    /// <summary>
    /// Empty until a chip is selected. Payments and planned purchases span more than the selected
    /// period, so their scope replaces the period with wording that depends on ReadsOwnRecord.
    /// </summary>
    private string ListScope => _selected is null ? string.Empty
        : _pane == "payments"
            ? _selected.Line + " · " + (Ctx.ReadsOwnRecord ? "every one of your service authorisations" : "every service authorisation for this client")
        : _pane == "planned"
            ? _selected.Line + " · every service authorisation on this line"
        : _selected.Line + " · " + _selected.Period;

    /// <summary>
    /// Null when there is no failure, so the markup can skip it. The retry selects the current chip
    /// again, which reloads its claims.
    /// </summary>
    private RenderFragment? ClaimsFailureContent => _claimsFailure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The claims did not load");
        builder.AddComponentParameter(2, "Message", _claimsFailure);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenElement(4, "button");
            child.AddAttribute(5, "class", "pctl");
            child.AddAttribute(6, "type", "button");
            child.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(_selected)));
            child.AddContent(8, "Try again");
            child.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// The retry reloads only the payees and leaves the selection alone.
    /// </summary>
    private RenderFragment? PaymentsFailureContent => _paymentsFailure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The payees did not load");
        builder.AddComponentParameter(2, "Message", _paymentsFailure);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenElement(4, "button");
            child.AddAttribute(5, "class", "pctl");
            child.AddAttribute(6, "type", "button");
            child.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadPaymentsAsync));
            child.AddContent(8, "Try again");
            child.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// The retry reruns only the accrual load.
    /// </summary>
    private RenderFragment? AccrualFailureContent => _accrualFailure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The accrual statement did not load");
        builder.AddComponentParameter(2, "Message", _accrualFailure);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenElement(4, "button");
            child.AddAttribute(5, "class", "pctl");
            child.AddAttribute(6, "type", "button");
            child.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAccrualAsync));
            child.AddContent(8, "Try again");
            child.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>The exit disposal the stop is quoted from, or null when nothing stands.</summary>
    private string? DepositExitStop
    {
        get
        {
            // Null when there is no deposit or no selection.
            if (_deposit is null || _selected is null) return null;
            var live = Services.Lines.Where(l => l.IsLive).ToList();
            // Needs at least one line, and every live line pending exit. When lines exist but none
            // is live, All over the empty list is true, so this counts as ended.
            var ended = Services.Lines.Count > 0 && live.All(l => l.ExitIsPending);
            return ended && DepositRules.ExitIsStopped(_depositFigures!.Unspent, _deposit.HasExitDecision)
                ? DepositRules.ExitStop(_depositFigures!.Unspent, _selected.EndDate, FundingText.Cents)
                : null;
        }
    }

    /// <summary>
    /// Null when there is no outcome, or when an exit stop is showing, so the two messages never
    /// appear together. Otherwise it gives the outcome, followed by the unspent amount formatted by
    /// FundingText.Cents in parentheses when one is recorded.
    /// </summary>
    private string? DepositExitDecided => _deposit?.ExitDecisionOutcome is null || DepositExitStop is not null
        ? null
        : _deposit.ExitDecisionUnspent is { } unspent
            ? $"{_deposit.ExitDecisionOutcome} ({FundingText.Cents(unspent)} unspent)"
            : _deposit.ExitDecisionOutcome;

    /// <summary>
    /// The retry reruns only the deposit load.
    /// </summary>
    private RenderFragment? DepositFailureContent => _depositFailure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The deposit did not load");
        builder.AddComponentParameter(2, "Message", _depositFailure);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenElement(4, "button");
            child.AddAttribute(5, "class", "pctl");
            child.AddAttribute(6, "type", "button");
            child.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadDepositAsync));
            child.AddContent(8, "Try again");
            child.CloseElement();
        }));
        builder.CloseComponent();
    };

    private RenderFragment? PlannedFailureContent => _plannedFailure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The planned purchases did not load");
        builder.AddComponentParameter(2, "Message", _plannedFailure);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(child =>
        {
            child.OpenElement(4, "button");
            child.AddAttribute(5, "class", "pctl");
            child.AddAttribute(6, "type", "button");
            // The retry reloads planned purchases for the selected chip's line.
            child.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadPlannedAsync(_selected!.LineId)));
            child.AddContent(8, "Try again");
            child.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>Binds once a service is there - every tab, the ones that do not claim as well as the ones that do.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // A detail closing hands the row back in this parameter-set.
        if (SavedToken != _seenSavedToken)
        {
            // Each new token is consumed once, even when no payment id comes with it. Because the
            // flash is awaited, the steps below wait until its 2.1 s delay ends or is cancelled.
            _seenSavedToken = SavedToken;
            if (SavedPaymentId is { } savedId)
            {
                _pane = "payments";
                _selectedPaymentId = savedId;
                await FlashPaymentCardAsync();
            }
        }

        // After a failed services load the tab neither rebinds nor opens a claim, but the
        // saved-payment handling above has already run.
        if (Services.LoadFailure is not null) return;

        // A new services object rebinds the tab; the selected chip is carried over only while it
        // is still the same client.
        if (!ReferenceEquals(_bound, Services))
        {
            // On the first bind _bound is null, so nothing is carried over. With a different
            // client id the selection is dropped too.
            var prior = _bound?.ClientId is { } priorClient && priorClient == Services.ClientId
                ? _selected : null;
            _bound = Services;
            await LoadAsync(prior);
            // Runs after LoadAsync so the deposit is read for the newly loaded selection.
            await ReadDepositForPaneAsync();
        }

        // Runs on every parameter set; its own guards turn repeats into no-ops.
        await OpenAddressedClaimAsync();
    }

    /// <summary>
    /// Opens the claim the address names - at most once for an address, and only once the chips
    /// are there to search.
    /// </summary>
    private async Task OpenAddressedClaimAsync()
    {
        var wanted = ClaimRules.AddressedClaim(OpenScope);
        // With no claim in the address the memory is reset, so a later address naming the same
        // claim opens it again.
        if (wanted is not { } claimId) { _addressedClaim = null; return; }
        // While _chips is null nothing happens yet; a later parameter set tries again.
        if (claimId == _addressedClaim || _chips is null) return;

        // Claimed before the awaits below - this is entered again while they settle.
        _addressedClaim = claimId;

        // The scope is taken out of the address once it has been read.
        Nav.NavigateTo($"/people/{Services.ClientId}?tab=funding", replace: true);

        // A missing holder produces one of two messages, depending on whether any chip's claims
        // failed to read.
        var (holder, failure) = await FindClaimAsync(claimId);
        if (holder is null)
        {
            _addressedClaimMissing = failure is null
                ? "Claim " + ClaimRules.NumberOrId(null, claimId) + " is not on any of "
                  + "this client's service authorisations that are open to you. It may "
                  + "have been deleted since the notification was sent."
                : "The service authorisations could not be read to find claim " + ClaimRules.NumberOrId(null, claimId) + ". " + failure;
            // Redraws so the message shows, since nothing else in this path triggers a render.
            StateHasChanged();
            return;
        }

        if (holder.DocumentId != _selected?.DocumentId) await SelectAsync(holder);
        // Checked again after selecting, because the selection may have moved on or its claims
        // failed to load; in that case it stops without a message.
        if (_selected?.DocumentId != holder.DocumentId || _claimsDto is null) return;
        if (_pane != "information") await SetPane("information");
        Ctx.Edit("view:claim:" + claimId);
    }

    /// <summary>The chip holding a claim.</summary>
    private async Task<(FundingDocChip? Holder, string? Failure)> FindClaimAsync(int claimId)
    {
        string? failure = null;
        foreach (var chip in ProfileFunding.ClaimSearchOrder(_chips ?? [], _selected))
        {
            try
            {
                // The selected chip reuses claims that are already loaded; every other chip costs
                // one fetch, in the order ProfileFunding.ClaimSearchOrder gives.
                var claims = chip.DocumentId == _selected?.DocumentId && _claimsDto is not null
                    ? _claimsDto
                    : await Api.GetClaimsForDocumentAsync(chip.DocumentId);
                if (claims is not null && ProfileFunding.Holds(claims, claimId))
                    return (chip, null);
            }
            catch (Exception ex) { failure = ex.ToUserMessage(); }
        }
        return (null, failure);
    }

    private async Task FlashPaymentCardAsync()
    {
        // Cancels any running flash so the newest one owns the turn-off. A cancelled flash returns
        // without clearing the flag, leaving it on for its successor.
        _flashOff?.Cancel();
        var off = _flashOff = new CancellationTokenSource();
        _paymentFlash = true;
        try { await Task.Delay(2100, off.Token); }
        catch (OperationCanceledException) { return; }
        _paymentFlash = false;
        // Needed because the flag changes after a delay rather than in a UI event, so nothing else
        // would redraw.
        StateHasChanged();
    }

    /// <summary>Reads again, keeping the selected chip.</summary>
    private Task LoadAsync() => LoadAsync(_selected);
}
