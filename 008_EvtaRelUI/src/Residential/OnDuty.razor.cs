using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Residential;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Residential;

/// <summary>
/// Presence card for one house. It lists who is on shift at the house right now, the next
/// two shifts, and any stretch in the next twelve hours that nobody is rostered for. All of
/// it reads the same <see cref="ApptHouseRosterDto"/>.
/// </summary>
public partial class HouseOnDuty : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// The house this card reads.
    /// </summary>
    [Parameter, EditorRequired] public int HouseId { get; set; }
    /// <summary>
    /// Opens the roster. The host owns the roster view and its state.
    /// </summary>
    [Parameter] public EventCallback OnRoster { get; set; }
    /// <summary>
    /// Reports the loaded roster up. It is null when loading failed.
    /// </summary>
    [Parameter] public EventCallback<ApptHouseRosterDto?> OnRead { get; set; }

    /// <summary>
    /// The dashboard's freshness hub. It is null off-screen, or on a host that isn't a dashboard at all.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    private ApptHouseRosterDto? _roster;
    private Dictionary<int, ApptKindDto> _kinds = new();

    protected override async Task OnParametersSetAsync()
    {
        // Registers with the freshness hub only once; ??= keeps later parameter sets from adding a
        // second source.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // Parameter sets that keep the same house skip the reload, so only a change of HouseId
        // fetches again. After a failed load _roster is null, so the next parameter set tries
        // again.
        if (_roster?.HouseId == HouseId) return;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            // Today through tomorrow: who is staying now and what's next.
            var today = NzClock.Today;
            // Both requests start before either is awaited, so they run side by side.
            var roster = Api.GetHouseRosterAsync(HouseId, today, today.AddDays(1));
            var centre = Api.GetAppointmentCentreAsync();
            _roster = await roster;
            var c = await centre;
            _kinds = c.Kinds.ToDictionary(k => k.Id);
            // Loaded is reported only on success, so a failed reload doesn't mark the card fresh.
            _freshnessSource?.Loaded();
        }
        catch (Exception)
        {
            // The kinds from the last good load stay, but the card hides itself and the host is
            // told null.
            _roster = null;
        }
        // Runs on success and failure alike, so the host always learns the outcome.
        await OnRead.InvokeAsync(_roster);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// A shift counts as asleep only when its kind is known and its category is Response; unknown
    /// kinds never count.
    /// </summary>
    private bool Asleep(int kindId) =>
        _kinds.GetValueOrDefault(kindId) is { Category: WorkCategory.Response };

    private string Kind(ApptShiftCardDto c) =>
        _kinds.GetValueOrDefault(c.KindId)?.Name.Replace("Residential ", "", StringComparison.Ordinal) ?? "Shift";

    private static string Initials(string? name) =>
        string.Concat((name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(p => char.ToUpperInvariant(p[0])));

    /// <summary>
    /// When a next shift starts, in words. A start more than twelve hours away reads as the
    /// day name and the clock, because the clock alone wouldn't say which day it's on.
    /// </summary>
    private static string Until(DateTime start, DateTime now)
    {
        var d = start - now;
        if (d > TimeSpan.FromHours(12)) return start.ToString("ddd", RosterView.En) + " " + SeriesRules.Clock(start);
        // Under an hour reads in minutes, e.g. 45 minutes gives "in 45 min"; 2h 30m gives "in 2h
        // 30m".
        return d.TotalMinutes < 60 ? $"in {(int)d.TotalMinutes} min" : $"in {(int)d.TotalHours}h {d.Minutes}m";
    }
}
