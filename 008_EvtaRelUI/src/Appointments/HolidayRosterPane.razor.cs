using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Appointment Centre &gt; Roster &gt; Holidays: the public holidays coming up, and for
/// each the clients who must be covered, then who is available and the roster for the
/// day.
///
/// A must-cover client is the one whose day may not go uncovered. On a public holiday
/// that day is paid time and a half, so this fills their day with the <b>fewest</b>
/// staff, one person for the whole day where a change of staff is not needed.
/// </summary>
public class HolidayRosterPane : ComponentBase, IDisposable
{
    private KeptLoad? _kept;

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    /// <summary>
    /// Created on first use from the service provider rather than injected, so the loader exists
    /// only once something reads Kept.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>Rosterings changed elsewhere; a return to the screen refreshes.</summary>
    [Parameter] public int Version { get; set; }
    /// <summary>The holiday clicked on the timeline, opened on arrival.</summary>
    [Parameter] public DateTime? Day { get; set; }
    /// <summary>Rosterings changed here, so the screen reloads.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>How fresh this list is.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;
    public void Dispose() => _freshnessSource?.Dispose();
    private DateTime? _dayAsked;

    private ApptHolidayRosterDto? _data;
    /// <summary>The step the screen is on. A public holiday's roster is built on the
    /// server and shown back, so the clients and the suggested roster are steps of
    /// one pane rather than screens to navigate between.</summary>
    private string _step = Clients;
    private const string Clients = "clients";
    private const string Available = "available";
    private const string Suggested = "suggested";
    /// <summary>Who is free, in the name order the server gave.</summary>
    private ApptHolidayStaffListDto? _staff;
    private List<object> _ticked = new();
    /// <summary>The roster the server built, one per client needing cover.</summary>
    private ApptHolidaySuggestionDto? _suggestion;
    /// <summary>
    /// Starts at -1 so that the first OnParametersSetAsync loads, whatever Version is at that
    /// point.
    /// </summary>
    private int _version = -1;
    private string? _failure;
    /// <summary>Why the last accept did or did not happen.</summary>
    private string? _outcome;
    private bool _outcomeWarn;
    private bool _busy;
    private DateTime? _date;
    /// <summary>Counts changes to the plan, so its grid is drawn afresh.</summary>
    private int _planSeq;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rost ahol");
        // A load failure takes the whole pane. The "no holidays" message needs a loaded, empty
        // Days list; while _data is null, the else branch shows the clients grid in its loading
        // state.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "The public holidays did not load");
            builder.AddComponentParameter(4, "Message", failure);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(6, "button");
                b.AddAttribute(7, "class", "pctl");
                b.AddAttribute(8, "type", "button");
                b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                b.AddContent(10, "Try again");
                b.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_data?.Days is { Count: 0 })
        {
            builder.OpenComponent<DsStateInlineError>(11);
            builder.AddComponentParameter(12, "Title", "No public holidays coming up");
            builder.AddComponentParameter(13, "Message", "None in the next three months.");
            builder.CloseComponent();
        }
        else
        {
            if (_data is { } data)
            {
                builder.OpenComponent<DsKindStrip>(14);
                builder.AddComponentParameter(15, "AriaLabel", "Public holidays coming up");
                builder.AddComponentParameter(16, "Segments", DaySegments(data));
                builder.AddComponentParameter(17, "Value", DayKey);
                builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, PickDayAsync));
                builder.CloseComponent();
            }

            if (_outcome is { } outcome)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "pay-foot");
                builder.AddAttribute(21, "data-tone", _outcomeWarn ? "warn" : null);
                builder.AddAttribute(22, "role", "status");
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "aria-hidden", "true");
                builder.AddContent(25, _outcomeWarn ? "!" : "✓");
                builder.CloseElement();
                builder.AddMarkupContent(26, " ");
                builder.OpenElement(27, "span");
                builder.AddContent(28, outcome);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (_step == Available)
            {
                builder.OpenComponent<DsDataGrid<ApptHolidayStaffDto>>(29);
                builder.AddComponentParameter(30, "StateKey", "roster.holidays.staff");
                builder.AddComponentParameter(31, "ShowTitle", true);
                builder.AddComponentParameter(32, "Title", "Who is available on " + DayName);
                builder.AddComponentParameter(33, "Toolbar", GridToolbar.Compact);
                builder.AddComponentParameter(34, "Columns", _staffColumns);
                builder.AddComponentParameter(35, "Rows", StaffRows);
                builder.AddComponentParameter(36, "RowKey", (Func<ApptHolidayStaffDto, object>)(r => r.WorkerId));
                builder.AddComponentParameter(37, "Tiles", _staffTiles);
                // Only rows with CanTick can be selected, so the ids sent to the suggestion are
                // limited to those the server marked tickable.
                builder.AddComponentParameter(38, "Selectable", (Func<ApptHolidayStaffDto, bool>)(r => r.CanTick));
                builder.AddComponentParameter(39, "SelectedKeys", (IReadOnlyCollection<object>)_ticked);
                builder.AddComponentParameter(40, "SelectedKeysChanged",
                    EventCallback.Factory.Create<IReadOnlyList<object>>(this, k => _ticked = k.ToList()));
                builder.AddComponentParameter(41, "Loading", _staff == null ? new GridLoading("Loading the staff", null) : null);
                builder.AddComponentParameter(42, "SearchPlaceholder", "Search staff");
                builder.AddComponentParameter(43, "CountNoun", new GridCountNoun("staff member", "staff members"));
                builder.AddComponentParameter(44, "TotalNote", $"{_ticked.Count:N0} ticked");
                builder.AddComponentParameter(45, "EmptyTitle", "Nobody to list");
                builder.AddComponentParameter(46, "EmptyNote", "None of the staff you can roster.");
                builder.AddAttribute(47, "Actions", (RenderFragment)(b =>
                {
                    b.OpenComponent<DsButtonControl>(48);
                    b.AddComponentParameter(49, "Label", "Back");
                    b.AddComponentParameter(50, "Title", "Back to the clients");
                    b.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create(this, () => _step = Clients));
                    b.CloseComponent();
                    b.AddMarkupContent(52, " ");
                    b.OpenComponent<DsButtonPrimary>(53);
                    b.AddComponentParameter(54, "Label", $"Suggest a roster ({_ticked.Count})");
                    b.AddComponentParameter(55, "Size", "band");
                    b.AddComponentParameter(56, "Busy", _busy);
                    b.AddComponentParameter(57, "Disabled", _busy || _ticked.Count == 0);
                    b.AddComponentParameter(58, "Title",
                        "Builds the roster that covers the short clients with the fewest of the ticked staff. Nothing is saved until you accept it.");
                    b.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create(this, SuggestAsync));
                    b.CloseComponent();
                }));
                // Keyed by day, so the selection and search state of one day's staff grid is not
                // reused for another day.
                builder.SetKey("ahol.staff." + DayKey);
                builder.CloseComponent();
            }
            else if (_step == Suggested && _suggestion is { } suggestion)
            {
                builder.OpenComponent<DsDataGrid<PlanRow>>(60);
                builder.AddComponentParameter(61, "StateKey", "roster.holidays.plan");
                builder.AddComponentParameter(62, "ShowTitle", true);
                builder.AddComponentParameter(63, "Title", "Suggested roster for " + DayName);
                builder.AddComponentParameter(64, "Toolbar", GridToolbar.Compact);
                builder.AddComponentParameter(65, "Columns", _planColumns);
                builder.AddComponentParameter(66, "Rows", PlanRows);
                builder.AddComponentParameter(67, "RowKey", (Func<PlanRow, object>)(r => r.Key));
                builder.AddComponentParameter(68, "InitialGroup", "client");
                builder.AddComponentParameter(69, "GroupNote",
                    (Func<string, string, IReadOnlyList<PlanRow>, GridGroupNote?>)PlanGroupNote);
                builder.AddComponentParameter(70, "RowActions", (Func<PlanRow, IReadOnlyList<GridMenuItem>>)PlanActs);
                builder.AddComponentParameter(71, "RowMenu", (Func<PlanRow, IReadOnlyList<GridMenuItem>>)PlanActs);
                builder.AddComponentParameter(72, "SearchPlaceholder", "Search client or staff");
                builder.AddComponentParameter(73, "CountNoun", new GridCountNoun("shift", "shifts"));
                builder.AddComponentParameter(74, "TotalNote", PlanLine(suggestion));
                builder.AddComponentParameter(75, "EmptyTitle", "Nothing to give");
                builder.AddComponentParameter(76, "EmptyNote",
                    suggestion.Problem ?? "None of the ticked staff is free for the short clients' shifts.");
                builder.AddAttribute(77, "Actions", (RenderFragment)(b =>
                {
                    b.OpenComponent<DsButtonControl>(78);
                    b.AddComponentParameter(79, "Label", "Start again");
                    b.AddComponentParameter(80, "Title", "Back to who is available");
                    b.AddComponentParameter(81, "OnClick", EventCallback.Factory.Create(this, () => _step = Available));
                    b.CloseComponent();
                    // With no rows there is nothing to accept, so the button is not drawn at all;
                    // only Start again is offered.
                    if (PlanRows.Count > 0)
                    {
                        b.OpenComponent<DsButtonPrimary>(82);
                        b.AddComponentParameter(83, "Label", "Accept the roster");
                        b.AddComponentParameter(84, "Size", "band");
                        b.AddComponentParameter(85, "Busy", _busy);
                        b.AddComponentParameter(86, "Disabled", _busy);
                        b.AddComponentParameter(87, "Title",
                            "Marks each staff member's own shift Worked; every other shift Taken, booked for whoever covers it");
                        b.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create(this, () => AcceptAsync(null)));
                        b.CloseComponent();
                    }
                }));
                // The key carries _planSeq, so each new suggestion, swap or accept throws the old
                // grid away. Without it the grid could keep rows it drew from a pick that has
                // since changed in place.
                builder.SetKey("ahol.plan." + DayKey + "." + _planSeq);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsDataGrid<ApptHolidayClientDto>>(89);
                builder.AddComponentParameter(90, "StateKey", "roster.holidays.clients");
                builder.AddComponentParameter(91, "ShowTitle", true);
                builder.AddComponentParameter(92, "Title", "Clients on " + DayName);
                builder.AddComponentParameter(93, "Toolbar", GridToolbar.Compact);
                builder.AddComponentParameter(94, "Columns", _clientColumns);
                builder.AddComponentParameter(95, "Rows", ClientRows);
                builder.AddComponentParameter(96, "RowKey", (Func<ApptHolidayClientDto, object>)(r => r.ClientId));
                builder.AddComponentParameter(97, "Tiles", _clientTiles);
                builder.AddComponentParameter(98, "PopOut", false);
                builder.AddComponentParameter(99, "OnRowClick", EventCallback.Factory.Create<ApptHolidayClientDto>(this, OpenClient));
                builder.AddComponentParameter(100, "RowMenu", (Func<ApptHolidayClientDto, IReadOnlyList<GridMenuItem>>)ClientActs);
                builder.AddComponentParameter(101, "RowActions", (Func<ApptHolidayClientDto, IReadOnlyList<GridMenuItem>>)ClientActs);
                builder.AddComponentParameter(102, "Updating", Kept.Updating);
                builder.AddComponentParameter(103, "Loading", _data == null ? new GridLoading("Loading the public holidays", null) : null);
                builder.AddComponentParameter(104, "SearchPlaceholder", "Search clients or staff");
                builder.AddComponentParameter(105, "CountNoun", new GridCountNoun("client", Clients));
                builder.AddComponentParameter(106, "TotalNote", ClientsLine);
                builder.AddComponentParameter(107, "EmptyTitle", "No shifts on the day");
                builder.AddComponentParameter(108, "EmptyNote", "None of the clients you can open has a shift on it.");
                builder.AddAttribute(109, "Actions", (RenderFragment)(b =>
                {
                    // The button needs both CanChange on the day and at least one must-cover
                    // client still short. With nothing short there is nothing to suggest.
                    if (_data is { CanChange: true } && ClientRows.Any(c => c.MustCover && c.ShortHours > 0))
                    {
                        b.OpenComponent<DsButtonPrimary>(110);
                        b.AddComponentParameter(111, "Label", "Suggest a roster");
                        b.AddComponentParameter(112, "Size", "band");
                        b.AddComponentParameter(113, "Title", "Tick who is available, then see the roster with the fewest staff");
                        b.AddComponentParameter(114, "OnClick", EventCallback.Factory.Create(this, ToAvailableAsync));
                        b.CloseComponent();
                    }
                }));
                // Keyed by day, for the same reason as the staff grid: each holiday gets a fresh
                // clients grid.
                builder.SetKey("ahol.clients." + DayKey);
                builder.CloseComponent();
            }
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // The freshness refresh is silent, so a date changed on the spot stays put.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });

        // A date clicked on the timeline opens the screen there; a date already left
        // behind is not asked again on every refresh.
        if (Day != _dayAsked)
        {
            _dayAsked = Day;
            _date = Day;
            // Every one is opened from a timeline holiday, and that click means the
            // clients' day, so such a drill always opens there rather than inheriting
            // whichever step the roster was left on.
            _step = Clients;
            // Whatever one date was looked at with does not carry to the next.
            _staff = null;
            _suggestion = null;
            _outcome = null;
            _ticked = new List<object>();
            _version = -1;
        }

        // The load runs only when Version changes or a new Day reset _version, so ordinary
        // re-renders do not hit the server.
        if (_version == Version) return;
        _version = Version;
        await LoadAsync();
    }

    /// <summary>Reloads the public holidays.</summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            // The date is captured before the await, so the request and the cache key always name
            // the same day even if _date changes meanwhile. A null date is sent as null, and its
            // key has no date part.
            var asked = _date;
            await Kept.RunAsync(
                KeptScreens.Key("roster.holidays", asked?.ToString("yyyyMMdd")),
                () => Api.GetHolidayRosterAsync(asked),
                data =>
                {
                    _data = data;
                    // The server's date replaces the one asked for, so DayKey and DayName follow
                    // the day the server actually answered with.
                    _date = data.Date;
                    // This only marks the list fresh after a load that succeeded; a failure goes
                    // to the catch and leaves the freshness alone.
                    _freshnessSource?.Loaded();
                },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            // Only an ApiException's own message is shown; any other failure gets the generic
            // connection text, so exception details never reach the screen.
            _failure = ex is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
        }
    }

    /// <summary>The day shown, as the day strip's key.</summary>
    private string DayKey => _date?.ToString("yyyy-MM-dd") ?? "";

    /// <summary>The day shown, in words.</summary>
    private string DayName
    {
        get
        {
            // Before the data loads, or when _date is not among the Days, the text reads "the
            // holiday".
            var d = _data?.Days.FirstOrDefault(d => d.Date == _date);
            return d == null ? "the holiday" : $"{d.Name}, {d.Date:ddd d MMM}";
        }
    }

    /// <summary>The public holidays, as the year strip's segments: one a colour, its
    /// must-cover shortfall saying how wide, and the date of its observance (which
    /// moves when the day falls on a weekend).</summary>
    private static IReadOnlyList<DsSegmentScope.Segment> DaySegments(ApptHolidayRosterDto d) =>
        d.Days.Select(h =>
        {
            // The short name stands alone under the band; the full one, in case a
            // holiday is significant, rides the hover note.
            var label = h.StandsFor != null
                ? $"{ShortName(h.Name.Replace(" (Mondayised)", "", StringComparison.Ordinal))} · {h.Date:ddd d MMM}"
                : $"{ShortName(h.Name)} · {h.Date:d MMM}";
            return new DsSegmentScope.Segment(h.Date.ToString("yyyy-MM-dd"), label, h.ShortClients,
                $"{h.Name}, {h.Date:dddd d MMMM}: {h.ShortClients} must-cover {(h.ShortClients == 1 ? "client" : Clients)} short",
                h.MondayisedTo is { } to ? $"→ {to:ddd d}" : h.StandsFor != null ? "Mondayised" : null, null, null);
        }).ToList();

    /// <summary>The holiday's name for the timeline band, which is narrow.</summary>
    private static string ShortName(string name) => name switch
    {
        "Christmas Day" => "Christmas",
        "New Year's Day" => "New Year",
        "Day after New Year's Day" => "2 January",
        _ => name.Replace(" Day", "", StringComparison.Ordinal)
    };

    private async Task PickDayAsync(string key)
    {
        // Keys are the strip's "yyyy-MM-dd" strings from DaySegments. A key that will not parse,
        // or a click on the day already shown, changes nothing and does not reload.
        if (!DateTime.TryParse(key, out var date) || date == _date) return;
        _date = date;
        // What was ticked against one day is not that day's: the workers who are
        // free on A are not the workers free on B, nor who was suggested for it.
        _step = Clients;
        _staff = null;
        _suggestion = null;
        _outcome = null;
        // A new list rather than Clear(), because the old one was handed to the staff grid as
        // SelectedKeys.
        _ticked = new List<object>();
        await LoadAsync();
    }

    // ───────────────────────────────────────────────────────────── clients

    /// <summary>The day's clients, none until the holidays have loaded.</summary>
    private IReadOnlyList<ApptHolidayClientDto> ClientRows =>
        _data?.Clients ?? (IReadOnlyList<ApptHolidayClientDto>)new List<ApptHolidayClientDto>();

    /// <summary>The day, read so "need cover" is answered before anything counts: how
    /// many of the must-cover clients still have hours no one will work.</summary>
    private string ClientsLine
    {
        get
        {
            var must = ClientRows.Where(c => c.MustCover).ToList();
            // With no must-cover clients the line says so, rather than showing zero counts.
            if (must.Count == 0) return "no must-cover clients";
            var short_ = must.Where(c => c.ShortHours > 0).ToList();
            // Only the short clients' hours are summed. For example, two short clients at 3 h and
            // 4.5 h among five must-cover ones read "5 must-cover · 2 short, 7.5 h".
            return $"{must.Count:N0} must-cover · {short_.Count:N0} short, {Hours(short_.Sum(c => c.ShortHours))}";
        }
    }

    private const string TileShort = "short";
    private const string TileCovered = "covered";
    private const string TileOther = "other";

    /// <summary>A client's reading for the day, for the row's colour: the bands agree
    /// with the cards above the list, which group the same rows.</summary>
    private static string TileOf(ApptHolidayClientDto c) =>
        !c.MustCover ? TileOther : c.ShortHours > 0 ? TileShort : TileCovered;

    private static readonly GridTiles<ApptHolidayClientDto> _clientTiles = new()
    {
        Column = "cover",
        Value = TileOf,
        Label = "Cover",
        Order = [TileShort, TileCovered, TileOther],
        Labels = new Dictionary<string, string>
        {
            [TileShort] = "Short",
            [TileCovered] = "Covered",
            [TileOther] = "Not must cover"
        },
        Attention = [TileShort],
        Initial = TileShort
    };

    private static readonly IReadOnlyList<GridColumn<ApptHolidayClientDto>> _clientColumns =
    [
        new()
        {
            Key = "client", Label = "Client", Width = "minmax(170px,1.2fr)", Tone = "name", Noun = "client",
            Value = r => r.Name,
            Sub = r => r.MustCover ? "Must cover" : null
        },
        new()
        {
            Key = "leader", Label = "Team leader", Width = "minmax(140px,1fr)", Filter = true, Groupable = true,
            Tone = "muted", Noun = "team leader",
            Value = r => r.LeaderName ?? "None"
        },
        new()
        {
            Key = "usual", Label = "Usual hours", Width = "110px", Mono = true, Noun = "usual hours",
            Value = r => Hours(r.UsualHours),
            SortValue = r => r.UsualHours
        },
        new()
        {
            Key = "covered", Label = "Covered", Width = "110px", Mono = true, Noun = "covered hours",
            Value = r => Hours(r.CoveredHours),
            SortValue = r => r.CoveredHours
        },
        new()
        {
            Key = "short", Label = "Short", Width = "100px", Mono = true, Noun = "hours short",
            Value = r => r.ShortHours > 0 ? Hours(r.ShortHours) : "—",
            SortValue = r => r.ShortHours
        },
        new()
        {
            Key = "staff", Label = "Rostered", Width = "minmax(220px,2fr)", Tone = "muted", Noun = "rostered staff",
            Value = StaffLine
        }
    ];

    /// <summary>Opens the client's roster on that day.</summary>
    private void OpenClient(ApptHolidayClientDto c)
    {
        // With no day loaded there is no roster date to open, so the click does nothing.
        if (_date is not { } d) return;
        Nav.NavigateTo(RosterLinks.Profile(c.ClientId, d));
    }

    /// <summary>The day's clients, for the row menu. Marking who must be covered is
    /// here because it is one flag on the client's own record, however many holidays
    /// it is read on.</summary>
    private IReadOnlyList<GridMenuItem> ClientActs(ApptHolidayClientDto c)
    {
        if (!c.CanSetMustCover)
            return new[] { new GridMenuItem("Open their roster on the day", () => OpenClient(c)) };
        return new[]
        {
            new GridMenuItem("Open their roster on the day", () => OpenClient(c)),
            new GridMenuItem(c.MustCover ? "Not must cover" : "Must cover",
                () => _ = SetMustCoverAsync(c, !c.MustCover))
        };
    }

    private async Task SetMustCoverAsync(ApptHolidayClientDto c, bool must)
    {
        try
        {
            var r = await Api.SetMustCoverAsync(new ApptMustCoverRequest { ClientId = c.ClientId, MustCover = must });
            // The server's Problem, when set, replaces the success text and turns the footer to a
            // warning. The reload still runs either way.
            _outcome = r.Problem ?? c.Name + " is " + (must ? "now must cover on every public holiday" : "no longer must cover") + ".";
            _outcomeWarn = r.Problem != null;
            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _outcome = ex is ApiException api ? api.Message : "Must cover was not changed.";
            _outcomeWarn = true;
        }
        // This runs after both success and failure, so the outcome text is always drawn.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Who is rostered that day and what for, one line per shift.</summary>
    private static string StaffLine(ApptHolidayClientDto c) =>
        string.Join(" · ", c.Shifts.Select(s =>
            (s.WorkerName ?? "Open") + " " + Span(s.Start, s.End) +
            (s.Decision == HolidayDecision.Worked ? ", worked" : s.Decision == HolidayDecision.Taken ? ", taken" : "")));

    // ───────────────────────────────────────────────────────────── roster

    /// <summary>The staff to choose from, which the grid lets be searched by name,
    /// position or what they know.</summary>
    private IReadOnlyList<ApptHolidayStaffDto> StaffRows =>
        _staff?.Staff ?? new List<ApptHolidayStaffDto>();

    private static readonly GridTiles<ApptHolidayStaffDto> _staffTiles = new()
    {
        Column = "state",
        Label = "On the day",
        Order = ["Free", "Rostered", "On leave", "Unavailable"]
    };

    private static readonly IReadOnlyList<GridColumn<ApptHolidayStaffDto>> _staffColumns =
    [
        new()
        {
            Key = "name", Label = "Staff", Width = "minmax(170px,1.2fr)", Tone = "name", Noun = "staff member",
            Value = r => r.Name,
            Sub = r => r.Position
        },
        new()
        {
            Key = "state", Label = "On the day", Width = "minmax(170px,1fr)", Filter = true, Noun = "state",
            Value = r => r.State switch
            {
                ApptHolidayStaffState.Free => "Free",
                ApptHolidayStaffState.Rostered => "Rostered",
                ApptHolidayStaffState.OnLeave => "On leave",
                _ => "Unavailable"
            },
            Sub = r => r.Mondayised ? "Mondayised: their holiday is the Monday"
                : r.OrdinaryDay ? "An ordinary day for them: rostered on the weekend holiday"
                : r.State == ApptHolidayStaffState.Rostered ? r.StateWords : null
        },
        new()
        {
            Key = "knows", Label = "Knows", Width = "minmax(170px,1.4fr)", Tone = "muted", Noun = "clients they know",
            Value = r => r.Knows ?? "—"
        },
        new()
        {
            Key = "usual", Label = "Usual hours", Width = "110px", Mono = true, Noun = "usual hours with must-cover clients",
            Value = r => r.UsualHours > 0 ? Hours(r.UsualHours) : "—",
            SortValue = r => r.UsualHours
        }
    ];

    /// <summary>Who is available on the day: a tickable table like the clients'.</summary>
    private async Task ToAvailableAsync()
    {
        // The step changes before the fetch, so the staff grid shows at once. _staff is not
        // cleared here, only when the day changes, so a return to this step shows the last list
        // until the new one arrives.
        _step = Available;
        _outcome = null;
        if (_date is not { } d) return;
        try
        {
            _staff = await Api.GetHolidayStaffAsync(d);
        }
        catch (Exception ex)
        {
            _outcome = ex is ApiException api ? api.Message : "The staff did not load.";
            _outcomeWarn = true;
            // If the staff fail to load, the screen goes back to the clients, and the message goes
            // in the footer.
            _step = Clients;
        }
    }

    /// <summary>Suggests the roster for the ticked staff, and shows it here rather
    /// than writing it: the user reads it and accepts it. The maths is the server's,
    /// not this screen's.</summary>
    private async Task SuggestAsync()
    {
        if (_date is not { } d) return;
        // _busy disables the Suggest and Accept buttons while the call runs, and the finally block
        // always clears it.
        _busy = true;
        try
        {
            _suggestion = await Api.SuggestHolidayRosterAsync(
                new ApptHolidaySuggestRequest { Date = d, WorkerIds = _ticked.OfType<int>().ToList() });
            _planSeq++;
            // The step moves to the plan only after a suggestion arrives. On failure the screen
            // stays on the staff list with its ticks intact.
            _step = Suggested;
            _outcome = null;
        }
        catch (Exception ex)
        {
            _outcome = ex is ApiException api ? api.Message : "No roster was suggested.";
            _outcomeWarn = true;
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>One shift to accept, as a row in the plan: who, what, and why the
    /// maths picked them, so the reading is in the roster row itself.</summary>
    private sealed record PlanRow(string Key, int ClientId, string Client, ApptHolidayPickDto Pick);

    private static readonly IReadOnlyList<GridColumn<PlanRow>> _planColumns =
    [
        new()
        {
            Key = "client", Label = "Client", Width = "minmax(160px,1fr)", Groupable = true, Noun = "client",
            Value = r => r.Client
        },
        new()
        {
            Key = "time", Label = "Time", Width = "170px", Mono = true, Noun = "time",
            Value = r => Span(r.Pick.Start, r.Pick.End),
            Sub = r => Hours((r.Pick.End - r.Pick.Start).TotalHours),
            SortValue = r => r.Pick.Start
        },
        new()
        {
            Key = "staff", Label = "Worked by", Width = "minmax(170px,1fr)", Tone = "name", Groupable = true,
            Noun = "staff member",
            Value = r => r.Pick.WorkerName
        },
        new()
        {
            Key = "why", Label = "Why", Width = "minmax(220px,1.6fr)", Tone = "muted", Noun = "reason",
            Value = r => string.Join(" · ", r.Pick.Reasons)
        }
    ];

    /// <summary>The picks as rows, in the order the maths read the day's shifts.</summary>
    private IReadOnlyList<PlanRow> PlanRows =>
        _suggestion?.Clients.SelectMany(c => c.Picks.Select(p => new PlanRow(p.ShiftKey, c.ClientId, c.Name, p)))
            .ToList() ?? new List<PlanRow>();

    private string PlanLine(ApptHolidaySuggestionDto s)
    {
        // A worker with several shifts counts once, since the holiday pay is counted per person.
        var staff = PlanRows.Select(r => r.Pick.WorkerId).Distinct().Count();
        // The hours go through HolidayRosterRules.Hours over the picks' spans rather than a plain
        // sum here.
        var hours = HolidayRosterRules.Hours(PlanRows.Select(r => new HolidayRosterRules.Span(r.Pick.Start, r.Pick.End)));
        // "short" here is what the suggestion still leaves uncovered, not the clients' shortfall
        // before the suggestion.
        var left = s.Clients.Sum(c => c.ShortHours);
        return $"{staff:N0} {(staff == 1 ? "staff member" : "staff")} on time and a half · usually {s.UsualWorkers:N0} · " +
               $"{Hours(hours)} of {Hours(s.NeededHours)}" + (left > 0 ? $" · {Hours(left)} short" : "");
    }

    /// <summary>A client's short hours on its own group row.</summary>
    private GridGroupNote? PlanGroupNote(string column, string value, IReadOnlyList<PlanRow> rows)
    {
        // The note is given only when the plan is grouped by client. Every row in such a group
        // shares a client, so the first row names it.
        if (column != "client" || rows.Count == 0) return null;
        var d = _suggestion?.Clients.FirstOrDefault(c => c.ClientId == rows[0].ClientId);
        return d == null || d.ShortHours <= 0 ? null : new GridGroupNote(Hours(d.ShortHours) + " short");
    }

    /// <summary>A shift's actions: accept its client's roster, or move the shift to
    /// someone else also ticked.</summary>
    private IReadOnlyList<GridMenuItem> PlanActs(PlanRow r)
    {
        var found = new List<GridMenuItem>
        {
            new("Accept " + r.Client, () => AcceptAsync(r.ClientId))
        };
        // The swap choices are the ticked staff other than the shift's current worker. The staff
        // grid's ticks are used, so an untick on the staff step removes that person from the
        // choices.
        foreach (var other in StaffRows.Where(st => _ticked.Contains(st.WorkerId) && st.WorkerId != r.Pick.WorkerId))
            found.Add(new GridMenuItem("Swap to " + other.Name, () => Swap(r, other)));
        return found;
    }

    /// <summary>Moves one shift to another of the ticked staff, on the screen only:
    /// nothing is written until the roster is accepted.</summary>
    private void Swap(PlanRow r, ApptHolidayStaffDto to)
    {
        // The pick is changed in place on the suggestion the server returned. AcceptAsync sends
        // those same Picks lists, so a swap made here is what gets written. Only the worker and
        // the reasons change; the shift's times and key stay.
        r.Pick.WorkerId = to.WorkerId;
        r.Pick.WorkerName = to.Name;
        r.Pick.Reasons = new List<string> { "Swapped in" };
        // The grid is keyed on _planSeq (see SetKey in the plan branch), so the bump makes it
        // rebuild and show the changed worker and reason.
        _planSeq++;
        StateHasChanged();
    }

    /// <summary>Writes the roster, and says what was done: Accept the roster accepts
    /// every client; a shift's own Accept accepts its client. Whatever was sent is
    /// struck from the plan. The day is read again from the server, so the timeline
    /// and the counts are the writes' and not this screen's guess.</summary>
    private async Task AcceptAsync(int? clientId)
    {
        // Both a suggestion and a day are needed. Without either, Accept does nothing and sends no
        // request.
        if (_suggestion is not { } s || _date is not { } d) return;
        _busy = true;
        try
        {
            var result = await Api.AcceptHolidayRosterAsync(new ApptHolidayAcceptRequest
            {
                Date = d,
                Clients = (clientId is { } one
                        ? s.Clients.Where(c => c.ClientId == one)
                        : s.Clients)
                    .Select(c => new ApptHolidayAcceptClientDto { ClientId = c.ClientId, Picks = c.Picks }).ToList()
            });
            // A refusal of every shift is worth saying in as many words as a go.
            _outcomeWarn = result.Refused.Count > 0;
            _outcome = $"{result.Worked:N0} {(result.Worked == 1 ? "shift" : "shifts")} worked, {result.Taken:N0} taken."
                + (result.Refused.Count > 0 ? " Not done: " + string.Join("; ", result.Refused) : "");
            // What went is struck from the plan on screen, so a second press of
            // Accept all cannot repeat it; what did not is left to answer.
            if (clientId is { } id)
                s.Clients.RemoveAll(c => c.ClientId == id);
            else
                s.Clients.Clear();
            _planSeq++;
            // With every plan accepted the screen is back where it started.
            if (s.Clients.Count == 0) _step = Clients;
            // The reload comes after the plan is trimmed, so the client counts and the shortfall
            // come from the server after the writes.
            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _outcome = ex is ApiException api ? api.Message : "The roster was not accepted.";
            _outcomeWarn = true;
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>What a holiday's two requirements hinge on, as About points.</summary>
    internal static IReadOnlyList<(string Title, string Body)> AboutPoints => new (string, string)[]
    {
        ("No decision", "A shift on a public holiday marked neither Worked nor Taken still goes ahead at ordinary pay, but it does not count as covering the client. A sleepover or a house shift is paid as worked, by rule."),
        ("Must cover", "A client whose day must be covered on every public holiday. Set it from a client's row menu."),
        ("Short", "The hours of a must-cover client's day that no Worked shift covers."),
        ("Suggest a roster", "Tick who is available. The suggestion covers the short clients with the fewest staff, one person for a whole day where it can, since each pays time and a half."),
        ("Accepting", "A staff member's own shift is marked Worked. Every other shift stays with its staff member as Taken, so their holiday is paid, and the same shift is booked for whoever covers it."),
        ("Day cap", "Nobody is suggested for more than 12 hours, sleepovers aside."),
        ("Mondayised", "A weekend holiday moves to the Monday for staff not rostered on the weekend day, and the Monday is planned as its own day. For staff who were rostered on the weekend day it is an ordinary day: their shifts cover the client without a mark, are not given away, and they are suggested first, as they are not paid time and a half.")
    };

    /// <summary>
    /// A value of 0 or less reads "0 h"; otherwise the hours are rounded to two places with
    /// trailing zeros dropped, e.g. 7.5 gives "7.5 h" and 2.3333 gives "2.33 h".
    /// </summary>
    private static string Hours(double h) => h <= 0 ? "0 h" : $"{Math.Round(h, 2):0.##} h";
    private static string Span(DateTime from, DateTime to) => Clock(from) + "–" + Clock(to);
    /// <summary>
    /// On the hour the minutes are left out, e.g. 9:00 gives "9am" and 14:30 gives "2:30pm". The
    /// invariant culture keeps "AM"/"PM" the same on every machine before it is lowercased.
    /// </summary>
    private static string Clock(DateTime t) => t.ToString(t.Minute == 0 ? "htt" : "h:mmtt",
        System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();
}
