using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Meetings;

public class MeetingRosterCard : ComponentBase
{
    // The keys of the person's pick: the chosen list, and in or out of the meeting.
    private const string Chosen = "chosen";
    private const string In = "in";
    private const string Out = "out";

    // Said beside the search, about how the clear people are put on the roster.
    private const string About =
        "Someone with nothing in the way of the meeting and the drive to it is clear. The clear people go on the roster for it only when you press the button, one Meeting shift each, drawn in the meeting's name. Everyone else waits for their manager to settle the shift in the way, on Who is affected. Putting people on the roster needs Change rosters.";

    // Said at the pick-a-team list.
    private const string AboutList =
        "Staff only, and only the staff you can see on the roster. Each team and office says how many of its people are chosen.";

    // The people, once loaded — `null` until then.
    private MeetingRosterDto? _roster;

    // Why the people did not load, if they did not.
    private string? _failure;

    // What the last click did wrong, or what it did.
    private string? _problem;
    private string? _action;
    private bool _busy;

    // The teams, fetched once, each one carrying its own
    // members — fetched from the appointment centre, so the
    // only teams here are the ones the signed-in person sees.
    // Empty where the read did not return.
    private List<PeopleGroup> _teams = new();

    // Which list the pane shows: the chosen, or a team or an office.
    private string _pick = Chosen;

    // The standing the chosen people are shown at.
    private string _standing = "everyone";

    // Adding a named person, when the search finds one.
    private string _q = string.Empty;
    private List<UserListDto> _found = new();

    [Parameter, EditorRequired] public MeetingDetailDto Meeting { get; set; } = null!;

    /// <summary>
    /// Asked to tell afterwards, so the page behind can take
    /// this meeting back.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-page mt-people");

        if (_failure is { } failure)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ds-card");
            builder.OpenComponent<DsStateInlineError>(4);
            builder.AddComponentParameter(5, "Title", "The people did not load");
            builder.AddComponentParameter(6, "Message", failure);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_roster is { } r)
        {
            // The pane is read-only for a completed meeting, even for someone who may choose.
            var choosing = r.CanChoose && Meeting.Status != MeetingStatus.Completed;
            // Keyed by user id. This assumes the roster lists each person once, because
            // ToDictionary throws on a duplicate id.
            var chosen = r.People.ToDictionary(p => p.UserId);
            // The picked group is null while "Chosen" is picked. It is also null when the picked
            // key no longer matches any team or office, and then the chosen pane shows.
            var group = Picked(r);
            var query = _q.Trim();

            builder.OpenComponent<DsSplit>(7);
            builder.AddComponentParameter(8, "SideLabel", "Who it is for");
            builder.AddAttribute(9, "Side", Side(r, group, chosen, choosing));
            // Sequence numbers jump from 9 to 16 because Side uses 10 to 15 inside its own
            // fragment. Each frame keeps a fixed number so that diffing between renders stays
            // stable.
            builder.AddAttribute(16, "Main", group is null
                ? ChosenPane(r, choosing, query)
                : GroupPane(r, group, chosen, choosing, query));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "ds-card");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "sr-load");
            builder.OpenComponent<DsStateLoading>(95);
            builder.AddComponentParameter(96, "Lines", 6);
            builder.AddComponentParameter(97, "Label", "Reading who it is for");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
        // Teams are read only for someone who may choose, because the team and office lists are
        // shown only to them.
        if (_roster?.CanChoose == true)
        {
            // A team's people are matched against the staff the
            // signed-in person can see on the roster, not against
            // everyone.
            ApptTeamPeopleDto staff;
            try
            {
                staff = await Api.GetApptTeamPeopleAsync();

                // Clients are left out, and the ids of the staff who remain are what team members
                // are checked against. A member id that is not in this set is dropped from its
                // team.
                var people = staff.People.Where(p => !p.IsClient).ToDictionary(p => p.Id);

                _teams = staff.Teams
                    .Select(t => new PeopleGroup(
                        "t:" + t.Id, t.Name, false, t.Id,
                        t.Members.Where(people.ContainsKey)
                            .Select(id => new Member(id, people[id].Name, people[id].Position))
                            .OrderBy(m => m.Name).ToList()))
                    .Where(t => t.Members.Count > 0)
                    .ToList();
            }
            catch
            {
                // The people are still there to be chosen; there
                // are only no teams to pick them by.
                _teams = new();
            }
        }
    }

    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _roster = await MeetingsApi.GetMeetingRosterAsync(Api, Meeting.Id);
        }
        catch (Exception ex)
        {
            // A failed re-fetch keeps what was there.
            if (_roster is null) _failure = ex.ToUserMessage();
        }
    }

    // The people by office, every office the roster names —
    // even an empty one.
    private IEnumerable<PeopleGroup> Offices(MeetingRosterDto r) =>
        r.Offices.Select(o => new PeopleGroup(
            "o:" + o.Id, o.Name, true, o.Id,
            o.Members.Select(m => new Member(m.UserId, m.Name, null)).ToList()));

    // The team or office picked — matched on the key, so a team
    // can never be taken for an office that shares its name.
    private PeopleGroup? Picked(MeetingRosterDto r) =>
        _pick == Chosen
            ? null
            : _teams.Concat(Offices(r)).FirstOrDefault(g => g.Key == _pick);

    // The standings the chosen can be shown at, each with its head count.
    private static IReadOnlyList<DsPick.Group> Standings(MeetingRosterDto r) =>
    [
        new(null, MeetingRosterRules.SetupStrip
            .Select(s => new DsPick.Option(s.Key, s.Label,
                MeetingRosterRules.SetupCount(r, s.Key).ToString("N0"))).ToList())
    ];

    private static bool Matches(string? text, string query) =>
        query.Length == 0 || (text?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false);

    private void Pick(string key)
    {
        // Moving to another list clears the search, the found people and the last message, so they
        // do not carry over to a list they were not about.
        _pick = key;
        _q = string.Empty;
        _found = new();
        _problem = null;
        _action = null;
    }

    // "Chosen" first, then the teams and the offices, each
    // saying how many of its people are chosen — the teams and
    // offices only to someone who may choose.
    private IReadOnlyList<DsPickList.Group> Sides(
        MeetingRosterDto r, Dictionary<int, MeetingPersonDto> chosen, bool choosing)
    {
        var groups = new List<DsPickList.Group>
        {
            new(null,
                [new DsPickList.Item(Chosen, "Chosen", r.People.Count == 1 ? "1 person" : $"{r.People.Count:N0} people")]),
        };

        // Someone who may not choose sees only the "Chosen" entry.
        if (!choosing) return groups;

        groups.Add(new("Teams",
            _teams.Select(g => new DsPickList.Item(g.Key, g.Name,
                MeetingRosterRules.ChosenOf(g.Members.Count(m => chosen.ContainsKey(m.UserId)), g.Members.Count))).ToList()));
        groups.Add(new("Offices",
            Offices(r).Select(g => new DsPickList.Item(g.Key, g.Name,
                MeetingRosterRules.ChosenOf(g.Members.Count(m => chosen.ContainsKey(m.UserId)), g.Members.Count))).ToList()));

        return groups;
    }

    // The pick-a-team list at the left.
    private RenderFragment Side(
        MeetingRosterDto r, PeopleGroup? group, Dictionary<int, MeetingPersonDto> chosen, bool choosing) => builder =>
    {
        builder.OpenComponent<DsPickList>(10);
        builder.AddComponentParameter(11, "Title", "Who it is for");
        builder.AddComponentParameter(12, "Value", group is null ? Chosen : _pick);
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, Pick));
        builder.AddComponentParameter(14, "About", AboutList);
        builder.AddComponentParameter(15, "Groups", Sides(r, chosen, choosing));
        builder.CloseComponent();
    };

    // The chosen people, by team, and below them the people the
    // search found who are not chosen.
    private RenderFragment ChosenPane(MeetingRosterDto r, bool choosing, string query) => builder =>
    {
        // The standing filter comes first. The search then matches name, team or office, ignoring
        // case. An empty query matches everyone.
        var shown = MeetingRosterRules.PeopleIn(r, _standing)
            .Where(p => Matches(p.Name, query) || Matches(p.TeamName, query) || Matches(p.Office, query))
            .ToList();

        builder.OpenComponent<DsPaneHead>(17);
        builder.AddComponentParameter(18, "Title", "Chosen");
        builder.AddComponentParameter(19, "Line", MeetingRosterRules.SetupLine(r));
        builder.CloseComponent();

        builder.OpenComponent<DsListBar>(21);
        builder.AddComponentParameter(22, "Search", _q);
        builder.AddComponentParameter(23, "SearchChanged", EventCallback.Factory.Create<string>(this, SearchAsync));
        builder.AddComponentParameter(24, "Placeholder", choosing ? "Search the chosen, or a name to add" : "Search a name, team or office");
        builder.AddComponentParameter(25, "About", About);
        builder.AddComponentParameter(26, "AboutLabel", "About putting people on the roster");
        builder.AddAttribute(27, "Before", StandingPick(r));
        builder.AddAttribute(34, "ChildContent", PlaceButton(r));
        builder.CloseComponent();

        builder.AddContent(41, Said(r));

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "sr-list");

        // People without a team are gathered under "No team". Groups follow the order in which
        // their first member appears in the filtered list.
        foreach (var team in shown.GroupBy(p => string.IsNullOrEmpty(p.TeamName) ? "No team" : p.TeamName))
        {
            builder.OpenComponent<DsLineGroup>(44);
            builder.AddComponentParameter(45, "Label", team.Key);
            builder.AddAttribute(46, "ChildContent", TeamLines(team, choosing));
            builder.CloseComponent();
        }

        if (choosing && _found.Count > 0)
        {
            builder.OpenComponent<DsLineGroup>(53);
            builder.AddComponentParameter(54, "Label", "Not chosen");
            builder.AddAttribute(55, "ChildContent", FoundLines(choosing));
            builder.CloseComponent();
        }

        if (shown.Count == 0 && _found.Count == 0)
        {
            builder.OpenElement(61, "p");
            builder.AddAttribute(62, "class", "sr-note");
            builder.AddContent(63, r.People.Count == 0
                ? "Nobody chosen yet. Pick a team or an office at the left to see who it brings, or search a name here."
                : "Nobody matches.");
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    // The standing pick, shown once anyone is chosen.
    private RenderFragment StandingPick(MeetingRosterDto r) => builder =>
    {
        // The standing pick is hidden while nobody is chosen, because every count would be zero.
        if (r.People.Count == 0) return;

        builder.OpenComponent<DsPick>(28);
        builder.AddComponentParameter(29, "Label", "Standing");
        builder.AddComponentParameter(30, "Title", "Show the people at one standing");
        builder.AddComponentParameter(31, "Value", _standing);
        builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _standing = v));
        builder.AddComponentParameter(33, "Groups", Standings(r));
        builder.CloseComponent();
    };

    // The button that puts the clear people on the roster, for
    // someone who may change rosters, while the meeting is open.
    private RenderFragment PlaceButton(MeetingRosterDto r) => builder =>
    {
        // The button needs both choosing and Change rosters, and the meeting must not be
        // completed. No label from the rules also means no button.
        if (!r.CanChoose || !r.CanChangeRosters || Meeting.Status == MeetingStatus.Completed) return;

        var label = MeetingRosterRules.PlaceLabel(r);
        if (label is null) return;

        builder.OpenComponent<DsButtonPrimary>(35);
        builder.AddComponentParameter(36, "Size", "band");
        builder.AddComponentParameter(37, "Label", label);
        builder.AddComponentParameter(38, "Busy", _busy);
        builder.AddComponentParameter(39, "Disabled", _busy);
        builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create(this, PlaceAsync));
        builder.CloseComponent();
    };

    private RenderFragment TeamLines(IEnumerable<MeetingPersonDto> team, bool choosing) => builder =>
    {
        foreach (var p in team)
        {
            builder.OpenComponent<DsLine>(47);
            builder.AddComponentParameter(48, "Name", p.Name);
            builder.AddComponentParameter(49, "Meta", p.Office);
            builder.AddComponentParameter(50, "Note", p.Table is { } table ? "· " + table : null);
            builder.AddAttribute(51, "ChildContent", Setting(p.UserId, p.Name, p, choosing));
            builder.CloseComponent();
        }
    };

    private RenderFragment FoundLines(bool choosing) => builder =>
    {
        foreach (var u in _found)
        {
            builder.OpenComponent<DsLine>(56);
            builder.AddComponentParameter(57, "Name", u.FullName);
            builder.AddComponentParameter(58, "Meta", u.RoleName);
            builder.AddAttribute(59, "ChildContent", Setting(u.Id, u.FullName, null, choosing));
            builder.CloseComponent();
        }
    };

    // The people of one team or office, chosen or not, with a
    // button to add the ones who are not.
    private RenderFragment GroupPane(
        MeetingRosterDto r, PeopleGroup group, Dictionary<int, MeetingPersonDto> chosen, bool choosing, string query) => builder =>
    {
        var shown = group.Members.Where(m => Matches(m.Name, query)).ToList();
        // This counts the members not yet chosen across the whole group, not just those the search
        // shows, so the add-all button covers everyone. For example, 10 members with 7 chosen
        // gives 3, and the button reads "Add the other 3".
        var missing = group.Members.Count(m => !chosen.ContainsKey(m.UserId));

        builder.OpenComponent<DsPaneHead>(64);
        builder.AddComponentParameter(65, "Title", group.Name);
        // The line gets the chosen count: members minus missing, 7 of 10 in the example above.
        builder.AddComponentParameter(66, "Line", MeetingRosterRules.GroupLine(group.Members.Count - missing, group.Members.Count));
        builder.CloseComponent();

        builder.OpenComponent<DsListBar>(68);
        builder.AddComponentParameter(69, "Search", _q);
        // The group search only filters the members in view and never calls the user search,
        // unlike the chosen pane.
        builder.AddComponentParameter(70, "SearchChanged", EventCallback.Factory.Create<string>(this, v => _q = v));
        builder.AddComponentParameter(71, "Placeholder", "Search a name");
        builder.AddComponentParameter(72, "About", About);
        builder.AddComponentParameter(73, "AboutLabel", "About putting people on the roster");
        builder.AddAttribute(74, "ChildContent", AddAllButton(group, missing, choosing));
        builder.CloseComponent();

        builder.AddContent(81, Said(r));

        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "sr-list");

        foreach (var m in shown)
        {
            var p = chosen.GetValueOrDefault(m.UserId);
            builder.OpenComponent<DsLine>(84);
            builder.AddComponentParameter(85, "Name", m.Name);
            // The position from the team list is shown first, then the chosen person's office. An
            // office member who is not chosen has no meta line.
            builder.AddComponentParameter(86, "Meta", m.Position ?? p?.Office);
            builder.AddComponentParameter(87, "Faint", p is null);
            builder.AddAttribute(88, "ChildContent", Setting(m.UserId, m.Name, p, choosing));
            builder.CloseComponent();
        }

        if (shown.Count == 0)
        {
            builder.AddMarkupContent(90, "<p class=\"sr-note\">Nobody matches.</p>");
        }

        builder.CloseElement();
    };

    private RenderFragment AddAllButton(PeopleGroup group, int missing, bool choosing) => builder =>
    {
        // There is no button when nothing is missing or when the person may not choose.
        if (!choosing || missing <= 0) return;

        builder.OpenComponent<DsButtonPrimary>(75);
        builder.AddComponentParameter(76, "Size", "band");
        // "Add all" appears when nobody in the group is chosen yet, and "Add the other" when some
        // already are.
        builder.AddComponentParameter(77, "Label", missing == group.Members.Count
            ? missing == 1 ? "Add the 1" : $"Add all {missing}"
            : $"Add the other {missing}");
        builder.AddComponentParameter(78, "Busy", _busy);
        builder.AddComponentParameter(79, "Disabled", _busy);
        builder.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create(this, () => AddGroupAsync(group)));
        builder.CloseComponent();
    };

    // What the last click did, said in words.
    private RenderFragment Said(MeetingRosterDto r) => builder =>
    {
        if (_problem is not null)
        {
            builder.OpenComponent<DsStateInlineError>(98);
            builder.AddComponentParameter(99, "Title", "That did not work");
            builder.AddComponentParameter(100, "Message", _problem);
            builder.CloseComponent();
        }

        if (_action is not null)
        {
            builder.OpenElement(101, "p");
            builder.AddAttribute(102, "class", "sr-note");
            builder.AddAttribute(103, "role", "status");
            builder.AddContent(104, _action);
            builder.CloseElement();
        }

        // This note shows only on the chosen list, where the missing place button would otherwise
        // go unexplained.
        if (r.CanChoose && !r.CanChangeRosters && r.People.Count > 0 && _pick == Chosen)
        {
            builder.AddMarkupContent(105, "<p class=\"sr-note\">Putting people on the roster needs Change rosters.</p>");
        }
    };

    // The pick for one person being in the meeting or not —
    // only a word where nothing may be changed, or where their
    // shift is already booked.
    private RenderFragment Setting(int userId, string name, MeetingPersonDto? p, bool choosing) => builder =>
    {
        var word = p is null ? "Not chosen" : MeetingRosterRules.PersonStateWord(p);
        var tone = p is null ? "muted" : MeetingRosterRules.PersonStateTone(p);

        // While a write runs, every person shows only a word, so a second change cannot start on a
        // roster that is about to be replaced. A called-off person shows only a word too, because
        // their booked Meeting shift has to come off the roster first.
        if (!choosing || _busy || p?.State == MeetingPersonState.CalledOff)
        {
            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "sr-word");
            builder.OpenComponent<DsChip>(108);
            builder.AddComponentParameter(109, "Label", word);
            builder.AddComponentParameter(110, "Tone", tone);
            builder.AddComponentParameter(111, "Title",
                p?.State == MeetingPersonState.CalledOff ? "Their Meeting shift is booked. Take the shift off the roster first." : null);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        var options = new List<DsPick.Option>
        {
            new(In, p is null ? "Chosen" : word,
                p is null ? "Add to the meeting" : null,
                p is null ? "good" : tone),
            new(Out, "Not chosen", p is null ? null : "Take off the meeting", "muted"),
        };
        IReadOnlyList<DsPick.Group> groups = [new(null, options)];

        builder.OpenComponent<DsPick>(112);
        builder.AddComponentParameter(113, "Groups", groups);
        // The pick shows "in" for anyone on the roster, whatever their state. The state word
        // appears as the label of the "in" option.
        builder.AddComponentParameter(114, "Value", p is null ? Out : In);
        builder.AddComponentParameter(115, "Title", "Whether " + name + " is in the meeting");
        builder.AddComponentParameter(116, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => SetAsync(userId, name, p is not null, v == In)));
        builder.CloseComponent();
    };

    // A one-at-a-time answer to the pick — a person on or off
    // the meeting.
    private Task SetAsync(int userId, string name, bool was, bool now)
    {
        // Picking the value already held sends nothing. Adding someone already in, or taking out
        // someone already out, is a no-op.
        if (was == now) return Task.CompletedTask;

        // The person is taken out of the found list before the write, so they are not shown both
        // as found and as chosen once the roster comes back.
        if (now) _found = _found.Where(u => u.Id != userId).ToList();
        return now
            ? Apply(() => MeetingsApi.SetMeetingPeopleAsync(Api, Meeting.Id, new() { AddUserIds = [userId] }),
                d => d.Count == 0 ? $"{name} was already chosen." : $"{name} added.")
            : Apply(() => MeetingsApi.SetMeetingPeopleAsync(Api, Meeting.Id, new() { RemoveUserIds = [userId] }),
                _ => $"{name} taken off the meeting.");
    }

    // Adds every person of a team or an office.
    private Task AddGroupAsync(PeopleGroup g) => Apply(
        () => MeetingsApi.SetMeetingPeopleAsync(Api, Meeting.Id, g.IsOffice
            ? new() { AddOfficeIds = [g.Id] }
            : new() { AddTeamIds = [g.Id] }),
        d => d.Count == 0
            ? "Nobody was added. The meeting takes only the staff you can see on the roster."
            : d.Count == 1
                ? "1 person added."
                : $"{d.Count} people added.");

    // Puts the clear people on the roster for the meeting.
    private Task PlaceAsync() => Apply(
        () => MeetingsApi.PlaceMeetingClearAsync(Api, Meeting.Id),
        d => d.Count == 1 ? "1 person put on the roster for the meeting." : $"{d.Count} people put on the roster for the meeting.");

    // Runs a write, takes the roster it returns, and says what
    // it did or what went wrong.
    private async Task Apply(Func<Task<MeetingRosterResultDto>> write, Func<MeetingRosterResultDto, string> said)
    {
        _problem = null;
        _action = null;
        _busy = true;
        try
        {
            // The write returns the whole roster, which replaces the one held, even when it also
            // names a problem. The screen then shows the server's view and not a guess.
            var done = await write();
            _roster = done.Roster;
            if (done.Problem is { } problem)
            {
                _problem = problem;
            }
            else
            {
                _action = said(done) + (done.LeftOut.Count > 0
                    ? " Left out: " + MeetingRosterRules.LeftOutWords(done.LeftOut)
                    : "");
            }

            // The page behind is told after both success and a reported problem, because the
            // roster may have changed either way. It is not told when the write threw.
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            // Busy is cleared whatever happens, so the buttons and picks never stay locked after a
            // failure.
            _busy = false;
        }
    }

    // Searching for somebody to add — nothing until two
    // letters, and only the staff.
    private CancellationTokenSource? _searching;

    private async Task SearchAsync(string value)
    {
        _q = value;
        _searching?.Cancel();
        // Clearing the search also empties the found list, so a short or cleared query never
        // leaves stale "Not chosen" lines. The search runs only where someone may choose and the
        // meeting is still open, and only from two letters typed, after trimming.
        if (_roster?.CanChoose != true || Meeting.Status == MeetingStatus.Completed || _q.Trim().Length < 2)
        {
            _found = new();
            return;
        }

        // Each keystroke cancels the one before it. The new source is kept so the next call can
        // cancel this wait or this read.
        var cts = _searching = new();
        try
        {
            // Waits out typing, and gives up if the next key
            // arrives first.
            await Task.Delay(250, cts.Token);
            var page = await Api.GetUsersAsync([UserType.RaldalioStaff], isActive: true, search: _q.Trim(), page: 1, pageSize: 8);
            // A read that finished after a newer key was pressed is dropped, so an older answer
            // never overwrites a newer one.
            if (cts.IsCancellationRequested) return;

            // The people already chosen are shown above, so they
            // are left out of what the search found.
            _found = page.Items.Where(u => _roster?.People.All(p => p.UserId != u.Id) != false).ToList();
            StateHasChanged();
        }
        catch (OperationCanceledException)
        {
            // Typed over — the next search takes its place.
        }
        catch (Exception ex)
        {
            // A failed search leaves the last found list in place and says why in the error line.
            _problem = "The search did not run: " + ex.ToClause();
        }
    }

    private sealed record PeopleGroup(string Key, string Name, bool IsOffice, int Id, IReadOnlyList<Member> Members);

    private sealed record Member(int UserId, string Name, string? Position);
}
