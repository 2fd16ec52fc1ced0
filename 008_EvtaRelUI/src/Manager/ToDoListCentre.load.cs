using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Manager;

// The page's read path: the open and the re-read. A person back on this page sees their last
// load at once while the live one is still being fetched (KeptLoad).
public partial class ToDoListCentre
{
    private async Task RefreshAsync()
    {
        await LoadAsync();
        // A freshness refresh comes from outside the render cycle, so the repaint is sent through
        // InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        _failure = null;
        _loading = new GridLoading("Loading what is waiting on you");
        StateHasChanged();
        try
        {
            // False means the live fetch did not go through to the end, so the counts below are
            // not touched.
            if (!await Kept.RunAsync(
                ToDoListKey,
                () => Api.GetManagerToDoListAsync(),
                rows =>
                {
                    // Runs for the kept rows and again for the live ones, so _all and the
                    // freshness mark follow whichever came last.
                    _freshnessSource?.Loaded();
                    _all = ToDoListRows.All(rows, DateTime.Today);
                },
                () =>
                {
                    _loading = null;
                    StateHasChanged();
                }))
            {
                return;
            }
            // Took, Set and Seen run in that order, after the live rows are in; the count is the
            // work rows only, not every row.
            Count.Took(_all);
            Count.Set(CountedRows());
            Count.Seen(_all);
        }
        catch (Exception exception)
        {
            _failure = exception.ToUserMessage();
            // After a failure the list is emptied rather than left with the old rows, so nothing
            // is shown that might no longer be waiting.
            _all = new List<ToDoListRow>();
        }
        finally
        {
            // Cleared in every case, including the early return, so the loading bar never stays
            // up.
            _loading = null;
        }
    }

    /// <summary>
    /// Reads what this person may do: which audience they are, whether they may add claims, and
    /// the exit gates. Until the answer comes the defaults stand.
    /// </summary>
    private async Task ReadPermissionsAsync()
    {
        try
        {
            UserPermissionsDto me = await Api.GetCurrentUserPermissionsAsync();
            (bool isAdmin, _, bool canExitServices, bool canApproveExits, bool canWithdrawExits) =
                ProfileAccess.ExitGates(
                    me.IsSuperAdmin, me.IsAdministrator, me.RoleRank, me.HasPermission, null, null);
            _canApproveExits = canApproveExits;
            _mayAddClaims = me.IsAdministrator || me.HasPermission("SERVICE_CLAIMS_MANAGE")
                || me.HasPermission("SERVICE_CLAIMS_ADD");
            _isAdmin = isAdmin;
            _isGeneral = ManagerRules.IsGeneralManager(me.IsSuperAdmin, me.RoleRank);
            _isClient = me.IsClient;
            // A client who may ask for time away gets the appointment centre behind the button.
            if (_isClient && me.HasPermission("APPOINTMENTS_AVAILABILITY_ASK"))
            {
                // Only a client with the ask permission loads the appointment centre; a failure
                // there just hides the button.
                await ReadAskCentreAsync();
            }
            _canExitServices = canExitServices;
            _canWithdrawExits = canWithdrawExits;
            // Built again now that the audience is known: a client's columns leave out About.
            BuildColumns();
        }
        catch
        {
            // No answer leaves the defaults in place: not an administrator, not a manager.
            // The page still loads.
        }
    }

    private async Task ReadAskCentreAsync()
    {
        try
        {
            _askCentre = await Api.GetAppointmentCentreAsync();
        }
        catch
        {
            _askCentre = null;
        }
    }
}
