using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using Raldalio.Core.People;
using Raldalio.Core.Roster;
using EvtaRel.UI.Appointments.Drawer;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using times = Raldalio.Client.Appointments.DrawerTimes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Meetings;

/// <summary>
///     A Meeting, set up: its title, its day and hours, the room and address, its audience, how it is
///     run on the day, its tables and its people.
/// </summary>
public partial class MeetingDrawer : ComponentBase, IDisposable
{
    private ElementReference _panel;
    private string _title = string.Empty;
    private string? _kind;

    private bool _hasTables;

    /// <summary>Whether the change goes to this meeting alone or to it and the ones after it.</summary>
    private bool _andLater;

    /// <summary>What was on the page when it was loaded, to tell a change from there.</summary>
    private string _loaded = string.Empty;

    private IDisposable? _tracked;
    private string _start = "09:30";
    private string? _end;
    private string? _place;
    private string? _audience;
    private string? _invited;
    private string? _bad;
    private string? _problem;

    /// <summary>The venue, heard from the offices or found as an address.</summary>
    private string? _placeName;
    private int? _placeId;

    /// <summary>Whether the address is being picked.</summary>
    private bool _pickingPlace;
    private MeetingTeamsBy _teamsBy;

    /// <summary>Whether joining counts as attendance.</summary>
    private bool _attendance = true;

    /// <summary>Whether guests may join by the link.</summary>
    private bool _guests = true;
    private bool _moreTime = true;
    private bool _late = true;

    /// <summary>Each person sees their own score on their phone.</summary>
    private bool _ownScore = true;

    /// <summary>Whether a save is under way.</summary>
    private bool _busy;

    private readonly List<MeetingRunnerDto> _runners = [];

    /// <summary>Whether the people invited may propose items for the agenda.</summary>
    private bool _proposals;

    private int _closeHours = 24;

    private MeetingType _type = MeetingType.Team;
    private bool _minutes;
    private int? _minuteTaker;
    private List<UserListDto> _found = new();
    private string _search = string.Empty;
    private CancellationTokenSource? _searching;
    private readonly ApptBookRequest _repeat = new();
    private DateTime? _day = DateTime.Today.AddDays(7);

    /// <summary>The offices, as places to pick for the venue.</summary>
    private List<PlacePicker.Option> _offices = [];

    /// <summary>The Meeting to draw; null for a new one.</summary>
    [Parameter]
    public MeetingDetailDto? Meeting { get; set; }

    /// <summary>Once the room has opened, the switches for the day are set.</summary>
    private bool _locked => Meeting is not null && Meeting.Status != default;

    /// <summary>Closing the drawer asks the host to close it.</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>Fired with the saved meeting.</summary>
    [Parameter]
    public EventCallback<MeetingDetailDto> OnSaved { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = null!;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The repeat editor writes into a booking request, so a meeting's pattern rides the same card.</summary>
    private ApptBookRequest RepeatHolder
    {
        get
        {
            // The start is written in on each read, so the repeat editor always sees the present
            // day and hour.
            _repeat.Start = StartAt;
            return _repeat;
        }
    }

    /// <summary>The days the meeting repeats on, for the line under the repeat editor.</summary>
    private IReadOnlyList<DateTime> RepeatDays =>
        _repeat.Recurrence is { } r
            ? Raldalio.Core.Property.PropertyRepeatRules.Days(Day, r.RuleType, r.Interval, r.WeekDays, r.DayOfMonth, r.WeekOfMonth, r.Month, r.EndDate, r.Count)
            : [Day];

    private DateTime Day => _day ?? DateTime.Today;
    /// <summary>
    /// A start that will not parse reads as 09:30, the same as the field's first value.
    /// </summary>
    private DateTime StartAt => Day + (TimeSpan.TryParse(_start, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : new TimeSpan(9, 30, 0));

    private DateTime EndAt =>
        !string.IsNullOrWhiteSpace(_end) && TimeSpan.TryParse(_end, System.Globalization.CultureInfo.InvariantCulture, out var e) && Day + e > StartAt
            ? Day + e
            : Capped(StartAt.AddHours(2));

    private (DateTime, DateTime) EndRange => times.EndRange(StartAt, false, 15);

    /// <summary>
    ///     A meeting is one day, so ending in the next day is one press too far from wherever the field
    ///     was left; the list's own range stops at the day's end and the field follows it there.
    /// </summary>
    private DateTime Capped(DateTime end) => end.Date > StartAt.Date ? EndRange.Item2 : end;

    /// <summary>
    ///     Moving the start carries the whole block along.
    /// </summary>
    private void SetStart(DateTime value)
    {
        // The length is read before _start changes, since EndAt is worked out from StartAt. For
        // 09:30 to 11:00 moved to 14:00, the end becomes 15:30; moved to 23:00, it stops at the
        // day's end from EndRange.
        var length = EndAt - StartAt;
        _start = value.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        _end = Capped(StartAt + length).ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }

    private void SetEnd(DateTime value)
    {
        _end = Capped(value).ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    ///     What is on the page, as one string, for the check against what was there.
    /// </summary>
    private string Snapshot()
    {
        const char f = '\x01';
        var r = _repeat.Recurrence;
        // The snapshot joins the fields with a control character that no typed field can hold, so
        // two neighbouring fields never run together into the same string. Only the interval,
        // weekdays, end date and count of the repeat are in it; a change to another part of the
        // repeat alone does not count as unsaved.
        return string.Join(f, _title, _kind, _type, _proposals, _closeHours, _minutes, _minuteTaker, _day?.ToString("s"), _start, _end, _place, _placeId, _audience, _invited, _teamsBy, _attendance, _guests, _moreTime, _late, _ownScore, _hasTables, r is null ? "" : $"{r.Interval}.{r.WeekDays}.{r.EndDate:s}.{r.Count}", _andLater, string.Join(",", _runners.Select(r => r.UserId)));
    }

    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    protected override void OnInitialized()
    {
        // The title is shown as unsaved work only while the snapshot differs from the one taken at
        // load and no save is running; null means nothing is unsaved. The tracking ends with the
        // window's lifetime, or with Dispose.
        _tracked = Editors.Track(() => Snapshot() != _loaded && !_busy ? Meeting is null ? "Set up a meeting" : "Edit a meeting" : null, Lifetime?.Closed ?? default);
    }

    public void Dispose()
    {
        _tracked?.Dispose();
    }

    /// <summary>Who may be the minute taker: the co-hosts and the people invited, less the host.</summary>
    private IEnumerable<MeetingRunnerDto> MinuteTakerChoices =>
        _runners.Concat(Meeting?.Invitees ?? []).Where(p => p.UserId != Meeting?.HostUserId).GroupBy(p => p.UserId).Select(g => g.First()).OrderBy(p => p.Name);

    private void PickType(string v)
    {
        _type = v == "team" ? MeetingType.Team : MeetingType.Presentation;
        // Picking a kind overwrites every switch with that kind's defaults, so changes made to
        // them before are lost.
        var d = MeetingProperRules.DefaultsFor(_type);
        _proposals = d.ProposalsOn;
        _minutes = d.MinutesOn;
        _guests = d.GuestsMayJoin;
        _moreTime = d.MoreTimeOnRequest;
        _late = d.LateJoin;
        // Only the phone setting maps to true; any other own-score value reads as off.
        _ownScore = d.OwnScore == MeetingOwnScore.OnHisPhone;
    }

    /// <summary>The hint under the chips, for how the tables are made up.</summary>
    private string TeamsHint => _teamsBy switch
    {
        MeetingTeamsBy.Organisation => "Each person lands on a table named after their Raldalio team; a table is made for a team that has none.",
        MeetingTeamsBy.Balance => "Each person lands on the table with the fewest people, so the tables fill evenly.",
        MeetingTeamsBy.Self => "Each person picks a table on their phone when they join.",
        _ => "Each table has a card with its own code; people scan or type it where they sit.",
    };

    protected override void OnParametersSet()
    {
        if (Meeting is null)
        {
            PickType("team");
            // A new meeting is the team kind's defaults, taken as the starting point, so opening
            // and closing it untouched asks nothing.
            _loaded = Snapshot();
            return;
        }

        _type = Meeting.Type;
        _proposals = Meeting.ProposalsOn;
        _closeHours = Meeting.ProposalsCloseHours;
        _minutes = Meeting.MinutesOn;
        _minuteTaker = Meeting.MinuteTakerUserId;
        _title = Meeting.Title;
        _kind = Meeting.Kind;
        _day = Meeting.StartsAt.Date;
        _start = Meeting.StartsAt.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        _end = Meeting.EndsAt?.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        _place = Meeting.Place;
        _audience = Meeting.Audience;
        _invited = Meeting.InvitedCount?.ToString(System.Globalization.CultureInfo.InvariantCulture);
        _placeId = Meeting.PlaceId;
        _placeName = Meeting.PlaceAddress;
        _teamsBy = Meeting.TeamsBy;
        _attendance = Meeting.JoiningCountsAsAttendance;
        _guests = Meeting.GuestsMayJoin;
        _moreTime = Meeting.MoreTimeOnRequest;
        _late = Meeting.LateJoin;
        _ownScore = Meeting.OwnScore == MeetingOwnScore.OnHisPhone;
        _hasTables = Meeting.Tables.Count > 0;
        // The end is written back from EndAt, so a missing or too-early end from the server
        // becomes the two-hour default before the snapshot. Without this the first edit would look
        // like a change from the loaded meeting.
        _end = EndAt.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        _runners.Clear();
        _runners.AddRange(Meeting.Runners);
        // The snapshot is taken after every field is set; taking it earlier would mark a
        // just-opened meeting as changed.
        _loaded = Snapshot();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // Focus goes to the panel on first render, so Escape reaches OnKeyDown without a
                // click first.
                await _panel.FocusAsync();
            }
            catch (Exception ex) when (ex is JSException or InvalidOperationException or JSDisconnectedException)
            {
                /* the panel could not take the focus */
            }
        }
    }

    /// <summary>Looks a person up for co-host, once two letters are typed and the typing has paused.</summary>
    private async Task SearchAsync(ChangeEventArgs e)
    {
        _search = e.Value?.ToString() ?? string.Empty;
        // Each keystroke cancels the search before it. A search under two letters clears the
        // results at once and never calls the server.
        _searching?.Cancel();
        if (_search.Trim().Length < 2)
        {
            _found = [];
            return;
        }

        // The source is held locally, so a reply that lands after a newer keystroke is dropped
        // rather than written over the newer one.
        var cts = _searching = new CancellationTokenSource();
        try
        {
            await Task.Delay(250, cts.Token);
            var page = await Api.GetUsersAsync(userTypes: [UserType.Parent], search: _search.Trim(), pageSize: 8);
            if (cts.IsCancellationRequested) return;
            // People already co-hosting are left out of the results, so the same person cannot be
            // added twice from one list.
            _found = page.Items.Where(u => _runners.All(r => r.UserId != u.Id)).ToList();
            StateHasChanged();
        }
        catch (OperationCanceledException)
        {
            /* typed past it */
        }
        catch (Exception ex)
        {
            // A failed search shows in the same line as a failed save and stays until the next
            // save clears it.
            _problem = "The search did not run: " + ex.ToClause();
        }
    }

    /// <summary>
    ///     Opens the picker, with the offices heard once for the day.
    /// </summary>
    private async Task OpenPlacesAsync()
    {
        _pickingPlace = true;
        // The offices are asked for only while the list is empty; once filled it is kept for the
        // drawer's life, even if the day changes. A failed request leaves it empty, so the next
        // opening asks again.
        if (_offices.Count > 0) return;
        try
        {
            var choices = await Api.GetAppointmentChoicesAsync(_day ?? DateTime.Today);
            _offices = choices.Offices.Select(o => new PlacePicker.Option(o.Id, o.Name, o.Address)).ToList();
        }
        catch
        {
            /* the picker opens without the offices */
        }
    }

    /// <summary>Makes a place of an address found, to use as the venue.</summary>
    private async Task<ApptBookPlaceResultDto> MakeVenueAsync(string address)
    {
        var result = await Api.MeetingVenueFromAddressAsync(address);
        return result.PlaceId is { } id
            ? new ApptBookPlaceResultDto { Place = new ApptPlaceChoiceDto { Id = id, Name = result.Address ?? address, Address = result.Address, Kind = ApptPlaceKind.Other, OneOff = true } }
            : new ApptBookPlaceResultDto { Problem = result.Problem ?? "The address was not set. Try again." };
    }

    /// <summary>The venue as it reads, whether picked from the offices or as an address found.</summary>
    private void PickPlace(PlacePicker.Option o)
    {
        _pickingPlace = false;
        // An option without an id is an address not yet made into a place; the venue needs an id
        // for the drive to be measured.
        if (o.Id is not { } id)
        {
            _problem = "Pick the venue's address from the list of addresses found.";
            return;
        }

        _placeId = id;
        _placeName = o.Address ?? o.Name;
        // An office's name fills the room in words only when that is blank; a found address never
        // does.
        if (string.IsNullOrWhiteSpace(_place) && !o.OneOff) _place = o.Name;
    }

    private void AddRunner(UserListDto u)
    {
        _runners.Add(new MeetingRunnerDto { UserId = u.Id, Name = u.FullName });
        _found = [];
        _search = string.Empty;
    }

    /// <summary>Saves the meeting and hands the saved version back to the host.</summary>
    private async Task SaveAsync()
    {
        _bad = null;
        _problem = null;
        // The checks run in the page's order and stop at the first, so only one field is marked at
        // a time.
        if (string.IsNullOrWhiteSpace(_title))
        {
            _bad = "title";
            return;
        }

        if (_day is null)
        {
            _bad = "date";
            return;
        }

        if (MeetingsCentreRules.TimeProblem(StartAt, EndAt) is { } timeProblem)
        {
            _bad = "time";
            _problem = timeProblem;
            return;
        }

        if (_placeId is null)
        {
            _bad = "place";
            _problem = "Choose the venue's address. The drive to the meeting is measured to it.";
            return;
        }

        var save = new SaveMeetingRequest
        {
            Title = _title.Trim(),
            Kind = Blank(_kind),
            StartsAt = StartAt,
            EndsAt = EndAt,
            Place = Blank(_place),
            PlaceId = _placeId,
            Audience = Blank(_audience),
            InvitedCount = int.TryParse(_invited, out var n) ? n : null,
            TeamsBy = _teamsBy,
            JoiningCountsAsAttendance = _attendance,
            GuestsMayJoin = _guests,
            MoreTimeOnRequest = _moreTime,
            LateJoin = _late,
            OwnScore = _ownScore ? MeetingOwnScore.OnHisPhone : MeetingOwnScore.OnTheScreenOnly,
            RunnerUserIds = [.. _runners.Select(r => r.UserId)],
            TableCount = Meeting is null ? 0 : null,
            Repeat = Meeting is null ? _repeat.Recurrence : null,
            AndLater = Meeting is not null && _andLater,
            Type = _type,
            ProposalsOn = _proposals,
            ProposalsCloseHours = _closeHours,
            MinutesOn = _minutes,
            MinuteTakerUserId = _minutes ? _minuteTaker : null,
        };

        // While busy the save button is disabled and the change tracker reports nothing unsaved.
        _busy = true;
        try
        {
            var saved = Meeting is null
                ? await Api.CreateMeetingAsync(save)
                : await Api.UpdateMeetingAsync(Meeting.Id, save);
            // A failure in the host's OnSaved handler is also caught here and shown as "Not
            // saved", even though the server has saved.
            await OnSaved.InvokeAsync(saved);
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private Task CloseAsync() => OnClose.InvokeAsync();

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            await CloseAsync();
        }
    }
}
