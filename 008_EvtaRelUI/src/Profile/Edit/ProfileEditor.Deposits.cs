using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// The client's deposit, as the exit forms need it: an exit that closes the last live
/// line is held back while money is still unspent and nobody has said what happens to it.
/// </summary>
public sealed partial class ProfileEditor
{
    /// <summary>Whether this operator may record what happens to a deposit.</summary>
    public bool CanManageDeposits { get; set; }

    /// <summary>Takes a deposit already loaded, with its figures.</summary>
    public void DepositLoaded(ClientDepositDto? deposit, DepositFigures figures)
    {
        _deposit = deposit;
        _depositFigures = figures;
    }

    /// <summary>
    /// Maps the deposit's movements to the shape the deposit rules take; a null deposit or missing
    /// movements give an empty list.
    /// </summary>
    internal static List<DepositMovement> Movements(ClientDepositDto? deposit) =>
        [.. (deposit?.Movements
            ?? [])
            .Select(m => new DepositMovement(m.Id, m.Date, m.What, m.Detail, m.Reference, m.Amount, m.BankReference))];

    /// <summary>Loads the client's deposit, for the forms that ask about it.</summary>
    public async Task LoadDepositForExitAsync(int clientId)
    {
        // Cleared first so a failed load leaves no earlier client's deposit behind; with no
        // deposit the exit checks below never hold an exit back.
        DepositLoaded(null, default);
        try
        {
            // Any load error is swallowed, leaving the deposit unset, which means exits are not
            // stopped for deposit money.
            var deposit = await _apiClient.GetDepositAsync(clientId);
            DepositLoaded(deposit, DepositRules.Figures(Movements(deposit)));
        }
        catch
        {
        }
    }

    /// <summary>
    /// The note an exit's form shows when money is still held against the line it
    /// closes; null when the exit is not held back.
    /// </summary>
    private string? DepositStopLine(ServiceDocumentListDto exit)
    {
        // Null unless there is a deposit, this exit closes the last live service line, and unspent
        // money is still undecided for this exit.
        if (_deposit is null || !DepositRules.ClosesLastLiveLine(exit.ServiceLineId,
                _serviceLines.Select(l => (l.Id, l.Status))) ||
            !DepositRules.ExitIsStopped(_depositFigures.Unspent,
                DepositRules.ExitIsDecided(exit.Id, _deposit.DecidedExitIds)))
        {
            return null;
        }
        return DepositRules.ExitStop(_depositFigures.Unspent, exit.EndDate, FundingText.Cents)
            + " Somebody has to say what happens to it before the exit can be completed. "
            + (CanManageDeposits
                ? "Record it from the client's Funding tab, under Deposits."
                : "Finance records it on the client's Funding tab, under Deposits.");
    }

    /// <summary>
    /// Whether a line an exit closes out should refuse it for money sitting against it.
    /// </summary>
    private bool DepositStopsExitOn(int lineId, int? exitId) =>
        _deposit is not null
        && DepositRules.ClosesLastLiveLine(lineId, _serviceLines.Select(l => (l.Id, l.Status)))
        && DepositRules.ExitIsStopped(_depositFigures.Unspent,
            DepositRules.ExitIsDecided(exitId, _deposit.DecidedExitIds));
}
