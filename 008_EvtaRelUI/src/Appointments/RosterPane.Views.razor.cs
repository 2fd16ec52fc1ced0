using System.Collections;
using System.Runtime.CompilerServices;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The roster for one person, one client, or the whole team, shown by day, week, or month.
/// </summary>
public partial class RosterPane : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Opens a saved view: its people and its name, loaded afresh.
    /// </summary>
    private async Task UseViewAsync(string name)
    {
        // An unknown name leaves the board as it was.
        var view = RosterPicks.Find(_picks, name);
        if (view is null)
            return;
        _picking = false;
        // A separate list, so the people shown stay apart from the saved view itself.
        var people = view.People.ToList();
        var title = view.Name;
        (_wanted, _title) = (people, title);
        // A chosen view replaces whatever came from the last session.
        _fromLast = false;
        // Focus and picked shifts belonged to the old people, so they are cleared before loading.
        _focus = null;
        _picked = [];
        // Both flags ask the next render to reopen and remeasure, because the rows change.
        _openPending = _measurePending = true;
        await LoadAsync();
        // This runs only after the load, once the new people are in place.
        await KeepLastAsync();
    }

    /// <summary>Saves the people under the given name; the error is shown where the save was made.</summary>
    private async Task<string?> SaveViewAsync(string name, IReadOnlyList<int> people)
    {
        await (_picksRead ??= ReadPicksAsync());
        // A rejected name or list returns its reason here, and nothing is sent to the server.
        var mistake = RosterPicks.CannotSave(_picks, name, people);
        if (mistake is not null)
            return mistake;
        var error = await StoreAsync(RosterPicks.Save(_picks, name, people));
        // The views have changed whether the store worked or not, so the pane redraws either way.
        StateHasChanged();
        return error;
    }

    /// <summary>Removes a saved team.</summary>
    private async Task<string?> DropViewAsync(string name)
    {
        await (_picksRead ??= ReadPicksAsync());
        var error = await StoreAsync(RosterPicks.Drop(_picks, name));
        StateHasChanged();
        return error;
    }

    /// <summary>Stores a new set of saved views, putting the old ones back if the server refuses them.</summary>
    private async Task<string?> StoreAsync(RosterPicksDto next)
    {
        // The first read of the saved views is started once and shared, so a save never goes ahead
        // over a list that has not loaded yet.
        await (_picksRead ??= ReadPicksAsync());
        // The current views are held here so they can be put back if the server turns the change
        // down.
        var before = _picks;
        // The new views show at once, before the server has answered.
        _picks = next;
        try
        {
            // What the server sends back replaces the local guess, so the board keeps the stored
            // version.
            _picks = await Api.SetRosterPicksAsync(next);
            return null;
        }
        catch (Exception ex)
        {
            // On failure the old views return, and the message goes back to the place where the
            // change was made.
            _picks = before;
            return ex.ToUserMessage();
        }
    }

    /// <summary>
    /// The date only, so comparisons by day ignore the time.
    /// </summary>
    private DateTime Today => Centre.Now.Date;

    private int Me => Centre.Viewer.UserId;

    /// <summary>The person or client opened, else the worker themselves.</summary>
    private int Person => ClientId ?? PersonId ?? Me;

    /// <summary>True when the roster opened is a client's.</summary>
    private bool IsClientRoster => ClientId is not null;

    /// <summary>True while the timeline or the team lanes are zoomed away from their fit.</summary>
    private bool IsZoomed => _zoomQp is not null || _hourPx is not null;

    /// <summary>Reads the shown stretch of the roster.</summary>
    private Task LoadAsync() => OnViewChangedAsync();

    /// <summary>Whose, by settling what was asked for: the whole team, a person's shifts, or a client's care.</summary>
    private ShellWhose Whose => Team ? ShellWhose.Team : IsClientRoster ? ShellWhose.Client : Person == Me ? ShellWhose.Mine : ShellWhose.Person;

    /// <summary>
    /// Identifies what this pane is showing: the team, a person, or a client.
    /// </summary>
    private string SubjectKey => $"{Team}|{PersonId}|{ClientId}";

    /// <summary>The people the board shows on the team's view; none elsewhere.</summary>
    private IReadOnlyList<ApptPersonDto> OnView => Whose == ShellWhose.Team ? _people! : [];

    /// <summary>The range shown, as this kind of roster allows it.</summary>
    private RosterView.Range Range => ShellViews.Range(_range, Whose);

    /// <summary>True on the team's week sheet.</summary>
    private bool TeamWeek => Whose == ShellWhose.Team && _teamView == TeamView.Week && Range != RosterView.Range.Month;

    /// <summary>
    /// The calendar, like the week sheet, gives way on a month range.
    /// </summary>
    private bool TeamCalendar => Whose == ShellWhose.Team && _teamView == TeamView.Calendar && Range != RosterView.Range.Month;

    /// <summary>The calendar's plans, cancellations held back as on the sheet.</summary>
    private IReadOnlyList<LayoutVisit> CalendarVisits => [.. VisitsOnView.Where(v => !v.IsCannotCome)];

    /// <summary>The board's context, set for the calendar's side with every card shown.</summary>
    private RosterContext CalendarContext => _ctx with { Side = RosterSide.ClientView, EveryCard = true };

    /// <summary>At least 900 pixels on week and month, which grow to show every shift.</summary>
    private double CalendarPx => Range == RosterView.Range.Day ? _scrollPx : Math.Max(_scrollPx, 900);

    /// <summary>Creates from the calendar without any picked people.</summary>
    private Task CalendarCreateAsync(RosterCreateRequest r) => CreateAsync(r with { People = [] });

    /// <summary>
    /// How the window zooms this, and which dial turns it.
    /// </summary>
    private ShellZoom ZoomKind => ShellViews.Zoom(Whose, Range, _teamView);

    /// <summary>Whether the cell's width would carry the zoom.</summary>
    private bool ByWidth => Whose != ShellWhose.Team;

    /// <summary>
    /// The width behind zooming. A team grid fills on its own, so it gives none.
    /// </summary>
    private double WidthPx => ByWidth ? _scrollPx : 0;

    /// <summary>
    /// Where the cell width carries the zoom, the width decides how many days fit.
    /// </summary>
    private IReadOnlyList<DateTime> Shown => ShellWindow.Shown(Range, _anchor, _scrollPx, ByWidth);

    /// <summary>
    /// Whether zooming has reached fine detail: on the team grid by its hour width,
    /// elsewhere by the quarter's.
    /// </summary>
    private bool Fine => ZoomKind == ShellZoom.Team
        ? RosterTeamLayout.IsFine(RosterTeamLayout.HourPx(_scrollPx, _hourPx))
        : RosterGeometry.IsFine(_ctx.QuarterPx);

    /// <summary>The views this roster offers to the viewer.</summary>
    private IReadOnlyList<string> AvailableViews => ShellViews.For(Whose, Centre.Viewer.IsRostered, Centre.Viewer.CanReview, Centre.Viewer.IsLeader);

    /// <summary>
    /// The view the board leads with, falling back to the roster when the chosen one is not offered.
    /// </summary>
    private string View => _view is { } v && AvailableViews.Contains(v) ? v : "roster";

    /// <summary>The board's layout as this kind of roster allows it.</summary>
    private string Layout => ShellViews.Layout(Whose, _layout);

    /// <summary>True over a person's roster the manager reviews; their visits then show their on-call record.</summary>
    private bool ReviewsPerson => Whose is ShellWhose.Person or ShellWhose.Client && Centre.Viewer.CanReview;

    /// <summary>
    /// Both the viewer's right and what the current view and layout allow are needed.
    /// </summary>
    private bool CanCreate => (Centre.Viewer.CanChange || OwnBooksHere) && ShellViews.MenuBooks(View, Layout);

    /// <summary>The menu's button opens the window to add a shift for whoever it is showing.</summary>
    public Task NewShiftAsync() => SlideAsync(RosterSlides.AddShift(Centre.Now, _anchor,
        Whose is ShellWhose.Mine or ShellWhose.Person ? Person : null,
        IsClientRoster ? Person : null));

    /// <summary>Whether the viewer may type availability.</summary>
    private bool CanAvailability => Centre.Viewer.CanChange;

    /// <summary>Availability to tell belongs to one person's window; the whole-team grid has no such seat.</summary>
    private bool AvailabilityTool => CanAvailability && Whose != ShellWhose.Team && (Locked || Whose != ShellWhose.Mine);

    /// <summary>Picking people to build a view is managing the roster, and not a client's.</summary>
    private bool CanPick => Centre.Viewer.CanChange && !IsClientRoster;

    /// <summary>Spare hours are shown to reviewers, on a person's roster or the team's view.</summary>
    private bool SpareShown => Centre.Viewer.CanReview && Range != RosterView.Range.Month && (Whose == ShellWhose.Person || (Whose == ShellWhose.Team && _teamView == TeamView.Team));

    /// <summary>The team's active staff, else the one person asked about.</summary>
    private List<int> SparePeople => Whose == ShellWhose.Team ? OnView.Where(p => !p.IsClient && !p.Inert && !p.SharesRoster).Select(p => p.Id).ToList() : [Person];

    /// <summary>
    /// Cars show only once at least one has loaded.
    /// </summary>
    private bool CarsShown => ShellViews.ShowsPoolCars(Centre.Viewer.CanSeePoolCars, Whose, Range) && _cars is { Cars.Count: > 0 };

    /// <summary>The keys of the picked shifts.</summary>
    private IReadOnlySet<string> PickedKeys => _picked.Select(c => c.Key).ToHashSet(StringComparer.Ordinal);

    /// <summary>The picked person a team grid opens on, and stays on as the week shifts, so sideways, swipe, and period steps keep them.</summary>
    private int? FocusId => Focusable.FirstOrDefault(p => p.Id == _focus && !p.Inert && !p.SharesRoster)?.Id
        ?? OnView.FirstOrDefault(p => !p.Inert && !p.SharesRoster)?.Id;

    /// <summary>The window is opened for one person; the team's opens on one of its own.</summary>
    private ApptPersonDto? PanelPerson => Whose == ShellWhose.Team
        ? Focusable.FirstOrDefault(p => p.Id == FocusId)
        : PersonRow;

    /// <summary>Everyone the board can open: the people going out, plus the clients the sheet lists below them.</summary>
    private IEnumerable<ApptPersonDto> Focusable => TeamWeek && _sheetClients
        ? OnView.Concat(SheetClients)
        : OnView;

    /// <summary>True once the window is pinned alongside the board.</summary>
    private bool PanelWide => _panelWide;
    /// <summary>
    /// This is null until the roster loads or when the person is not in it.
    /// </summary>
    private ApptPersonDto? PersonRow => _roster?.People.FirstOrDefault(p => p.Id == Person);
    /// <summary>The worker under the roster's head. Another person's come from the review options, else from the roster; your own is already known.</summary>
    private string? PersonName => Person == Me ? Centre.Viewer.Name : _workers?.Workers.FirstOrDefault(w => w.Id == Person)?.Name ?? PersonRow?.Name ?? "";

    /// <summary>Where the review's jump links are drawn, filled in by the review page.</summary>
    private RenderFragment ReviewJumps => b =>
    {
        // The sequence numbers are fixed, as the renderer expects for this fragment.
        b.OpenComponent<Microsoft.AspNetCore.Components.Sections.SectionOutlet>(0);
        b.AddAttribute(1, "SectionId", _reviewNav);
        b.CloseComponent();
    };

    private IReadOnlyList<RosterViewStrip.ViewTab> TeamViewTabs =>
    [
        new(nameof(TeamView.Week), ShellViews.Label(TeamView.Week), CountOf("roster"), ShellViews.Tip(TeamView.Week)),
        new(nameof(TeamView.Calendar), ShellViews.Label(TeamView.Calendar), CountOf("roster"), ShellViews.Tip(TeamView.Calendar)),
        new(nameof(TeamView.Team), ShellViews.Label(TeamView.Team), OnView.Count.ToString(RosterView.En), ShellViews.Tip(TeamView.Team)),
    ];

    /// <summary>Switches the team's view and reloads the board.</summary>
    private Task SetTeamViewAsync(string key)
    {
        // An unknown key throws, so keys must be TeamView names, as the tabs give them.
        var next = Enum.Parse<TeamView>(key);
        // Choosing the current view again does not reload.
        if (next == _teamView)
            return Task.CompletedTask;
        _teamView = next;
        _openPending = _measurePending = true;
        return LoadAsync();
    }

    /// <summary>What this roster can sort by, named the way the people to pick from are.</summary>
    private IReadOnlyList<RosterViewStrip.ViewTab> ViewTabs => [.. AvailableViews.Select(v => new RosterViewStrip.ViewTab(
        v,
        ShellViews.Label(v),
        CountOf(v),
        v == "variance" ? ShellViews.Tip(v, IsClientRoster) : null))];

    /// <summary>The number a switcher shows beside a view, where there is one to show.</summary>
    private string? CountOf(string view) => view == "variance" ? _summary?.ToCheck.ToString(RosterView.En) : null;

    /// <summary>The board's visits: on a team's board only the open ones and those of the staff or clients shown.</summary>
    private IEnumerable<LayoutVisit> VisitsOnView
    {
        get
        {
            // Only the team board filters; a single roster shows every visit it loaded.
            if (Whose != ShellWhose.Team)
                return _visits!;
            var staff = OnView.Where(p => !p.IsClient).Select(p => p.Id).ToHashSet();
            var clients = OnView.Where(p => p.IsClient).Select(p => p.Id).ToHashSet();
            // Open visits with no worker always stay. The rest stay if their worker is shown staff
            // or any of their clients is shown. For example, a visit for worker 7 with client 30
            // stays when 30 is listed, even if 7 is not.
            return _visits!.Where(v => v.WorkerId is not int w || staff.Contains(w) || v.Clients.Any(c => clients.Contains(c.Id)));
        }
    }

    /// <summary>The line under the title: whose shifts, or the team's count of staff and open shifts.</summary>
    private string MetaLine()
    {
        if (Whose != ShellWhose.Team)
            return Person == Me ? "Your shifts, past and coming" : $"{PersonName}'s shifts, past and coming";
        var days = Shown;
        // Open means no worker, not a cancellation, and starting on one of the days shown.
        var open = _visits!.Count(v => v.WorkerId == null && v.Phase != VisitPhase.CannotCome && days.Contains(v.Start.Date));
        var people = OnView.Count(p => !p.IsClient);
        var span = Range == RosterView.Range.Day ? "on this day" : Range == RosterView.Range.Week ? "this week" : "this month";
        // For example: "Night team · 5 staff · 1 open shift this week".
        return $"{_title} · {people} staff · {open} open {(open == 1 ? "shift" : "shifts")} {span}";
    }

    /// <summary>Every shift in the days the board is showing, as a spreadsheet.</summary>
    private Task<byte[]> RosterExcelAsync()
    {
        // A set, because every card's date is looked up in it.
        var days = Shown.ToHashSet();
        // Cancellation records are left out. With no roster loaded, the sheet is empty but still
        // built.
        var cards = _roster is { } r
            ? r.Shifts.Where(s => s.CannotComeOf == null).Select(s => RosterView.CardOf(s, _kinds!, Centre.Now, r.Absences))
                .Where(c => days.Contains(c.Start.Date)).ToList()
            : new List<RosterView.Card>();
        // The week sheet lists its own people, which may differ from the board's.
        var shown = (TeamWeek ? SheetPeople : OnView).Select(p => p.Id).ToHashSet();
        // On the team view, assigned shifts on the week sheet match by client when the sheet lists
        // clients, and by worker otherwise. Elsewhere on the team view either match counts.
        // Unassigned shifts stay unless they are only proposed.
        IEnumerable<RosterView.Card> shift = Whose == ShellWhose.Team
            ? cards.Where(c => c.Shift.WorkerId is int w
                ? (TeamWeek
                    ? _sheetClients ? c.Shift.Clients.Any(v => shown.Contains(v.ClientId)) : shown.Contains(w)
                    : shown.Contains(w) || c.Shift.Clients.Any(v => shown.Contains(v.ClientId)))
                : c.Shift.State != ShiftState.Proposed)
            : RosterCards.OfPerson(cards, Person, IsClientRoster);
        var what = $"Roster · {RosterWhose} · {Words.Label}";
        var how = Whose == ShellWhose.Team
            ? "The shown people's shifts and the open shifts, oldest first"
            : "Every shift on this roster, oldest first";
        // The sheet is built at once, so the task is already complete.
        return Task.FromResult(XlsxSheet.Build(what, how, "Roster", RosterExport.Columns(Centre.Now), RosterExport.InOrder(shift)));
    }

    /// <summary>
    /// An empty or missing name falls back to the viewer's own heading.
    /// </summary>
    private string RosterWhose => Whose == ShellWhose.Team
        ? _title!
        : PersonName is { Length: > 0 } n ? n : "My schedule";

    /// <summary>Prefilled on the creation screen: the viewer's own team, else the first there is.</summary>
    private int? HomeTeamId => Centre.Viewer.HomeTeamId ?? Centre.Teams.FirstOrDefault()?.Id;
}
