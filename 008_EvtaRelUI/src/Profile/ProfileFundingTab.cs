/*
 * Loads and shows a client's funding. It fetches each service line, turns them into selectable
 * authorisation chips, and loads the chosen authorisation's claims, ledger movements and server
 * projection into the panel, ledger, statement and administration views. LoadAsync resets the
 * component's flags and cached lists, picks a chip, hands it to SelectAsync, and starts a
 * background pass that fills in the other chips' projected balances. SelectAsync and
 * LoadProjectionAsync both feed ShowDocument, which rebuilds every derived view from the held
 * claims, movements and projection, and drops results for a chip that is no longer selected.
 * ReportClaims and ReportPane report each change outward so the printable sheet follows the open
 * pane.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Modules;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Funding tab. One chip per service authorisation, the current one selected first.
/// </summary>
/// <remarks>
/// The projected balance is fetched from the server; the tab does no projection of its own.
/// </remarks>
public partial class ProfileFundingTab : ComponentBase
{
    /// <summary>
    /// Reads the service lines and builds the chips. Loads the selected authorisation's tabs and
    /// panel, and marks every other chip's projected balance.
    /// </summary>
    private async Task LoadAsync(FundingDocChip? keep)
    {
        // Clearing the chips and the read flags first means a reload starts from nothing: the
        // payments and accrual reads in SelectAsync run again because their flags are false.
        _loadFailure = null;
        _chips = null;
        _lineFunding.Clear();
        _linePlanned.Clear();
        _paymentsRead = false;
        _accrualRead = false;
        // Both permission checks are read before the service lines, so SelectAsync and the row
        // menus see this load's answers.
        _readsLedger = await ReadsLedgerAsync();
        _opensClaimRuns = await OpensClaimRunsAsync();

        try
        {
            // The service lines are fetched in parallel, one request per source line. A failure in
            // any of them fails the whole set and lands in the catch below.
            var lines = await Task.WhenAll(
                Services.Source.Select(l => Api.GetServiceLineByIdAsync(l.Id)));
            // Lines that came back null are dropped before the chips are built, and the non-null
            // assertion only silences the compiler's nullability warning.
            _chips = ProfileFunding.Chips(lines.Where(d => d is not null)!, DateTime.Today);
        }
        catch (Exception exception)
        {
            _loadFailure = exception.ToUserMessage();
            return;
        }

        // The kept chip wins if its document is still among the new chips. Otherwise the one in
        // the "Current" state wins, then the first chip. For example, a kept document 7 that is
        // gone after a reload falls through to the current chip.
        var chip = keep is not null
                 ? _chips.FirstOrDefault(c => c.DocumentId == keep.DocumentId)
                  ?? _chips.FirstOrDefault(c => c.State == "Current") ?? _chips.FirstOrDefault()
                 : _chips.FirstOrDefault(c => c.State == "Current") ?? _chips.FirstOrDefault();

        // With no chips there is nothing to select. The pane clears and no projections are
        // fetched.
        if (chip is null) { _selected = null; return; }

        // Projected balances from the previous chip set are cleared before the new selection, so a
        // chip's line never shows a stale figure.
        _chipProjected.Clear();
        await SelectAsync(chip);
        // Not awaited, so LoadAsync finishes once the selection has loaded while the other chips'
        // balances keep arriving. The loop stops itself when a later load replaces _chips.
        _ = LoadChipProjectionsAsync(_chips);
    }

    /// <summary>
    /// Loads one authorisation's claims, its panel, and its tabs. Each read is its own request,
    /// run together; a failure in one leaves the other's view standing.
    /// </summary>
    private async Task SelectAsync(FundingDocChip chip)
    {
        _selected = chip;
        // Publish runs before any reads start, so the rest of the page learns of the new selection
        // straight away.
        Publish();
        _claimsFailure = null;
        _claimsDto = null;
        _info = null;
        _head = null;
        // Every list this pane shows is reset with the ledger, overwriting only once each arrives,
        // so a selection's print is never the one before it.
        _ledger = new List<LedgerGridRow>();
        _statementRows = new List<LedgerGridRow>();
        _movements = new List<FundingMovementDto>();
        _projection = null;
        _openWeek = null;
        _adminClaims = new List<FundingClaimRow>();
        // The loading banner stands until the kept load's callbacks or the finally block clear it,
        // and only while this chip is still selected.
        _claimsLoading = new GridLoading("Loading this service authorisation's ledger");
        ReportClaims();
        ReportPane();
        StateHasChanged();

        try
        {
            // The ledger permission is part of the kept-load key, so a read made with or without
            // the ledger is not reused for the other case.
            var reads = _readsLedger;
            // The document and its ledger are one kept load under one key, their fetches running
            // together inside it.
            await KeptClaims.RunAsync(KeptScreens.Key(
                KeptKeys.Person(Services.ClientId) + "funding-document", chip.DocumentId, reads),
                async () =>
                {
                    var claims = Api.GetClaimsForDocumentAsync(chip.DocumentId);
                    // Without the ledger permission the movements are an empty list, and the
                    // ledger shows claims only.
                    var ledger = reads
                        ? Api.GetLedgerMovementsAsync(chip.DocumentId)
                        : Task.FromResult(new List<FundingMovementDto>());
                    // WhenAll only waits for both fetches to finish. Each fault surfaces again
                    // when its own task is awaited on the next lines.
                    try { await Task.WhenAll(claims, ledger); } catch { /* read below */ }
                    // A null document becomes DocumentGone, which the catch below turns into the
                    // not-found message rather than a general error.
                    var document = await claims ?? throw new DocumentGone();
                    return new DocumentRead(document, await ledger);
                },
                read => ShowDocument(chip, read),
                () =>
                {
                    // This callback clears the banner only when the selection is still this chip,
                    // so a later selection's banner is left alone.
                    if (_selected?.DocumentId == chip.DocumentId) _claimsLoading = null;
                    StateHasChanged();
                },
                null);
        }
        catch (DocumentGone)
        {
            // Every failure is recorded only for the chip still selected. An answer for an
            // abandoned selection must not mark the current one as failed.
            if (_selected?.DocumentId == chip.DocumentId)
                _claimsFailure = "The service authorisation was not found. It may have been deleted since the page opened.";
        }
        catch (Exception exception)
        {
            if (_selected?.DocumentId == chip.DocumentId)
                _claimsFailure = exception.ToUserMessage();
        }
        finally
        {
            if (_selected?.DocumentId == chip.DocumentId) _claimsLoading = null;
        }

        // Reports the pane again so a print reflects the document's arrival or its failure.
        ReportPane();

        // The projection runs on the server. Fetched beside the fund terms and the ledger, not
        // after, and awaited last.
        var projecting = chip.AllowsClaims && _claimsFailure is null
            ? LoadProjectionAsync(chip)
            : Task.CompletedTask;

        // Terms are read with the funding-terms permission or the ledger; planned purchases and
        // payees only with the ledger.
        if (_readsLedger || Ctx.ReadsFundingTerms) await LoadLineFundingAsync(chip.LineId);
        if (_readsLedger) await LoadPlannedAsync(chip.LineId);
        // Payments and accrual are skipped once their read flag is set, and LoadAsync clears both
        // flags on each reload.
        if (_readsLedger && !_paymentsRead) await LoadPaymentsAsync();
        if (!_accrualRead) await LoadAccrualAsync();
        // The projection's errors are swallowed inside LoadProjectionAsync, so this await does not
        // throw for them.
        await projecting;
    }

    /// <summary>
    /// Fetches the server's projection for <paramref name="chip"/>'s authorisation and lays the
    /// period's figures in where the document has arrived.
    /// </summary>
    private async Task LoadProjectionAsync(FundingDocChip chip)
    {
        SupportProjectionDto? projection;
        try { projection = await Api.GetSupportProjectionAsync(chip.DocumentId); }
        // Quiet: where there is no projection to show, the settled figures stand.
        catch (Exception) { return; }

        // Proves only that the selection is still this chip and an answer came.
        if (_selected?.DocumentId != chip.DocumentId || projection is null) return;
        // The projection is kept for ShowDocument, and its total also feeds the chip line through
        // _chipProjected.
        _projection = projection;
        _chipProjected[chip.DocumentId] = projection.Total;
        // If the document is already shown, it is rebuilt with the held claims and movements so
        // the panel, head figures and ledger take in the projection. If the document arrives
        // later, ShowDocument reads _projection itself.
        if (_claimsDto is { } current && current.ServiceDocumentId == chip.DocumentId)
            ShowDocument(chip, new DocumentRead(current, _movements));
        StateHasChanged();
    }

    /// <summary>The page's kept loads for the selected authorisation's document.</summary>
    private KeptLoad KeptClaims => _keptClaims ??= KeptLoad.For(Provider);

    /// <summary>
    /// Builds the panel, the ledger and the tabs' claim rows from a document's claims and ledger
    /// movements. Run when the document arrives, and again when its projection arrives.
    /// </summary>
    private void ShowDocument(FundingDocChip chip, DocumentRead read)
    {
        // Drops a document read that arrives after the user has moved to another chip.
        if (_selected?.DocumentId != chip.DocumentId) return;
        var (claimsDto, movements) = read;
        _claimsDto = claimsDto;
        _movements = movements;

        Ctx.ClaimsLoaded?.Invoke(chip.DocumentId, claimsDto);

        // Both builders take _projection, which may still be null at this point. They are rebuilt
        // when LoadProjectionAsync calls back in.
        _info = ProfileFunding.Information(claimsDto, chip, DateTime.Today, _projection);
        _head = ProfileFunding.HeadFigures(claimsDto, _projection);
        // The ledger carries the projection as well as the settled movements, so it rebuilds
        // whenever either arrives.
        IEnumerable<FundingMovementDto> projected = _projection?.ServiceDocumentId == chip.DocumentId
            ? ClientFundingLedger.Projected(_projection)
            : Array.Empty<FundingMovementDto>();
        // The projected movements count only when the projection belongs to this chip's document.
        // They are composed together with the settled movements, starting from the pots'
        // support-left figure.
        var composed = ClientFundingLedger.Compose(claimsDto.SupportClaims,
            movements.Concat(projected), claimsDto.Pots.SupportLeft);
        // The grid rows depend on Viewer, so the same composed ledger can read differently for
        // different viewers.
        _ledger = ProfileFunding.Ledger(composed, Viewer);
        // The statement reads from the same composed rows as the ledger.
        _statementRows = ProfileFunding.Ledger(LedgerRules.Statement(composed), Viewer);
        // ReportClaims and ReportPane follow here because the export reads the rebuilt _ledger and
        // pane state.
        _adminClaims = ProfileFunding.Claims(claimsDto.AdministrationClaims);
        ReportClaims();
        ReportPane();
    }

    /// <summary>Opens a projected week's detail, or the claim or movement the row opens.</summary>
    private void OpenLedgerRow(LedgerGridRow row)
    {
        // A projected-week row carries its week's Monday. The matching week of the projection is
        // opened by comparing WeekStart.Date.
        if (row.ProjectedWeek is { } monday)
        {
            _openWeek = _projection?.Weeks.FirstOrDefault(w => w.WeekStart.Date == monday);
            return;
        }
        // Rows with neither a projected week nor an Opens target do nothing.
        if (row.Opens is { } opens) Ctx.Edit(opens);
    }

    /// <summary>The chip's summary, with its projected balance once that has arrived.</summary>
    private string ChipLine(FundingDocChip chip) =>
        chip.Document is { } document && _chipProjected.TryGetValue(chip.DocumentId, out var projected)
            ? ClientFundingRules.ChipSummary(document, DateTime.Today, projected)
            : chip.Summary;

    /// <summary>
    /// Fetches the projected balance of every other current chip, one at a time; stops once the
    /// chips have been rebuilt.
    /// </summary>
    private async Task LoadChipProjectionsAsync(List<FundingDocChip> chips)
    {
        // Skips earlier chips, the selected chip (whose projection SelectAsync loads) and any chip
        // whose end date is before today. For example, a chip that ended yesterday gets no
        // balance.
        foreach (var chip in chips.Where(c => !c.IsEarlier
                     && c.DocumentId != _selected?.DocumentId
                     && c.EndDate.Date >= DateTime.Today))
        {
            SupportProjectionDto? projection;
            try { projection = await Api.GetSupportProjectionAsync(chip.DocumentId); }
            catch (Exception) { continue; }

            // LoadAsync assigns a new _chips list on every reload. A different reference means
            // this pass belongs to an older load and must stop writing balances.
            if (!ReferenceEquals(_chips, chips)) return;
            // A failed or null projection leaves that chip showing its plain summary.
            if (projection is not null)
            {
                _chipProjected[chip.DocumentId] = projection.Total;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Non-claim rows map to null in ExportClaimOf, and OfType removes them, so the export holds
    /// claim rows only.
    /// </summary>
    private void ReportClaims() =>
        Ctx.Shown?.Invoke(new RecordExportRequest(RecordExportKind.Claims)
        {
            Claims = _ledger.Select(ExportClaimOf).OfType<ExportClaim>().ToList(),
            Line = ExportLine,
            Applied = "Newest first",
        });

    /// <summary>
    /// The export line is the selected chip's line and period joined by " · ", or null when nothing
    /// is selected.
    /// </summary>
    private string? ExportLine => _selected is { } selected ? selected.Line + " · " + selected.Period : null;

    /// <summary>
    /// The file name takes the selected line and period unless authorisation is false or nothing is
    /// selected. For example, Xl("Ledger") gives "Ledger" plus the line and period, and
    /// Xl("Ledger", false) gives "Ledger".
    /// </summary>
    private GridExportOptions Xl(string name, bool authorisation = true) =>
        new(authorisation && _selected is { } selected ? $"{name} {selected.Line} {selected.Period}" : name,
            name, null);

    /// <summary>
    /// Like Xl, but adds only the selected line, for sheets that do not depend on the period.
    /// </summary>
    private GridExportOptions XlLine(string name) =>
        new(_selected is { } selected ? name + " " + selected.Line : name, name, null);

    /// <summary>Reports the sheet the open pane prints, where it prints one.</summary>
    private void ReportPane()
    {
        // Reports only when a chip is selected, a Shown handler exists and the open pane and
        // reading are ones that print.
        if (_selected is { } selected && Ctx.Shown is { } shown && FundingExportSheets.Prints(_pane, _reading))
            shown(PaneSheet(selected, FundingExportSheets.Source(_pane, _reading, selected.DocumentId)));
    }

    private RecordExportRequest PaneSheet(FundingDocChip s, string source)
    {
        // Each case reports a failure first, then a not-yet-read placeholder, then the finished
        // sheet, so a print never shows half-loaded figures as complete.
        var title = FundingExportSheets.Title(_pane, _reading);
        var line = s.Line + " · " + s.Period;
        switch (_pane)
        {
            case "information":
                if (_claimsFailure is not null) return NotReady("The service authorisation", line, (title, source));
                if (_info is null) return NotReady(line, (title, source));
                // Rates and administration rows go in only with the terms permission, terms loaded
                // without failure for this chip's line, and no reason for absent rates. Otherwise
                // the sheet prints the information alone.
                var terms = Ctx.ReadsFundingTerms && _fundingLoaded && _fundingFailure is null
                    && _funding?.ServiceLineId == s.LineId
                    && ClientFundingRules.RatesAbsentReason(_funding) is null;
                List<RateCard>? rates = null;
                if (terms)
                {
                    // The rates are copied so the notes card can be appended without changing
                    // _rates.
                    rates = _rates.ToList();
                    if (_funding?.Notes is { Length: > 0 } notes) rates.Add(new RateCard("Notes", notes, null, false));
                }
                return FundingExportSheets.Information(_info, rates, terms ? _adminRows : null, line, source);
            case "deposits":
                if (_depositFailure is not null) return NotReady("The deposit", null, (title, source));
                return _depositRead
                    ? FundingExportSheets.Deposit(_depositRows, _depositFigures, source)
                    : NotReady(null, (title, source));
            case "payments":
                if (_paymentsFailure is not null) return NotReady("The payees", null, (title, source));
                return _paymentsRead
                    ? FundingExportSheets.Payees(ShownPayments, source)
                    : NotReady(null, (title, source));
            case "planned":
                if (_plannedFailure is not null) return NotReady("The planned purchases", s.Line, (title, source));
                return _plannedRead
                    ? FundingExportSheets.Planned(_planned, s.Line, source)
                    : NotReady(s.Line, (title, source));
            default:
                // The default pane covers the accrual reading, which does not depend on the
                // selected document, and then the document's statement or administration readings.
                if (_reading == "accrual")
                {
                    if (_accrualFailure is not null) return NotReady("The accrual statement", null, (title, source));
                    return _accrualRead
                        ? FundingExportSheets.Accrual(_accrual, source)
                        : NotReady(null, (title, source));
                }
                if (_claimsFailure is not null) return NotReady("The service authorisation", line, (title, source));
                // A document still loading counts as not ready even when an older _claimsDto is
                // held.
                if (_claimsDto is not { } claims || _claimsLoading is not null) return NotReady(line, (title, source));
                return _reading == "admin"
                    ? FundingExportSheets.Administration(claims, _adminClaims, line, source)
                    : FundingExportSheets.Statement(claims, _statementRows, line, source);
        }
    }

    private IReadOnlyList<GridMenuItem> LedgerActions(LedgerGridRow row)
    {
        var items = new List<GridMenuItem>();
        // The make-up entry needs the claim-run permission and a support claim that is not an
        // administration fee.
        if (_opensClaimRuns && LedgerClaimOf(row) is { } support
            && support.FundingPurpose == FundingPurpose.Support && !support.IsAdministrationFee)
        {
            items.Add(new GridMenuItem("How this claim was made up",
                () => _ = OpenMakeUpAsync(support.Id), false, null));
        }

        // The export handler is copied to a local so the menu action uses the handler present when
        // the menu was built.
        var export = Ctx.Export;
        if (export is not null && ExportClaimOf(row) is { } claim)
        {
            items.Add(new GridMenuItem("Print or export this claim",
                () => export(new RecordExportRequest(RecordExportKind.Claim) { Claims = [claim], Line = ExportLine }),
                false, null));
        }

        // Correction entries need the adjust permission, a fix handler and a selected
        // authorisation. The claim's Correction value decides between the move entry and the two
        // reverse entries.
        if (Ctx.CanAdjustFunding && Ctx.FixFunding is { } fix && SelectedAuthorisation is { } at)
        {
            if (LedgerClaimOf(row) is { } claimed)
            {
                if (claimed.Correction == ClaimCorrection.Move)
                {
                    items.Add(new GridMenuItem("Move to another service…",
                        () => fix(new FundingFix(at, claimed, null, null)), false, null));
                }
                else if (claimed.Correction == ClaimCorrection.Reverse)
                {
                    items.Add(new GridMenuItem("Claimed against the wrong service…",
                        () => fix(new FundingFix(at, claimed, null, AdjustmentMovement.WrongService)), false, null));
                    items.Add(new GridMenuItem("Claimed against the wrong client…",
                        () => fix(new FundingFix(at, claimed, null, AdjustmentMovement.WrongClient)), false, null));
                }
            }
            else if (LedgerMovementOf(row) is { Kind: LedgerMovementKind.Adjustment, Reversible: true, AdjustmentId: not null } movement)
            {
                // Only reversible adjustment movements with an adjustment id offer reversal, and
                // claim rows never reach this branch.
                items.Add(new GridMenuItem("Reverse this adjustment…",
                    () => fix(new FundingFix(at, null, movement, null)), false, null));
            }
        }
        return items;
    }

    private IReadOnlyList<GridMenuItem> PaymentActions(FundingPaymentRow row)
    {
        var items = new List<GridMenuItem>();
        // Each contact entry appears only when the payee has that contact, so a row with neither
        // gets an empty menu.
        if (row.Phone is { } phone)
            items.Add(new GridMenuItem("Call " + row.Payee, () => Ctx.Call(phone), false, null));
        if (row.Email is { } email)
            items.Add(new GridMenuItem("Email " + row.Payee, () => Ctx.Email(email), false, null));
        return items;
    }

    private async Task<bool> OpensClaimRunsAsync()
    {
        try
        {
            // A failed permission read counts as no permission, hiding the make-up entry rather
            // than failing the load.
            return ModuleSurfaces.May(await Api.GetCurrentUserPermissionsAsync(), "PAYMENTS_CLAIM_RUN", null);
        }
        catch (Exception)
        {
            return false;
        }
    }

    private async Task OpenMakeUpAsync(int claimId)
    {
        try
        {
            // A null answer means no claim run produced the claim. The explanatory message is
            // shown instead of the make-up.
            _makeUp = await Api.GetClaimRunLineAsync(claimId);
            if (_makeUp is null)
                _makeUpMissing = "No claim run made this claim, so there is no record of the shifts behind it. A claim entered by hand, or made before 27 September 2026, did not keep them.";
        }
        catch (Exception exception)
        {
            _makeUpMissing = exception.ToUserMessage();
        }
        // Runs through InvokeAsync because this task is started from a menu action and not
        // awaited, so the render goes back through the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    private ServiceClaimListDto? LedgerClaimOf(LedgerGridRow row)
    {
        // Claim rows carry ids made of "cl" and the claim id. For example, "cl42" finds support
        // claim 42, and "cl" with a non-numeric tail gives null.
        if (_claimsDto is null || !row.Id.StartsWith("cl", StringComparison.Ordinal)
            || !int.TryParse(row.Id.AsSpan(2), out var id))
            return null;
        return _claimsDto.SupportClaims.FirstOrDefault(c => c.Id == id);
    }

    private FundingMovementDto? LedgerMovementOf(LedgerGridRow row)
    {
        // Movement rows use "mv" and the movement id in the same way, so "mv17" finds movement 17
        // among the shown movements.
        if (!row.Id.StartsWith("mv", StringComparison.Ordinal) || !int.TryParse(row.Id.AsSpan(2), out var id))
            return null;
        return _movements.FirstOrDefault(m => m.Id == id);
    }

    private ExportClaim? ExportClaimOf(LedgerGridRow row)
    {
        // A claim row exports only when it also opens something and the document is loaded.
        if (row.Opens is null || _claimsDto is null || !row.Id.StartsWith("cl", StringComparison.Ordinal)
            || !int.TryParse(row.Id.AsSpan(2), out var id))
            return null;
        var claim = _claimsDto.SupportClaims.FirstOrDefault(c => c.Id == id);
        if (claim is null) return null;

        const string ToIrd = " to IRD";
        // When the GST line ends with the ToIrd suffix, that suffix is cut off. A line of "15.00"
        // plus the suffix yields "15.00", and any other line yields null.
        var gstToIrd = row.GstLine is { } gstLine && gstLine.EndsWith(ToIrd, StringComparison.Ordinal)
            ? gstLine[..^ToIrd.Length]
            : null;
        // The amount is the negated sort value, so a sort value of -120 exports as 120.
        return new ExportClaim(row.Reference, row.Counterparty, row.Purpose, row.Period, row.Status,
            -row.AmountSort, claim.Gst, claim.GstUnsplit, claim.Date, claim.DatePaid, gstToIrd, claim.Notes);
    }

    private async Task LoadDepositAsync()
    {
        // Clears any earlier failure and shows the loading state before the deposit read starts.
        _depositFailure = null;
        _depositLoading = new GridLoading("Loading the deposit");
        try
        {
            // The deposit is kept per client under the person key plus "deposit", using its own
            // kept load separate from the claims.
            await (_keptDeposit ??= KeptLoad.For(Provider)).ShowAsync<DepositRead>(
                KeptKeys.Person(Services.ClientId) + "deposit",
                async () => new DepositRead(await Api.GetDepositAsync(Services.ClientId)),
                read =>
                {
                    _deposit = read.Deposit;
                    var movements = ProfileEditor.Movements(_deposit);
                    // The rows come from walking the movements in order, while the figures are
                    // computed from the same movements.
                    _depositRows = ProfileFunding.Deposit(DepositRules.Walk(movements));
                    _depositFigures = DepositRules.Figures(movements);
                    _depositRead = true;
                    Ctx.DepositLoaded?.Invoke(_deposit, _depositFigures);
                    ReportPane();
                },
                StateHasChanged);
        }
        catch (Exception exception)
        {
            // A failure is shown on the deposit pane, and the finally block still clears loading
            // and reports the pane so the print shows the failure.
            _depositFailure = exception.ToUserMessage();
        }
        finally
        {
            _depositLoading = null;
            ReportPane();
            StateHasChanged();
        }
    }
}
