using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Raldalio.Core.Funding;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;


namespace EvtaRel.UI.Profile;



/// <summary>
/// The Funding tab - authorised support as a ledger: what the person
/// has been given, what they have spent, and what is left.
/// </summary>
public partial class ProfileFundingTab : ComponentBase
{
    private string _pane = "information";
    private string _reading = "ledger";
    private List<LedgerGridRow> _ledger = new();
    private List<LedgerGridRow> _statementRows = new();
    private List<Raldalio.Application.DTOs.Funding.FundingMovementDto> _movements = new();
    private readonly Dictionary<int, decimal> _chipProjected = new();
    private List<FundingClaimRow> _adminClaims = new();
    private List<DepositGridRow> _depositRows = new();
    private bool _readsLedger = true;
    private readonly Dictionary<int, Raldalio.Application.DTOs.Services.ServiceLineFundingDto?> _lineFunding = new();
    private List<RateCard> _rates = new();
    private List<AdminPercentRow> _adminRows = new();
    private List<FundingPaymentRow> _payments = new();
    private readonly Dictionary<int, List<Raldalio.Application.DTOs.Services.PlannedPurchaseDto>?> _linePlanned = new();
    private List<PlannedRow> _planned = new();
    private List<AccrualRow> _accrual = new();

    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = null!;

    [Inject]
    private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// The accrual view - potential spend, the statement's third column -
    /// loads once on entry, and switching between settled and all needs no
    /// fetch at all.
    /// </summary>
    private async System.Threading.Tasks.Task LoadAccrualAsync()
    {
        // The previous failure is cleared first so an old message is not shown beside a fresh
        // attempt.
        _accrualFailure = null;
        _accrualLoading = new GridLoading("Loading the accrual statement");

        // KEPT: a statement that was already read remounts from the cache, and the network re-check proves it still holds before the view is redrawn
        try
        {
            // The kept loader is created on first use and reused afterwards. The apply step below
            // can run more than once per call, first from the cache and then after the re-check,
            // so it only assigns state.
            await (_keptAccrual ??= KeptLoad.For(Provider)).ShowAsync(
                KeptKeys.Person(Services.ClientId) + "accrual",
                () => Api.GetAccrualClaimsForClientAsync(Services.ClientId),
                movements =>
                {
                    _accrual = ProfileFunding.Accrual(movements);
                    _accrualRead = true;
                    ReportPane();
                },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            _accrualFailure = ex.ToUserMessage();
        }
        finally
        {
            // This runs after both success and failure, so the loading notice never outlives the
            // attempt. The pane is reported again with its final state.
            _accrualLoading = null;
            ReportPane();
        }
    }

    private async System.Threading.Tasks.Task ReadPlannedAgainAsync(int lineId)
    {
        // a change changes the whole set, so the cached read is taken back
        _linePlanned.Remove(lineId);
        await LoadPlannedAsync(lineId);
    }

    private void ShowPlanned(List<Raldalio.Application.DTOs.Services.PlannedPurchaseDto> purchases)
    {
        _planned = ProfileFunding.Planned(purchases);
        _plannedRead = true;
        _plannedLoading = null;

        // the list's rows carry the planned count and the cost on call, so
        // its name badge and the balance can be cross-checked - `FundingGuard`
        Ctx.PlannedLoaded?.Invoke(purchases);
        ReportPane();
    }

    /// <summary>
    /// One authorisation read, once. `GetServiceLineFundingAsync` is not
    /// memoised - each call makes its own request - and selection can land
    /// twice for the same chip.
    /// </summary>
    private System.Threading.Tasks.Task LoadLineAsync(int lineId) => SimpleWork.DuringAsync(this, async () =>
    {
        var funding = await Api.GetServiceLineFundingAsync(lineId);
        // A null result is stored as well, so an authorisation with no funding still counts as
        // read.
        _lineFunding[lineId] = funding;
        if (_selected?.LineId == lineId)
        {
            ShowLine(funding);
        }
    }, "loading the funding details");

    private void ShowLine(ServiceLineFundingDto? funding)
    {
        _funding = funding;
        _fundingLoaded = true;

        // the workspace's balance check reads the figures the pane holds - `FundingGuard`
        if (funding is not null)
        {
            Ctx.FundingLoaded?.Invoke(funding);
        }

        // Rates and admin percentages are only built for funding that exists and applies. Anything
        // else shows empty grids rather than stale rows from the previously selected chip.
        _rates = funding is { Exists: true, IsApplicable: true }
            ? ProfileFunding.Rates(funding)
            : [];
        _adminRows = funding is { Exists: true, IsApplicable: true }
            ? ProfileFunding.AdminPercentages(funding)
            : [];
        ReportPane();
    }

    /// <summary>
    /// The person's payees, read once they are shown.
    /// </summary>
    private async System.Threading.Tasks.Task LoadPaymentsAsync()
    {
        _paymentsFailure = null;
        _paymentsLoading = new GridLoading("Loading the payees");

        // KEPT: the page's read outlives the component, so a second entry draws the old read and re-checks, and a still-valid answer draws nothing more
        try
        {
            await (_keptPayments ??= KeptLoad.For(Provider)).ShowAsync(
                KeptKeys.Person(Services.ClientId) + "payees",
                () => Api.GetPaymentArrangementsAsync(Services.ClientId),
                arrangements =>
                {
                    _payments = ProfileFunding.Payments(arrangements);

                    // a payee the tab arrives on is never hidden - its detail loads under the grid
                    if (_payments.Any(p => p.IsArchived && p.Id == _selectedPaymentId))
                    {
                        _showArchived = true;
                    }
                    _paymentsRead = true;

                    // the balance figures the arrangements carried are loaded
                    Ctx.PaymentsLoaded?.Invoke(arrangements);

                    ReportPane();
                },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            _paymentsFailure = ex.ToUserMessage();
        }
        finally
        {
            // As with the accrual read, this clears even after a failure so the grid does not stay
            // in its loading state.
            _paymentsLoading = null;
            ReportPane();
        }
    }

    private async System.Threading.Tasks.Task SetPane(string pane)
    {
        _pane = pane;
        // The selection is published before any deposit read, so the page learns of the new pane
        // at once while the deposits are still loading.
        Publish();
        ReportPane();

        // the heading's totals fold the pane's balance check, which needs its read first
        if (pane == "deposits" && !_depositRead)
        {
            await LoadDepositAsync();
        }
    }

    /// <summary>
    /// Whether the deposits pane belongs on the bar - a manager's pots can
    /// be corrected to zero, so the ability shows the pane; a member's
    /// stops meaning anything once the deposit is spent.
    /// </summary>
    private bool ShowsDeposits => Ctx.CanManageDeposits || (_depositRead && _depositFigures.Deposited > 0m);

    /// <summary>
    /// Reads a member's deposit figures for the pane, and leaves the
    /// deposits pane once they show nothing deposited.
    /// </summary>
    private async System.Threading.Tasks.Task ReadDepositForPaneAsync()
    {
        // Managers keep the pane regardless of the figures, and an earlier read is reused, so
        // neither needs this read. Nothing is read here when the tab is not reading the ledger.
        if (Ctx.CanManageDeposits || _depositRead || !_readsLedger)
        {
            return;
        }

        await LoadDepositAsync();

        // once read, a member's pane stops meaning anything at zero
        if (!ShowsDeposits && _pane == "deposits")
        {
            await SetPane("information");
        }
    }

    private void Publish()
    {
        // A null selection is still published, so the page clears whatever it was showing.
        var selection = _selected is null
            ? null
            : new FundingSelectionInfo(_selected.DocumentId, _selected.LineId, _selected.AllowsClaims, _pane, _reading, SelectedAuthorisation);
        Ctx.FundingSelection?.Invoke(selection);
    }

    private Raldalio.Application.DTOs.Funding.FundedAuthorisationDto? SelectedAuthorisation => _selected is null
        ? null
        : new Raldalio.Application.DTOs.Funding.FundedAuthorisationDto
        {
            ServiceDocumentId = _selected.DocumentId,
            ServiceLineId = _selected.LineId,
            ServiceName = _selected.Line,
            StartDate = _claimsDto?.StartDate ?? default,
            EndDate = _claimsDto?.EndDate ?? _selected.EndDate,
            Remaining = _claimsDto?.Pots.SupportLeft ?? 0m,
        };

    private void SetReading(string reading)
    {
        _reading = reading;
        // The reading is published together with the pane, so the page always receives both as one
        // selection.
        Publish();
        ReportPane();
    }
}
