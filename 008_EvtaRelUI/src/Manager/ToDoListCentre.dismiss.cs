using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Manager;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

// Dismissing an assigned plan alert, with the reason asked for first.
public partial class ToDoListCentre
{
    /// <summary>
    /// Asks before a plan alert is written off, with a reason.
    /// </summary>
    private void AskDismiss(ToDoListRow row)
    {
        if (_dismissBusy)
        {
            return;
        }
        _dismissing = row;
        _dismissReason = string.Empty;
        _dismissFailure = null;
        StateHasChanged();
    }

    private void CancelDismiss()
    {
        if (_dismissBusy)
        {
            return;
        }
        _dismissing = null;
    }

    /// <summary>
    /// Sends the dismissal for the row's own client, then drops the row from the list.
    /// </summary>
    private async Task DismissAsync()
    {
        if (_dismissBusy)
        {
            return;
        }
        // Only a row with both an alert objective and a kind can be dismissed; any other row makes
        // confirm do nothing.
        if (_dismissing is not { AlertObjectiveId: int objectiveId, AlertKind: int kind } row)
        {
            return;
        }
        // An empty or whitespace reason is refused before anything is sent, and the dialog stays
        // open.
        if (string.IsNullOrWhiteSpace(_dismissReason))
        {
            _dismissFailure = "Say why you are dismissing it.";
            return;
        }
        _dismissFailure = null;
        _dismissBusy = true;
        try
        {
            await Api.DismissPlanAlertAsync(row.ClientId, new DismissPlanAlertRequest
            {
                ObjectiveId = objectiveId,
                Kind = (Raldalio.Core.Enums.MyPlanAlertKind)kind,
                Reason = _dismissReason.Trim(),
            });
            _all = _all.Where(r => r.Key != row.Key).ToList();
            Count.Set(CountedRows());
            // The dialog only closes on success; a failure leaves it open with the message and the
            // reason as typed.
            _dismissing = null;
            return;
        }
        catch (Exception exception)
        {
            _dismissFailure = ToDoListRows.DismissFailure(exception);
            return;
        }
        finally
        {
            _dismissBusy = false;
        }
    }
}
