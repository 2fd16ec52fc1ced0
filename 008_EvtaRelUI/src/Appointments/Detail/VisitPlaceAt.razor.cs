using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// Where the shift started or finished: picked from the places on offer, or
/// found on the map, and saved as soon as it is picked.
/// </summary>
public partial class VisitPlaceAt : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    private bool _finding;
    private bool _busy;
    private string? _found;
    private string? _problem;

    /// <summary>The version carried from one save to the next, since a second
    /// save before the first is reflected in a fresh card would otherwise be
    /// refused as out of date.</summary>
    private int _version;

    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;

    /// <summary>Asks about the start when false, the finish when true.</summary>
    [Parameter] public bool Finished { get; set; }

    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnStale { get; set; }

    /// <summary>Shared with the detail's other saves, so a save uses the latest
    /// version known and the detail knows when one is in flight.</summary>
    [Parameter] public DetailKmSaving? Saving { get; set; }

    private ApptPlaceAtDto? At => Finished ? Detail.KmOptions?.FinishedAt : Detail.KmOptions?.StartedAt;

    private async Task PickAsync(ChangeEventArgs e)
    {
        // "map" means the coordinator will find the place on the map; any other value is a place
        // on offer.
        var value = e.Value?.ToString() ?? "";
        _problem = null;
        _finding = value == "map";
        if (!_finding) _found = null;
        await SaveAsync(value);
    }

    /// <summary>The map found an address, which is saved at once.</summary>
    private async Task FoundAsync(string address)
    {
        _found = address;
        await SaveAsync("map");
    }

    private async Task SaveAsync(string value)
    {
        // No panel for this end of the shift means there is nothing to save.
        if (_busy || At is not { } panel) return;

        // The higher of the shared version and this panel's own, so back-to-back saves do not send
        // a version already used.
        var version = Math.Max(Saving?.VersionOf(Detail.Card) ?? Detail.Card.Version, _version);
        var request = DetailPlaceAt.Request(Detail.Card.Key, version, panel, Finished, value, _found);
        // A null request means the choice cannot be saved yet, as when the map is picked with no
        // address found.
        if (request is null) return;

        _busy = true;
        var saved = new TaskCompletionSource<bool>();
        // The shared state learns of this save in flight; its task ends true only when no problem
        // came back.
        Saving?.Started(saved.Task);
        ApptWriteResultDto? result = null;
        try
        {
            result = await Api.SetVisitPlaceAtAsync(request);
            _problem = result.Problem;
            if (result is { Problem: null, Shift: { } refreshed })
            {
                _version = refreshed.Card.Version;
                Saving?.Saved(refreshed.Card);
                _finding = false;
                _found = null;
            }
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally
        {
            _busy = false;
            // Settled in finally, so anything waiting on the save is released even when the call
            // throws.
            saved.TrySetResult(_problem is null);
        }

        // Handing up runs only after the busy flag is clear and the save has been marked settled,
        // so the detail's reaction never waits on this save.
        try
        {
            if (result?.Problem is { } fail)
            {
                if (DetailWrites.IsStale(fail)) await OnStale.InvokeAsync();
            }
            else if (result?.Shift is { } landed) await OnChanged.InvokeAsync(landed);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }
}
