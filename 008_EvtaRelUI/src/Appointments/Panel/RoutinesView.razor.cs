using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using System.Net;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// The routines panel: what of one client's routines is left on one day of the week, the day
/// picked from a strip of day tabs. The panel hides itself when the routines are not found.
/// </summary>
public partial class RoutinesView : ComponentBase, IDisposable
{
    /// <summary>The appointment centre; its clock gives today.</summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;
    /// <summary>Whose routines.</summary>
    [Parameter] public int ClientId { get; set; }
    /// <summary>The day the surface is anchored on; the day loaded unless one in the week is picked.</summary>
    [Parameter] public DateTime Anchor { get; set; }
    /// <summary>
    /// A day to open on; taken whenever it or <see cref="OpenAsk"/> changes.
    /// </summary>
    [Parameter] public DateTime? OpenOn { get; set; }
    /// <summary>Counts a fresh request for the opening day.</summary>
    [Parameter] public int OpenAsk { get; set; }
    /// <summary>The client's version; a change reloads the routines.</summary>
    [Parameter] public string? Name { get; set; }
    /// <summary>The name shown while the routines still load.</summary>
    [Parameter] public int Version { get; set; }
    /// <summary>Reports how many routines are not covered, each time that number changes.</summary>
    [Parameter] public EventCallback<int> OnCount { get; set; }
    /// <summary>
    /// Fires when the routines are not found; the panel then renders nothing.
    /// </summary>
    [Parameter] public EventCallback OnAbsent { get; set; }

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    [Inject] IRaldalioApiClient Api { get; set; } = default!;

    FreshnessSource? _freshnessSource;
    ApptRoutinesDto? _dto;
    DateTime? _picked;
    /// <summary>The count last reported, so it is reported again only when it changes.</summary>
    int _count = -1;
    string? _failure;
    /// <summary>
    /// The routines were not found; the panel stays hidden until a load succeeds or the client changes.
    /// </summary>
    bool _absent;
    /// <summary>
    /// The opening day and request already taken, so re-rendering the same request never takes it again.
    /// </summary>
    DateTime? _openedOn;
    int _openAsk;
    /// <summary>
    /// <para>A load may return after a newer one began; only the newest lands.</para>
    /// </summary>
    int _seq;
    /// <summary>
    /// What the last load asked for; when the client, day and version still match, no reload is made.
    /// </summary>
    (int Id, DateTime Day, int Version)? _asked;

    /// <summary>Today on the centre's clock — the date line's and the picker's anchor.</summary>
    DateTime Today => Centre.Now.Date;
    /// <summary>The day shown: the one picked, else the planner's cursor, else today.</summary>
    DateTime Day => PanelRoutines.DayFor(_picked, Anchor, Today);
    /// <summary>
    /// The loaded routines, only when they are for the day shown; otherwise null, so the
    /// loading state shows instead of another day's windows.
    /// </summary>
    ApptRoutinesDto? Shown => _dto is { } d && d.Date.Date == Day ? d : null;

    /// <summary>Releases the registration with the freshness tracker.</summary>
    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // Registers only once, and only after the tracker has cascaded in. The callback reloads
        // and re-renders from outside the render cycle, hence InvokeAsync.
        if (_freshnessSource is null && Freshness is not null)
        {
            _freshnessSource = Freshness.Register(async () =>
            {
                await LoadAsync();
                await InvokeAsync(StateHasChanged);
            });
        }
        // A different client: clear the previous client's data, verdict and picked day so none of
        // it carries over. The load below then runs because the id no longer matches.
        if (_asked is { } asked && asked.Id != ClientId)
        {
            _dto = null;
            _absent = false;                //a tombstone for someone else is no verdict at all
            _picked = null;
        }
        // Taken only when the day or the request counter differs from the last one taken. Asking
        // again for the same day still reopens it once the counter moves.
        if (OpenOn is { } opened && (opened.Date != _openedOn || OpenAsk != _openAsk))
        {
            _openedOn = opened.Date;
            _openAsk = OpenAsk;
            _picked = opened.Date;
        }
        // Same client, day and version as the last load, so nothing reloads. Re-rendering with
        // unchanged parameters makes no request.
        if (_asked is { } a && a.Id == ClientId && a.Day == Day && a.Version == Version) return;
        await LoadAsync();
    }

    async Task PickAsync(DateTime day)
    {
        // Picking the day already shown makes no request.
        if (day == Day) return;

        _picked = day;
        await LoadAsync();
    }

    async Task LoadAsync()
    {
        var seq = ++_seq;
        var day = Day;
        //Stamped before the request: a newer load started while this one awaits
        //then owns the token, and this older one is dropped when it lands.
        _asked = (ClientId, day, Version);
        // The error clears at the start, so a retry shows loading rather than the old message.
        _failure = null;

        try
        {
            var dto = await Api.GetApptRoutinesAsync(ClientId, day);
            // A newer load began while this one awaited; its result would overwrite the newer day
            // or client, so it is dropped.
            if (seq != _seq) return;

            _dto = dto;
            _absent = false;
            _freshnessSource?.Loaded();

            //The "not covered" count, reported only when it changes.
            var held = PanelRoutines.NotCoveredOn(dto);
            // The count starts at -1, so the first load always reports, even when nothing is
            // uncovered (0).
            if (held != _count)
            {
                _count = held;
                await OnCount.InvokeAsync(held);
            }
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // A stale not-found must not hide the panel for a newer request.
            if (seq != _seq) return;

            //Not found: the panel hides and the parent is told.
            _dto = null;
            // The panel stays hidden until a later load succeeds or the client changes.
            _absent = true;
            await OnAbsent.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Only the newest load's failure is shown; the loaded data is kept.
            if (seq != _seq) return;

            _failure = ex.ToUserMessage();
        }
    }
}
