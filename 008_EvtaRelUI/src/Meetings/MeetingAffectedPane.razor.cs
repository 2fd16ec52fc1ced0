/*
 * A Blazor component that loads one meeting's roster, narrows it to the team scope the reader
 * picked, and shows a strip of segments above one of three grids: shifts in the way, people, or
 * per-team progress. On start it registers with a cascading freshness tracker, starts loading the
 * team scope without waiting for it, and then awaits the roster load; each load re-renders when
 * done. The selected strip key picks the grid and the primary button. Clicking a shift row opens a
 * call drawer over all of that worker's shifts. Place, replace and the drawer's callbacks install
 * the roster the server sends back and then raise OnChanged.
 */
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Client.Teams;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// Holds the loaded roster, the open row, status messages and a busy flag as its own state, and
/// ends its freshness registration when disposed.
/// </summary>
public class MeetingAffectedPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Passed to the strip as its note only when the scoped roster has no PlaceId.
    /// </summary>
    private const string NoVenueAddress = "The venue is not an address, so no drive is measured: a shift is in the way only when it runs over the meeting itself. Give the venue an address in Setup to count the drive.";

    /// <summary>
    /// The selected strip key, starting on "tocall"; "byteam" is stored here too even though the
    /// strip offers it through its second, Then segment group.
    /// </summary>
    private string _strip = "tocall";

    /// <summary>
    /// Created once by registering RefreshForPillAsync with the tracker; it stays null when no
    /// tracker cascades in.
    /// </summary>
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;
    /// <summary>
    /// Null until the first successful load; after that a failed reload leaves the last roster in
    /// place.
    /// </summary>
    private MeetingRosterDto? _roster;
    /// <summary>
    /// The row whose call drawer is open; null closes the drawer.
    /// </summary>
    private MeetingAffectedRowDto? _open;
    /// <summary>
    /// Set only when a load fails while no roster is held yet; it replaces the whole pane with an
    /// error and a retry button.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Outcome of the last place or replace; both this and _action are cleared at the start of each
    /// one.
    /// </summary>
    private string? _problem;
    private string? _action;
    /// <summary>
    /// True while a place or replace request runs; it marks the primary button busy and disables
    /// it.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Assigned on first use in LoadScopeAsync through ??=.
    /// </summary>
    private KeptLoad _keptScope = null!;
    /// <summary>
    /// Team scope shared by Scoped, Outside, the team menu, the team label and the empty-grid note.
    /// </summary>
    private readonly TeamScopeState _scope = new TeamScopeState();

    [Parameter, EditorRequired]
    public MeetingRowDto Meeting { get; set; } = default!;

    [Parameter]
    public EventCallback OnChanged { get; set; }

    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    [Inject]
    private IServiceProvider Services { get; set; } = default!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Failure is checked first, then loading while _roster is null, then content; the drawer sits
    /// outside that chain and renders whenever a row is open and a roster is held.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-affected");
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "The shifts did not load");
            builder.AddComponentParameter(4, "Message", failure);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(6, "button");
                b.AddAttribute(7, "class", "pctl");
                b.AddAttribute(8, "type", "button");
                // Retry calls LoadAsync directly, which clears _failure before it tries again.
                b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                b.AddContent(10, "Try again");
                b.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_roster == null)
        {
            builder.OpenComponent<DsStateLoading>(11);
            builder.AddComponentParameter(12, "Label", "Finding the shifts in the way");
            builder.CloseComponent();
        }
        else
        {
            // r is the roster narrowed to the scope and drives counts, buttons and rows; outside
            // holds what the scope leaves out and goes to the grids as OutsideTeam.
            var r = Scoped(_roster);
            var outside = Outside(_roster);

            if (_action is { } action)
            {
                builder.OpenElement(13, "p");
                builder.AddAttribute(14, "class", "mt-action");
                builder.AddAttribute(15, "role", "status");
                builder.AddContent(16, action);
                builder.CloseElement();
            }
            if (_problem is { } problem)
            {
                builder.OpenComponent<DsStateInlineError>(17);
                builder.AddComponentParameter(18, "Title", "That did not work");
                builder.AddComponentParameter(19, "Message", problem);
                builder.CloseComponent();
            }

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "mt-strip");
            builder.OpenComponent<DsKindStrip>(22);
            builder.AddComponentParameter(23, "Class", "mt-stripcard");
            builder.AddComponentParameter(24, "Note", r.PlaceId.HasValue ? null : NoVenueAddress);
            builder.AddComponentParameter(25, "Segments", Segments);
            // Value and ThenValue never both hold a key: with "byteam" chosen the main segments
            // show no selection, otherwise the Then segment shows none; both change callbacks
            // write _strip.
            builder.AddComponentParameter(26, "Value", _strip == "byteam" ? null : _strip);
            builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _strip = v));
            builder.AddComponentParameter(28, "AriaLabel", "Which shifts or people");
            builder.AddComponentParameter(29, "Then", ThenSegments);
            builder.AddComponentParameter(30, "ThenValue", _strip == "byteam" ? _strip : null);
            builder.AddComponentParameter(31, "ThenChanged", EventCallback.Factory.Create<string>(this, (string v) => _strip = v));
            builder.AddComponentParameter(32, "ThenAriaLabel", "By team");
            builder.AddComponentParameter(33, "ChildContent", (RenderFragment)(b =>
            {
                // On the "replace" strip the button replaces shifts and needs CanChangeRosters
                // plus a label from the rules; on any other strip the place button also needs
                // CanChoose.
                if (_strip == "replace")
                {
                    if (r.CanChangeRosters && MeetingRosterRules.ReplaceLabel(r) is { } replaceLabel)
                    {
                        b.OpenComponent<DsButtonPrimary>(34);
                        b.AddComponentParameter(35, "Label", replaceLabel);
                        b.AddComponentParameter(36, "Busy", _busy);
                        b.AddComponentParameter(37, "Disabled", _busy);
                        // The lambda captures the scoped roster from this render, so ReplaceAsync
                        // only sends shift keys visible in the current scope.
                        b.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create(this, () => ReplaceAsync(r)));
                        b.CloseComponent();
                    }
                }
                else if (r.CanChoose && r.CanChangeRosters && MeetingRosterRules.PlaceLabel(r) is { } placeLabel)
                {
                    b.OpenComponent<DsButtonPrimary>(39);
                    b.AddComponentParameter(40, "Label", placeLabel);
                    b.AddComponentParameter(41, "Busy", _busy);
                    b.AddComponentParameter(42, "Disabled", _busy);
                    b.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create(this, PlaceAsync));
                    b.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "mt-gridslot mt-affgrid");
            // "byteam" shows teams, strips for which ShowsPeople holds show people, and every
            // other key shows shift rows.
            if (_strip == "byteam")
            {
                builder.OpenComponent<DsDataGrid<MeetingTeamProgressDto>>(47);
                builder.AddComponentParameter(48, "StateKey", "meetings.affected.teams");
                builder.AddComponentParameter(49, "Toolbar", GridToolbar.Compact);
                builder.AddComponentParameter(50, "Columns", TeamColumns);
                builder.AddComponentParameter(51, "Rows", (IReadOnlyList<MeetingTeamProgressDto>)r.Teams);
                builder.AddComponentParameter(52, "RowKey", new Func<MeetingTeamProgressDto, object>(t => t.TeamId.ToString()));
                builder.AddComponentParameter(53, "SearchPlaceholder", "Search a team or manager");
                builder.AddComponentParameter(54, "CountNoun", new GridCountNoun("team", "teams"));
                builder.AddComponentParameter(55, "EmptyTitle", "No teams");
                builder.AddComponentParameter(56, "EmptyNote", "Nobody the meeting is for is in a team you can see.");
                builder.CloseComponent();
            }
            else if (MeetingRosterRules.ShowsPeople(_strip))
            {
                builder.OpenComponent<DsDataGrid<MeetingPersonDto>>(57);
                builder.AddComponentParameter(58, "StateKey", "meetings.affected.people");
                builder.AddComponentParameter(59, "Toolbar", GridToolbar.Compact);
                builder.AddComponentParameter(60, "Columns", PeopleColumns);
                builder.AddComponentParameter(61, "Rows", MeetingRosterRules.PeopleIn(r, _strip));
                builder.AddComponentParameter(62, "RowKey", new Func<MeetingPersonDto, object>(p => p.UserId));
                builder.AddComponentParameter(63, "TeamMenu", TeamMenu);
                builder.AddComponentParameter(64, "OutsideTeam", MeetingRosterRules.PeopleIn(outside, _strip));
                builder.AddComponentParameter(65, "TeamLabel", TeamLabel);
                builder.AddComponentParameter(66, "SearchPlaceholder", "Search a name or team");
                builder.AddComponentParameter(67, "CountNoun", new GridCountNoun("person", "people"));
                builder.AddComponentParameter(68, "EmptyTitle", PeopleEmptyTitle);
                builder.AddComponentParameter(69, "EmptyNote", PeopleEmptyNote);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsDataGrid<MeetingAffectedRowDto>>(70);
                builder.AddComponentParameter(71, "StateKey", "meetings.affected.staff");
                builder.AddComponentParameter(72, "Toolbar", GridToolbar.Compact);
                builder.AddComponentParameter(73, "Columns", RowColumns);
                builder.AddComponentParameter(74, "Rows", MeetingRosterRules.RowsIn(r, _strip));
                builder.AddComponentParameter(75, "RowKey", new Func<MeetingAffectedRowDto, object>(x => x.ShiftKey));
                // The shift grid starts grouped by staff member, and GroupNoteOf adds a summary
                // line to the staff and client groups.
                builder.AddComponentParameter(76, "InitialGroup", "who");
                builder.AddComponentParameter(77, "GroupNote", new Func<string, string, IReadOnlyList<MeetingAffectedRowDto>, GridGroupNote?>(GroupNoteOf));
                builder.AddComponentParameter(78, "TeamMenu", TeamMenu);
                builder.AddComponentParameter(79, "OutsideTeam", MeetingRosterRules.RowsIn(outside, _strip));
                builder.AddComponentParameter(80, "TeamLabel", TeamLabel);
                builder.AddComponentParameter(81, "OnRowClick", EventCallback.Factory.Create<MeetingAffectedRowDto>(this, Open));
                // Highlights the row whose drawer is open, or nothing when none is.
                builder.AddComponentParameter(82, "SelectedKey", _open?.ShiftKey);
                builder.AddComponentParameter(83, "SearchPlaceholder", "Search a staff member, client or team");
                builder.AddComponentParameter(84, "CountNoun", new GridCountNoun("shift", "shifts"));
                builder.AddComponentParameter(85, "EmptyTitle", _strip == "tocall" ? "Nothing to call about" : "Nothing settled yet");
                // With the "tocall" strip and a narrowed scope, the note names the scope through
                // its label so the reader knows more shifts sit outside it.
                builder.AddComponentParameter(86, "EmptyNote", _strip == "tocall"
                    ? _scope.IsEverything
                        ? "No shift of anyone you can see is in the way of the meeting and its drive."
                        : "No shift of anyone in " + _scope.Label("everyone") + " is in the way. Pick Everyone on the team button for the rest."
                    : "A shift appears here once its call is recorded.");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        if (_open is { } open && _roster is { } roster)
        {
            builder.OpenComponent<MeetingCallDrawer>(87);
            builder.AddComponentParameter(88, "Meeting", Meeting);
            builder.AddComponentParameter(89, "Roster", roster);
            builder.AddComponentParameter(90, "Row", open);
            // The drawer gets every row of the open row's worker from the unscoped roster, not
            // only the scoped rows.
            builder.AddComponentParameter(91, "Shifts", PersonRows(roster, open));
            builder.AddComponentParameter(92, "OnClose", EventCallback.Factory.Create(this, () => { _open = null; }));
            builder.AddComponentParameter(93, "OnRecorded", EventCallback.Factory.Create<MeetingRosterDto>(this, RecordedAsync));
            builder.AddComponentParameter(94, "OnNext", EventCallback.Factory.Create<MeetingRosterDto>(this, NextAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private IReadOnlyList<DsSegmentScope.Segment> Segments
    {
        get
        {
            // Before the roster loads, the static strip is shown with null counts; after that the
            // strip and each segment's count come from the scoped roster.
            IEnumerable<(string, string)> strip = _roster is { } r ? MeetingRosterRules.StripFor(Scoped(r)) : MeetingRosterRules.Strip;
            return strip
                .Select(s => new DsSegmentScope.Segment(s.Item1, s.Item2,
                    _roster is { } rr ? MeetingRosterRules.StripCount(Scoped(rr), s.Item1) : (int?)null,
                    null, null, null, null))
                .ToList();
        }
    }

    private IReadOnlyList<DsSegmentScope.Segment>? ThenSegments
    {
        get
        {
            // The by-team option appears only with two or more scoped teams: one team or none
            // gives null and no Then segment.
            if (_roster is not { } r || Scoped(r).Teams.Count <= 1) return null;
            return new[] { new DsSegmentScope.Segment("byteam", "By team", Scoped(r).Teams.Count, null, null, null, null) };
        }
    }

    private string PeopleEmptyTitle => _strip switch
    {
        "clear" => "Nobody is clear",
        "onroster" => "Nobody is on the roster for it yet",
        _ => "Nobody chosen yet",
    };

    private string PeopleEmptyNote => _strip switch
    {
        "clear" => "Everyone you can see is on the roster for it already, has a shift to call about, or is excused.",
        "onroster" => "The clear people go on the roster from the button at the strip's right, and each staff member's call sheet puts them on once their shifts are agreed.",
        _ => "Who the meeting is for is chosen in Setup, by team or by name.",
    };

    /// <summary>
    /// No team menu is offered to the grids until the scope has loaded.
    /// </summary>
    private RenderFragment? TeamMenu => _scope.IsLoaded ? new RenderFragment(RenderTeamMenu) : null;

    /// <summary>
    /// Null when the scope covers everyone, so the grids show no team label then.
    /// </summary>
    private string? TeamLabel => _scope.IsEverything ? null : _scope.Label("everyone");

    private void RenderTeamMenu(RenderTreeBuilder b)
    {
        b.OpenComponent<DsMenuTeamScope>(0);
        b.AddComponentParameter(1, "Teams", _scope.Teams);
        b.AddComponentParameter(2, "Value", _scope.Selected);
        // Apply changes the scope; the next render rebuilds Scoped and Outside from it.
        b.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<IReadOnlyList<string>>(this, (IReadOnlyList<string> keys) => _scope.Apply(keys)));
        // Uses the unscoped roster's people count once loaded, and the scope's headcount before
        // then.
        b.AddComponentParameter(4, "AllCount", _roster?.People.Count ?? _scope.Headcount);
        b.AddComponentParameter(5, "CanSeeAll", _scope.CanSeeAll);
        b.AddComponentParameter(6, "Note", _scope.Note);
        b.AddComponentParameter(7, "Align", "start");
        b.CloseComponent();
    }

    /// <summary>The meeting's roster, counted over the teams the reader may see. A reader with no team scope sees every line.</summary>
    private MeetingRosterDto Scoped(MeetingRosterDto r)
    {
        var scope = _scope.Scope;
        // A null or empty scope returns the same roster object unchanged rather than a copy.
        return scope != null && scope.Count > 0 ? Narrow(r, ids => TeamScopeRules.InScope(ids, scope)) : r;
    }

    /// <summary>
    /// The complement of Scoped: with a scope it keeps the lines outside it; with none, Narrow
    /// keeps nothing, so the OutsideTeam lists come out empty.
    /// </summary>
    private MeetingRosterDto Outside(MeetingRosterDto r)
    {
        var scope = _scope.Scope;
        return scope is { Count: > 0 } ? Narrow(r, ids => !TeamScopeRules.InScope(ids, scope)) : Narrow(r, _ => false);
    }

    /// <summary>
    /// Copies the header fields and filters People, Rows and Teams with the same test; the InAll
    /// totals are copied as they are, so they still count the whole roster.
    /// </summary>
    private static MeetingRosterDto Narrow(MeetingRosterDto r, Func<int[], bool> keep)
    {
        return new MeetingRosterDto
        {
            MeetingId = r.MeetingId, Title = r.Title, StartsAt = r.StartsAt, EndsAt = r.EndsAt,
            Place = r.Place, PlaceId = r.PlaceId, PlaceAddress = r.PlaceAddress, Status = r.Status,
            RoomCode = r.RoomCode, HostName = r.HostName, CanChoose = r.CanChoose,
            CanChangeRosters = r.CanChangeRosters, Offices = r.Offices,
            People = r.People.Where(p => keep(p.TeamIds)).ToList(),
            Rows = r.Rows.Where(x => keep(x.TeamIds)).ToList(),
            Teams = r.Teams.Where(t => keep(t.TeamId == 0 ? Array.Empty<int>() : new[] { t.TeamId })).ToList(),
            PeopleInAll = r.PeopleInAll, ClearInAll = r.ClearInAll,
            OnRosterInAll = r.OnRosterInAll, ToCallInAll = r.ToCallInAll,
        };
    }

    private async Task LoadScopeAsync()
    {
        // StateHasChanged is passed in so the scope loader can re-render on its own, and the
        // KeptLoad is made once per component.
        await KeptTeamScope.LoadAsync(_scope, Api, _keptScope ??= KeptLoad.For(this.Services), StateHasChanged);
        // Starts on the reader's default team when the preferences service is registered;
        // GetService gives null when it is not, so null goes through.
        _scope.StartOnMine(Services.GetService<EvtaRel.UI.Services.PersonalPreferences>()?.DefaultTeamId);
        StateHasChanged();
    }

    /// <summary>
    /// Wraps a chip in a span and adds a trailing space so chips next to each other don't run
    /// together.
    /// </summary>
    private static RenderFragment Chip(string label, string tone) => b =>
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "mt-cl");
        b.OpenComponent<DsChip>(2);
        b.AddComponentParameter(3, "Label", label);
        b.AddComponentParameter(4, "Tone", tone);
        b.CloseComponent();
        b.CloseElement();
        b.AddContent(5, " ");
    };

    /// <summary>
    /// Rebuilt on every access, so the lambdas read _roster as it is when the grid calls them.
    /// </summary>
    private IReadOnlyList<GridColumn<MeetingAffectedRowDto>> RowColumns => new[]
    {
        new GridColumn<MeetingAffectedRowDto>
        {
            Key = "when", Label = "Shift", Width = "minmax(150px,max-content)",
            Value = x => $"{x.Start:h:mmtt} to {x.End:h:mmtt}".ToLowerInvariant(),
            SortValue = x => x.Start.ToString("s"),
            Sub = x => x.KindName,
        },
        new GridColumn<MeetingAffectedRowDto>
        {
            Key = "who", Label = "Staff member", Width = "minmax(150px,1.1fr)",
            Value = x => x.WorkerName,
            Sub = x => x.TeamName,
            Filter = true,
            Groupable = true,
            Noun = "staff member",
        },
        new GridColumn<MeetingAffectedRowDto>
        {
            Key = "call", Label = "Client", Width = "minmax(160px,1.2fr)",
            Value = MeetingRosterRules.CallGroup,
            Sub = x => x.PlaceName,
            Groupable = true,
            Noun = "client",
            Render = x => b =>
            {
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "mt-cl");
                b.AddContent(2, MeetingRosterRules.CallGroup(x));
                // The Must cover chip carries a tooltip saying such a shift is never cancelled for
                // a meeting.
                if (x.MustCover)
                {
                    b.OpenComponent<DsChip>(3);
                    b.AddComponentParameter(4, "Label", "Must cover");
                    b.AddComponentParameter(5, "Tone", "warn");
                    b.AddComponentParameter(6, "Title", "A Must cover client: the shift is never cancelled for a meeting");
                    b.CloseComponent();
                }
                b.CloseElement();
                b.AddContent(7, " ");
            },
        },
        new GridColumn<MeetingAffectedRowDto>
        {
            Key = "ring", Label = "Who to ring", Width = "minmax(170px,1.2fr)",
            Value = x => MeetingRosterRules.WhoToRing(x).Item1,
            Render = x => RingCell(x),
        },
        new GridColumn<MeetingAffectedRowDto>
        {
            Key = "where",
            Label = "How it overlaps the meeting",
            Width = "minmax(240px,2fr)",
            Value = x => _roster is { } rr ? MeetingRosterRules.ClashWords(x, rr.StartsAt, rr.EndsAt) : "",
            Sub = MeetingRosterRules.ToBeClear,
        },
        new GridColumn<MeetingAffectedRowDto>
        {
            Key = "state", Label = "State", Width = "minmax(130px,max-content)",
            Value = MeetingRosterRules.StateWord,
            Filter = true,
            Render = x => Chip(MeetingRosterRules.StateWord(x), MeetingRosterRules.StateTone(x)),
        },
        new GridColumn<MeetingAffectedRowDto>
        {
            Key = "by", Label = "Recorded", Width = "minmax(140px,1fr)",
            Value = x => (x.RecordedByName == null || x.RecordedAt == null) ? "" : $"{x.RecordedByName} · {x.RecordedAt.Value:d MMM}",
            Tone = "muted",
        },
    };

    /// <summary>Who to ring, with the line under it and any other shift the same row is also on.</summary>
    private RenderFragment RingCell(MeetingAffectedRowDto x)
    {
        var (who, sub) = MeetingRosterRules.WhoToRing(x);
        // AlsoOn looks over the unscoped roster's rows, so another shift outside the scope is
        // still mentioned; it is null before the roster loads.
        var also = _roster is { } rr ? MeetingRosterRules.AlsoOn(x, rr.Rows) : null;
        return b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "mt-ring");
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "dsg-v");
            b.AddContent(4, who);
            b.CloseElement();
            // ?.Length > 0 is false for null as well as empty, so missing lines add no empty span.
            if (sub?.Length > 0)
            {
                b.OpenElement(5, "span");
                b.AddAttribute(6, "class", "dsg-k");
                b.AddContent(7, sub);
                b.CloseElement();
            }
            if (also?.Length > 0)
            {
                b.OpenElement(8, "span");
                b.AddAttribute(9, "class", "dsg-k mt-also");
                b.AddContent(10, also);
                b.CloseElement();
            }
            b.CloseElement();
        };
    }

    /// <summary>
    /// People grid columns; the team and standing columns can be filtered, and standing is shown as
    /// a toned chip.
    /// </summary>
    private IReadOnlyList<GridColumn<MeetingPersonDto>> PeopleColumns => new[]
    {
        new GridColumn<MeetingPersonDto>
        {
            Key = "name", Label = "Person", Width = "minmax(180px,2fr)",
            Value = p => p.Name,
            Sub = p => p.Position,
        },
        new GridColumn<MeetingPersonDto>
        {
            Key = "team", Label = "Team", Width = "minmax(140px,1fr)",
            Value = p => p.TeamName ?? "",
            Filter = true,
        },
        new GridColumn<MeetingPersonDto>
        {
            Key = "state", Label = "Standing", Width = "minmax(160px,max-content)",
            Value = MeetingRosterRules.PersonStateWord,
            Filter = true,
            Render = p => Chip(MeetingRosterRules.PersonStateWord(p), MeetingRosterRules.PersonStateTone(p)),
        },
        new GridColumn<MeetingPersonDto>
        {
            Key = "table", Label = "Table", Width = "minmax(110px,max-content)",
            Value = p => p.Table ?? "",
            Tone = "muted",
        },
    };

    /// <summary>
    /// Counts are shown as text, so each SortValue pads to six digits: 7 becomes "000007" and 12
    /// becomes "000012", which sort in number order where "7" would come after "12".
    /// </summary>
    private static IReadOnlyList<GridColumn<MeetingTeamProgressDto>> TeamColumns => new[]
    {
        new GridColumn<MeetingTeamProgressDto>
        {
            Key = "team", Label = "Team", Width = "minmax(180px,1.4fr)",
            Value = t => t.Name,
        },
        new GridColumn<MeetingTeamProgressDto>
        {
            Key = "lead", Label = "Manager", Width = "minmax(160px,1.2fr)",
            Value = t => t.LeaderName ?? "No manager",
            Filter = true,
        },
        new GridColumn<MeetingTeamProgressDto>
        {
            Key = "people", Label = "People", Width = "minmax(90px,max-content)",
            Value = t => t.People.ToString(),
            SortValue = t => t.People.ToString("D6"),
        },
        new GridColumn<MeetingTeamProgressDto>
        {
            Key = "way", Label = "In the way", Width = "minmax(100px,max-content)",
            Value = t => t.InTheWay.ToString(),
            SortValue = t => t.InTheWay.ToString("D6"),
        },
        new GridColumn<MeetingTeamProgressDto>
        {
            Key = "calls", Label = "Calls",
            Filter = true,
            Width = "minmax(140px,max-content)", Value = MeetingRosterRules.TeamCalls,
            SortValue = t => t.ToCall.ToString("D6"),
            Render = t => Chip(MeetingRosterRules.TeamCalls(t), t.InTheWay == 0 ? "neutral" : t.ToCall == 0 ? "good" : "warn"),
        },
        new GridColumn<MeetingTeamProgressDto>
        {
            Key = "roster", Label = "On the roster", Width = "minmax(120px,max-content)",
            Value = t => t.OnRoster.ToString(),
            SortValue = t => t.OnRoster.ToString("D6"),
            Tone = "muted",
        },
    };

    protected override async Task OnInitializedAsync()
    {
        // ??= keeps a second initialization from registering again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // The scope load is not awaited, so the roster can show before the team menu is ready.
        _ = LoadScopeAsync();
        await LoadAsync();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // InvokeAsync runs the re-render through the component's dispatcher, because the tracker
        // may call in from outside it.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// On failure with a roster already held, the old roster stays and no error is shown; only a
    /// failed first load sets _failure.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _roster = await MeetingsApi.GetMeetingRosterAsync(Api, Meeting.Id);
            // Tells the tracker this pane's data was just loaded.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { if (_roster == null) _failure = ex.ToUserMessage(); }
        StateHasChanged();
    }

    private void Open(MeetingAffectedRowDto row) => _open = row;

    /// <summary>
    /// "who" groups always get the staff line; "call" groups get a note only when CallLine returns
    /// one; other columns get none.
    /// </summary>
    private GridGroupNote? GroupNoteOf(string column, string value, IReadOnlyList<MeetingAffectedRowDto> rows)
    {
        return column switch
        {
            "who" => new GridGroupNote(MeetingRosterRules.StaffLine(rows), null, true),
            "call" when MeetingRosterRules.CallLine(rows) is { } call => new GridGroupNote(call, null, true),
            _ => null,
        };
    }

    /// <summary>One person's shifts, soonest first.</summary>
    private static IReadOnlyList<MeetingAffectedRowDto> PersonRows(MeetingRosterDto roster, MeetingAffectedRowDto open) =>
        roster.Rows
            .Where(x => x.WorkerId == open.WorkerId)
            .OrderBy(x => x.Start)
            .ToList();

    /// <summary>
    /// The returned roster replaces the whole roster even when a problem comes back, and OnChanged
    /// is raised in both cases but not when the call throws.
    /// </summary>
    private async Task PlaceAsync()
    {
        _problem = null; _action = null; _busy = true;
        try
        {
            var r = await MeetingsApi.PlaceMeetingClearAsync(Api, Meeting.Id, null);
            _roster = r.Roster;
            if (r.Problem != null) _problem = r.Problem;
            else _action = (r.Count == 1 ? "1 person put on the roster for the meeting." : $"{r.Count} people put on the roster for the meeting.")
                           + (r.LeftOut.Count > 0 ? " Not placed: " + MeetingRosterRules.LeftOutWords(r.LeftOut) : "");
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private async Task ReplaceAsync(MeetingRosterDto shown)
    {
        _problem = null; _action = null; _busy = true;
        try
        {
            // Only replace-strip rows that can be recorded are sent, taken from the roster that
            // was shown when the button was clicked.
            var keys = MeetingRosterRules.RowsIn(shown, "replace").Where(x => x.CanRecord).Select(x => x.ShiftKey).ToList();
            var r = await MeetingsApi.ReplaceMeetingShiftsAsync(Api, Meeting.Id, keys);
            _roster = r.Roster;
            if (r.Problem != null) _problem = r.Problem;
            else _action = (r.Count == 1 ? "1 shift replaced with the meeting shift." : $"{r.Count} shifts replaced with the meeting shift.")
                           + (r.LeftOut.Count > 0 ? " Not done: " + MeetingRosterRules.LeftOutWords(r.LeftOut) : "");
            // When no replace rows remain in scope, the strip goes back to "tocall" so an empty
            // segment is not left selected.
            if (MeetingRosterRules.RowsIn(Scoped(_roster), "replace").Count == 0)
                _strip = "tocall";
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private Task RecordedAsync(MeetingRosterDto roster)
    {
        _roster = roster;
        // Keeps the drawer on the same shift if it is still there, else on any row of the same
        // worker; if neither exists the drawer closes.
        _open = roster.Rows.FirstOrDefault(x => x.ShiftKey == _open?.ShiftKey)
             ?? roster.Rows.FirstOrDefault(x => x.WorkerId == _open?.WorkerId);
        return OnChanged.InvokeAsync();
    }

    private Task NextAsync(MeetingRosterDto roster)
    {
        _roster = roster;
        var was = _open?.WorkerId;
        // Candidates are rows in the current scope that still need a call and can be recorded.
        var ring = Scoped(roster).Rows.Where(x => x.State == MeetingCallState.ToCall && x.CanRecord).ToList();
        // Moves to the first such row for a different worker; with none left, _open becomes null
        // and the drawer closes.
        _open = ring.FirstOrDefault(x => !(x.WorkerId == was));
        return OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Disposing the source ends this pane's tracker registration; nothing happens when no tracker
    /// was present.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
