using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Core.Payroll;
using EvtaRel.UI.Payroll;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using System.Net;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The Leave balances card of a person's profile.
/// A person reads their own balances through <c>GetMyLeaveBalancesAsync</c>, and a
/// manager reads someone else's through <c>GetLeaveBalancesForAsync</c>. Whether the
/// manager's read happens is settled by <c>GetCurrentUserPermissionsAsync</c>; a caller
/// without the right grant sees no card and no fetch
/// (<c>ProfileAccess.ReadsLeaveBalancesFor</c>).
/// </summary>
public partial class ProfileLeaveBalancesCard : ComponentBase, IDisposable
{
    private KeptLoad? _kept;
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Created on first use, since the injected Provider is not available when fields initialise.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// The person shown. A caller reads their own balances by passing their own
    /// identifier; a manager's read passes the viewed person's.
    /// </summary>
    [Parameter] public int UserId { get; set; }

    /// <summary>The page's freshness tracker, cascaded from the layout.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// True when this card shows the *caller's own* balances, read without any payroll
    /// permission. False when a manager reads another person's under the
    /// <c>leave-balances</c> key.
    /// </summary>
    [Parameter] public bool Own { get; set; }

    private LeaveBalanceStaffDto? _balances;

    private bool _canAdjust;

    private bool _readsPayroll;

    private MyLeaveBalancesDto? _mine;

    private bool _notListed;

    private string? _failure;
    private int _read;

    protected override async Task OnParametersSetAsync()
    {
        // Registered once per component; the pill calls RefreshForPillAsync, and Dispose releases
        // it.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // UserId 0 means no person yet, and a repeat of the last read UserId skips the fetch, so a
        // parent re-render with the same person does not reload; a new person clears both views
        // first so the old figures never show under the new name.
        if (UserId == 0 || UserId == _read)
        {
            return;
        }

        _read = UserId;
        _balances = null;
        _mine = null;
        await LoadAsync();
    }

    /// <summary>
    /// The freshness pill's single refresh path: re-fetch the card, then re-render it.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The pill can call from outside the render cycle, so the re-render goes through
        // InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        // Both states are reset so a retry or refresh that succeeds clears an earlier "not listed"
        // or error message.
        _notListed = false;
        _failure = null;
        try
        {
            if (Own)
            {
                // The key is per person and per view, so own and managed balances for one person
                // are kept apart; the callback marks the pill fresh on each delivered result.
                await Kept.RunAsync(
                    KeptKeys.Person(UserId) + "my-leave-balances",
                    () => Api.GetMyLeaveBalancesAsync(),
                    mine => { _mine = mine; _freshnessSource?.Loaded(); },
                    StateHasChanged);
                return;
            }

            var permissions = await Api.GetCurrentUserPermissionsAsync();
            if (!ProfileAccess.ReadsLeaveBalancesFor(permissions))
            {
                // Without the grant nothing is fetched and every field stays unset, so no card
                // renders.
                return;
            }

            // Resolved from the caller's permissions before the balances are read: the
            // payroll link follows the payroll grant, the edit control the adjust right.
            _readsPayroll = ProfileAccess.ReadsPayrollFor(permissions);
            // An administrator can adjust without the named permission.
            _canAdjust = permissions.IsAdministrator
                || permissions.HasPermission("PAYROLL_CHANGE_LEAVE_BALANCES");
            await Kept.RunAsync(
                KeptKeys.Person(UserId) + "leave-balances",
                () => Api.GetLeaveBalancesForAsync(UserId),
                balances => { _balances = balances; _freshnessSource?.Loaded(); },
                StateHasChanged);
        }
        catch (ApiException exception) when (!Own && exception.StatusCode == HttpStatusCode.NotFound)
        {
            // Not on the leave list: no balances.
            _balances = null;
            // A 404 counts as a normal state and marks the card fresh, unlike other failures.
            _notListed = true;
            _freshnessSource?.Loaded();
        }
        catch (Exception exception) when (!Own)
        {
            // A failed read is told apart from an empty one, with a retry button.
            _failure = exception is ApiException api
                ? api.Message
                : "The server did not answer. Check the connection and try again.";
        }
        catch
        {
            // The caller's own balances could not be read; no card appears.
        }
    }

    /// <summary>The freshly saved balances replace the card’s display, so the new figure is here now.</summary>
    private void Adjusted(LeaveBalanceStaffDto person) => _balances = person;

    /// <summary>
    /// Opens the payroll landing on its Leave balances tab, filtered to the viewed person.
    /// </summary>
    private void OpenInPayroll() =>
        Nav.NavigateTo($"/payroll?tab=balances&staff={UserId}");
}
