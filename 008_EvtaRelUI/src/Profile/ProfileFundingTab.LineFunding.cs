using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Profile;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The funding pane for a selected service line: its funding, its planned
/// purchases and whether the reader may see the ledger.
/// </summary>
public partial class ProfileFundingTab : ComponentBase
{
    /// <summary>
    /// One service line's document: its claims and the funding movements
    /// read with it.
    /// </summary>
    private sealed record DocumentRead(
        ServiceDocumentClaimsDto Claims,
        List<FundingMovementDto> Movements);

    /// <summary>
    /// Thrown when a document is no longer in the register.
    /// </summary>
    private sealed class DocumentGone : Exception;

    /// <summary>
    /// The kept read of a service line's funding.
    /// </summary>
    private sealed record FundingRead(ServiceLineFundingDto Funding);

    /// <summary>The kept read of one deposit.</summary>
    private sealed record DepositRead(ClientDepositDto Deposit);

    /// <summary>
    /// Loads the funding of a service line — from the per-line cache when it
    /// holds the line, otherwise through the kept loader — and shows it when
    /// the line is still the selected one. A fresher answer arriving later
    /// updates the cache and, for the selected line, the pane.
    /// </summary>
    private async Task LoadLineFundingAsync(int lineId)
    {
        // The flags are cleared before any cache lookup, so a failure or loaded state from the
        // previous line never lingers on the new one.
        _fundingFailure = null;
        _fundingLoaded = false;
        if (!_lineFunding.TryGetValue(lineId, out var funding))
        {
            try
            {
                FundingRead? read = null;
                var shown = await (_keptLine ??= KeptLoad.For(Provider)).ShowAsync<FundingRead>(
                    KeptScreens.Key(KeptKeys.Person(Services.ClientId) + "line-funding", lineId),
                    async () => new FundingRead(await Api.GetServiceLineFundingAsync(lineId)),
                    fresh =>
                    {
                        // The first call to this callback supplies the value ShowAsync returns to
                        // the caller, which shows it below; only later (fresher) calls repaint the
                        // pane here, so the same read is not shown twice.
                        bool hadRead = read != null;
                        read = fresh;
                        _lineFunding[lineId] = fresh.Funding;
                        if (hadRead && _selected?.LineId == lineId)
                        {
                            ShowLine(fresh.Funding);
                        }
                    },
                    StateHasChanged);
                // A false result or no read means nothing was delivered for this line, so the pane
                // is left untouched and the loaded flag stays false.
                if (!shown || read == null) return;
                funding = read.Funding;
            }
            catch (Exception ex)
            {
                // Only the selected line reports a failure; a line the user has already left fails
                // silently, so its error cannot overwrite the section of the line now shown.
                if (_selected?.LineId == lineId)
                {
                    _fundingFailure = ex.ToUserMessage();
                }
                return;
            }
        }

        // The selection may have changed while awaiting the load; showing the result now would put
        // another line's funding on the pane.
        if (_selected?.LineId != lineId) return;
        ShowLine(funding);
    }

    /// <summary>
    /// Loads the planned purchases of a service line — from the per-line
    /// cache when it holds the line, otherwise through the kept loader — and
    /// shows them when the line is still the selected one. A failure is shown
    /// in the planned section only.
    /// </summary>
    private async Task LoadPlannedAsync(int lineId)
    {
        _plannedFailure = null;
        _plannedRead = false;
        _plannedLoading = new GridLoading("Loading the planned purchases", null);
        if (!_linePlanned.TryGetValue(lineId, out var planned))
        {
            try
            {
                List<PlannedPurchaseDto>? read = null;
                await (_keptPlanned ??= KeptLoad.For(Provider)).ShowAsync<List<PlannedPurchaseDto>>(
                    KeptScreens.Key(KeptKeys.Person(Services.ClientId) + "planned", lineId),
                    () => Api.GetPlannedPurchasesAsync(lineId),
                    fresh =>
                    {
                        // As with funding, the first delivery is returned to the caller and shown
                        // below; only later deliveries repaint the planned section here.
                        bool hadRead = read != null;
                        read = fresh;
                        _linePlanned[lineId] = fresh;
                        if (hadRead && _selected?.LineId == lineId)
                        {
                            ShowPlanned(fresh);
                        }
                    },
                    StateHasChanged);
                // A kept copy whose live read failed is shown as it stands, as ShowAsync keeps it,
                // rather than leaving the planned section loading.
                if (read == null) return;
                planned = read;
            }
            catch (Exception ex)
            {
                if (_selected?.LineId == lineId)
                {
                    _plannedFailure = ex.ToUserMessage();
                    // The loading indicator is removed so the failure replaces it rather than
                    // sitting beside it.
                    _plannedLoading = null;
                    ReportPane();
                }
                return;
            }
        }

        if (_selected?.LineId != lineId) return;
        ShowPlanned(planned);
    }

    /// <summary>
    /// True when the signed-in user may read the client's ledger. When the
    /// permissions cannot be read, the answer is false.
    /// </summary>
    private async Task<bool> ReadsLedgerAsync()
    {
        try
        {
            // Any failure reading the permissions, including a failed call, falls to the catch and
            // denies the ledger rather than granting it.
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            return ClientFundingRules.ReadsLedger(
                permissions.IsAdministrator,
                ClientFundingRules.IsOwnFundingRecord(permissions.UserId, permissions.LoginTicks, Services.ClientId),
                permissions.HasPermission,
                null,
                null);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
