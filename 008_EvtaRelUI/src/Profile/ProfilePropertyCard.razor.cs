using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvtaRel.UI.Profile;

/// <summary>
/// What this person currently holds, listed on his own card, with the
/// person's own car bookings grouped apart. Loaded through
/// GetPropertyPersonCard. Cancels go through the endpoint that owns
/// them and go back to the server for the truth.
/// </summary>
public partial class ProfilePropertyCard : ComponentBase, IDisposable
{
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    FreshnessSource? _freshnessSource;

    KeptLoad? _kept;
    KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Parameter, EditorRequired] public int UserId { get; set; }
    [Parameter] public string FirstName { get; set; } = "";

    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] IServiceProvider Provider { get; set; } = null!;

    PropertyCardModel? _model;
    /// <summary>
    /// -1 is never a real user id, so the first parameter set always loads.
    /// </summary>
    int _loadedFor = -1;
    bool _busy;
    string? _failure;

    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registered once per component; Dispose releases it so the tracker stops calling back.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // Parameters are set again on every parent render; loading only when UserId changes avoids
        // refetching the card each time.
        if (_loadedFor == UserId)
        {
            return;
        }
        _loadedFor = UserId;
        await LoadAsync();
    }

    /// <summary>
    /// Custody is what a tracker row displays — a change to a holding is a
    /// change to both places it shows.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The tracker calls this from outside the component's render cycle, so the re-render goes
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    async Task LoadAsync()
    {
        try
        {
            await Kept.RunAsync(
                KeptKeys.Person(UserId) + "property",
                () => Api.GetPropertyPersonCardAsync(UserId),
                card => { _model = PropertyCardModel.Build(card, FirstName, DateTime.Today); _freshnessSource?.Loaded(); },
                StateHasChanged);
        }
        catch
        {
            // A failed load hides the whole card rather than showing stale rows.
            _model = null;
        }
    }

    void Go(string url)
    {
        Nav.NavigateTo(url);
    }

    /// <summary>Enter or Space opens a row, like the link it is.</summary>
    void OnRowKey(KeyboardEventArgs e, PropertyCardRow row)
    {
        if (e.Key is "Enter" or " ")
        {
            Open(row);
        }
    }

    void Open(PropertyCardRow row)
    {
        if (row.CanOpen)
        {
            Go($"/property?item={row.ItemId}");
        }
    }

    async Task CancelAsync(PropertyCardBooking booking)
    {
        _busy = true;
        _failure = null;
        try
        {
            var result = await Api.CancelCarBookingAsync(booking.Id);
            if (!result.Ok)
            {
                // A refused cancel keeps the current list; only a success reloads from the server.
                _failure = result.Problem ?? "The booking was not cancelled.";
                return;
            }
            // The list is rebuilt from the server rather than removing the booking locally.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _failure = ex is ApiException
                ? ex.Message
                : "The server did not answer. The booking is unchanged.";
        }
        finally
        {
            // Cleared on every path so the Cancel buttons re-enable after success, refusal or
            // error.
            _busy = false;
        }
    }
}
