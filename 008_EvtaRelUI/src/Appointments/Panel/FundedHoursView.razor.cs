using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using System.Net;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// The funded hours surface, as a panel or on the rail. It loads the funded hours for one client
/// over the period the coordinator is looking at, or its week.
///
/// It loads again when the client, the range, the version or the period moves, and otherwise
/// leaves the load alone.
/// </summary>
public partial class FundedHoursView : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;
    [Parameter] public int ClientId { get; set; }
    /// <summary>The day the coordinator is looking at. The period falls on it, the week runs from it.</summary>
    [Parameter] public DateTime Anchor { get; set; }
    [Parameter] public HoursSize Size { get; set; }
    /// <summary>
    /// The version of the appointment. A new figure loads the hours again.
    /// </summary>
    [Parameter] public int Version { get; set; }

    /// <summary>Where the panel offers to fold itself down. Absent, the surface is on its own.</summary>
    [Parameter] public EventCallback OnFold { get; set; }
    [Parameter] public string? FoldTip { get; set; }
    /// <summary>The name the title uses until the loaded hours bring their own.</summary>
    [Parameter] public string? Name { get; set; }
    /// <summary>What the body shows first, above the hours.</summary>
    [Parameter] public RenderFragment? Lead { get; set; }
    /// <summary>
    /// Raised when the client has no funded hours, so the host can take that section away.
    /// </summary>
    [Parameter] public EventCallback OnAbsent { get; set; }
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private bool Rail => Size == HoursSize.Rail;

    // The period or the week the panel is in, a window this surface owns. A reopen lands on the period.
    private ApptFundedHoursRange _range = ApptFundedHoursRange.Period;

    private static readonly IReadOnlyList<(int Key, string Text)> Ranges =
    [
        ((int)ApptFundedHoursRange.Period, "Period"),
        ((int)ApptFundedHoursRange.Week, "Week"),
    ];

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    private HoursHead? _head;
    private ApptFundedHoursDto? _dto;
    private string? _failure;
    private bool _absent;
    /// <summary>Counts the loads, so one a newer load has passed by does not set the figure.</summary>
    private int _seq;
    /// <summary>The step a finished load answered. Null until one has, so the first lets itself.</summary>
    private (int Client, ApptFundedHoursRange Range, int Version)? _asked;
    /// <summary>The day a finished load held the period for, the part of it a load can age away.</summary>
    private DateTime _askedDay;
    private FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // When the action bar's refresh arrives, or the context loses focus and returns.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            // Called from the tracker outside the render cycle, so the render goes through
            // InvokeAsync.
            await InvokeAsync(StateHasChanged);
        });
        // A new client clears the old client's hours and absence, so the loading state shows
        // rather than the last client's figures.
        if (_asked is { } asked && asked.Client != ClientId)
        {
            _dto = null;
            _absent = false;
        }

        // Nothing moved since the last load, so no new one starts.
        if (_asked is { } a && a.Client == ClientId && a.Range == _range && a.Version == Version
            && !DayLeftThePeriod())
        {
            return;
        }
        await LoadAsync();
    }

    /// <summary>
    /// True when the anchor day has left the loaded window. With no hours loaded, any change of day
    /// counts as leaving.
    /// </summary>
    private bool DayLeftThePeriod()
    {
        var hours = _dto;
        if (hours == null) return Anchor.Date != _askedDay;
        // The window is inclusive at both ends: an anchor on From or To stays in it.
        return Anchor.Date < hours.From.Date || Anchor.Date > hours.To.Date;
    }

    private async Task SetRangeAsync(int key)
    {
        // The range is not a parameter, so the switch loads here rather than through
        // OnParametersSetAsync.
        _range = (ApptFundedHoursRange)key;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Taken before the await; a load that finds the counter moved on returns without touching
        // the state.
        var seq = ++_seq;
        // Recorded before the call, so a failed load still counts as answered and only a moved
        // input or a retry loads again.
        _asked = (ClientId, _range, Version);
        _askedDay = Anchor.Date;
        _failure = null;
        try
        {
            var hours = await Api.GetApptFundedHoursAsync(ClientId, Anchor.Date, _range);
            // A newer load has started, so this answer is dropped.
            if (seq != _seq) return;
            _dto = hours;
            _absent = false;
            _freshnessSource?.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            if (seq != _seq) return;
            _dto = null;
            _absent = true;
            await OnAbsent.InvokeAsync();
        }
        catch (Exception ex)
        {
            if (seq != _seq) return;
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>Moves focus to the head's fold button, when there is one.</summary>
    public Task FocusFoldAsync() => _head?.FocusFoldAsync() ?? Task.CompletedTask;
}
