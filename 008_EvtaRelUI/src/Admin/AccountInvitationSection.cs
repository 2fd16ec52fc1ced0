using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The Raldalio account card for one person. It shows the account's
/// invitation state and lets an admin send, resend or cancel an
/// invitation, with the apps that invitation switches on.
/// </summary>
public partial class AccountInvitationSection : IDisposable
{
    private bool _ticked;
    private Raldalio.Application.DTOs.Access.InvitationStateDto? _state;
    private string? _failure;
    private string? _said;
    private string? _handCode;
    private bool _busy;
    private int _loadedFor;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Which apps the next invitation switches on, starting from the
    /// account as it stands.
    /// </summary>
    private Raldalio.Core.Access.AppTicks _ticks = Raldalio.Core.Access.AppTicks.None;

    [Parameter, EditorRequired] public int UserId { get; set; }

    /// <summary>
    /// The invitation state after every load, for the page holding
    /// this section.
    /// </summary>
    [Parameter] public EventCallback<Raldalio.Application.DTOs.Access.InvitationStateDto?> OnState { get; set; }

    /// <summary>
    /// Registered once with the cascading freshness tracker and
    /// disposed with the component.
    /// </summary>
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;

    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Loads on a parameter change rather than in OnInitialized, so an
    /// instance reused for another person loads that person's
    /// invitation instead of keeping the previous one on screen.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Registered once.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);

        // Skips the reload when the same person is already loaded, so a parent re-render keeps the
        // ticks, the hand code and the message on screen. A failed load leaves _state null, so the
        // next parameter set tries again.
        if (_loadedFor == UserId && _state is not null) return;
        _loadedFor = UserId;

        _handCode = null;
        _said = null;
        // A new person starts from their own account's apps, not the switches ticked for the one
        // before.
        _ticked = false;

        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        var forUser = UserId;
        try
        {
            _failure = null;
            var state = await Api.GetAccessInvitationAsync(forUser);
            // A load for a person no longer shown is dropped.
            if (forUser != UserId) return;
            _state = state;
            if (_state is null)
                _failure = "Raldalio did not answer. Try again in a moment.";
            else
            {
                _freshnessSource?.Loaded();
                // Once the admin has ticked a switch, a reload keeps their choice instead of
                // resetting the switches to the account as it stands.
                if (!_ticked)
                    _ticks = InvitationTicks.Start(_state);
            }
        }
        catch (Exception ex) when (
            ex is HttpRequestException or TaskCanceledException or ApiException or UnauthorizedAccessException)
        {
            if (forUser != UserId) return;
            // Clearing the state makes the card show the failure instead of the last account that
            // loaded.
            _state = null;
            _failure = ex.Message;
        }

        // Raised after failures too, with null, so the holding page never keeps a state from an
        // earlier load.
        await OnState.InvokeAsync(_state);
    }

    /// <summary>
    /// An invitation is outstanding, so sending sends it again.
    /// </summary>
    private bool Again => _state?.State is "Waiting" or "Expired";

    /// <summary>
    /// Reloads the account and re-renders. Apps the admin has already
    /// ticked are left as they are.
    /// </summary>
    public async Task RefreshAsync()
    {
        // Run through InvokeAsync because the freshness tracker may run this refresh outside
        // the renderer's context.
        await InvokeAsync(async () =>
        {
            await LoadAsync();
            StateHasChanged();
        });
    }

    private async Task SendAsync(string channel)
    {
        _busy = true;
        // Cleared first so a failed or refused send never leaves an older code on screen beside
        // the new outcome.
        _handCode = null;
        try
        {
            var result = await Api.SendAccessInvitationAsync(UserId, channel, _ticks);

            // Raldalio's own message is shown unless the invitation
            // went out and there is no code to hand over.
            _said = result.Sent && result.HandCode is null ? null : result.Says;
            _handCode = result.HandCode;
            if (result.Sent)
            {
                // The account is what the switches now show.
                _ticked = false;
                await LoadAsync();
            }
        }
        catch (Exception ex) when (
            ex is HttpRequestException or TaskCanceledException or ApiException or UnauthorizedAccessException)
        {
            _said = $"Raldalio could not send the invitation. {ex.Message}";
        }
        finally
        {
            // Reset in finally so a failed send never leaves the buttons disabled.
            _busy = false;
        }
    }

    private async Task CancelAsync()
    {
        _busy = true;
        try
        {
            // The message is only shown when nothing was cancelled; either way the card reloads to
            // show the current state.
            var cancelled = await Api.CancelAccessInvitationAsync(UserId);
            _handCode = null;
            _said = cancelled ? null : "There was no invitation waiting.";
            await LoadAsync();
        }
        catch (Exception ex) when (
            ex is HttpRequestException or TaskCanceledException or ApiException or UnauthorizedAccessException)
        {
            _said = $"Raldalio could not cancel the invitation. {ex.Message}";
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// A switch changed. Builds on the ticks already made.
    /// </summary>
    private void Tick(string app, bool on)
    {
        _ticks = InvitationTicks.With(_ticks, app, on);
        // Marks the switches as the admin's own, so later loads leave them alone.
        _ticked = true;
    }

    /// <summary>What the account line under the switches says.</summary>
    private static string AppsOnLine(Raldalio.Core.Access.AppTicks apps)
        => apps.Any ? apps.Sentence()! : "No app is switched on";

    /// <summary>
    /// The word for the state shown in the card's head.
    /// </summary>
    private static string StateWord(string? state) => state switch
    {
        "SetUp" => "Set up",
        "Waiting" => "Invited",
        "Expired" => "Invitation ran out",
        _ => "Not set up",
    };
}
