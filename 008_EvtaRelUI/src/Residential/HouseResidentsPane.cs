/*
 * Shows one of four grids for a single house, picked by the Pane parameter: rooms, absences, or
 * residents, where the residents grid swaps between current and former through a private flag.
 * Each grid gets a column set, rows from House, a row key, a starting sort and a row-click
 * callback. The callback passes a kind and an id to the owner through OnOpen and never navigates
 * itself. Names in person cells are buttons that go straight to a profile. Column lists and
 * toggles are rebuilt on every render from House and the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>The residents who live in one House, its rooms and its absences,
/// each pane as one DsDataGrid. A row opens through OnOpen (the owner keeps the
/// navigation); a name opens the person's profile.</summary>
public class HouseResidentsPane : ComponentBase
{
    /// <summary>
    /// Read on every render with no null check: the chosen pane reads Rooms, Absences, Residents or
    /// Former, and Former.Count is also read while building the residents grid, so these lists must
    /// be set.
    /// </summary>
    [Parameter, EditorRequired] public HouseDto House { get; set; }
    /// <summary>
    /// Only the exact, case-sensitive values "Rooms" and "Absences" are matched; any other value,
    /// null included, shows the residents grid.
    /// </summary>
    [Parameter] public string Pane { get; set; }
    /// <summary>
    /// Receives a pair such as ("room", 12); the kinds sent are "room", "absence", "resident" and
    /// "former". Resident and former rows send their PlacementId, not the person's ClientId.
    /// </summary>
    [Parameter] public EventCallback<(string Kind, int Id)> OnOpen { get; set; }

    /// <summary>
    /// Used only by the name buttons in Person, which navigate directly instead of going through
    /// OnOpen.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; }

    /// <summary>
    /// False shows current residents, true shows former ones. Only the two LifecycleTabs callbacks
    /// assign it; an EventCallback made with this as receiver makes the component render again
    /// afterwards, so setting the field swaps the grid. Nothing resets it when Pane or House
    /// changes.
    /// </summary>
    private bool _former;

    /// <summary>
    /// Every grid uses its own range of sequence numbers (0–9, 10–20, 21–32, 33–44) and its own
    /// SetKey value. This keeps each pane a separate frame, so switching panes replaces the grid
    /// instead of patching one of another row type.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __b)
    {
        switch (Pane)
        {
            case "Rooms":
                // The rooms grid sets no Toolbar and turns search off, unlike the other three
                // grids.
                __b.OpenComponent<DsDataGrid<RoomRowDto>>(0);
                __b.AddComponentParameter(1, "StateKey", "residential.rooms");
                // Room state is toned "warn" for Vacated, "ok" for Occupied, and untoned
                // otherwise. The occupant cell shows "A resident" when no name is given but the
                // room is Held, otherwise "None". A name with an OccupantId becomes a profile
                // link; a name alone is plain text. Both show the stay length from OccupantEntry
                // to House.Today when an entry date exists.
                __b.AddComponentParameter(2, "Columns", _roomColumns);
                __b.AddComponentParameter(3, "Rows", House.Rooms);
                __b.AddComponentParameter(4, "RowKey", (Func<RoomRowDto, object>)(r => r.Id));
                // The sort key must equal a column Key in the list passed as Columns; "label" is
                // the room name column.
                __b.AddComponentParameter(5, "InitialSort", new GridSort("label", false));
                // The lambda returns OnOpen's task, so the grid can await the owner's handler.
                __b.AddComponentParameter(6, "OnRowClick",
                    EventCallback.Factory.Create<RoomRowDto>(this, r => OnOpen.InvokeAsync(("room", r.Id))));
                __b.AddComponentParameter(7, "Searchable", false);
                __b.AddComponentParameter(8, "CountNoun", new GridCountNoun("room", "rooms"));
                __b.AddComponentParameter(9, "EmptyTitle", "No rooms recorded for this house");
                __b.SetKey("rs.rooms");
                __b.CloseComponent();
                break;

            case "Absences":
                __b.OpenComponent<DsDataGrid<AbsenceRowDto>>(10);
                __b.AddComponentParameter(11, "StateKey", "residential.absences");
                __b.AddComponentParameter(12, "Toolbar", GridToolbar.Full);
                // The From column sorts on the yyyy-MM-dd date with StartTime appended, so a start
                // time breaks ties on the same day. A missing return sorts as "9999", which
                // follows any four-digit year below 9000. State is toned "warn" when Overdue,
                // "accent" when Active, and "muted" otherwise. Missing notes read "Not shown" when
                // ReasonHidden is set and "None" otherwise. The recorder's date is RecordedAt
                // converted to the local time of the running process.
                __b.AddComponentParameter(13, "Columns", _absenceColumns);
                __b.AddComponentParameter(14, "Rows", House.Absences);
                __b.AddComponentParameter(15, "RowKey", (Func<AbsenceRowDto, object>)(r => r.Id));
                // Starts on the From column; "from" matches that column's Key.
                __b.AddComponentParameter(16, "InitialSort", new GridSort("from", true));
                __b.AddComponentParameter(17, "OnRowClick",
                    EventCallback.Factory.Create<AbsenceRowDto>(this, r => OnOpen.InvokeAsync(("absence", r.Id))));
                __b.AddComponentParameter(18, "SearchPlaceholder", "Search absences");
                __b.AddComponentParameter(19, "CountNoun", new GridCountNoun("absence", "absences"));
                __b.AddComponentParameter(20, "EmptyTitle", "No absences recorded");
                __b.SetKey("rs.absences");
                __b.CloseComponent();
                break;

            // Covers "Residents" and every unmatched or null Pane value.
            default:
                // The former grid is reached only through the Former toggle, which sets _former.
                if (_former)
                {
                    __b.OpenComponent<DsDataGrid<FormerResidentDto>>(21);
                    __b.AddComponentParameter(22, "StateKey", "residential.former");
                    __b.AddComponentParameter(23, "Toolbar", GridToolbar.Full);
                    // The name subline reads "Was in" plus RoomAtExit, and is left out when that
                    // is null. A null EndReason shows and filters as "Not recorded", so all such
                    // rows group together. Entry and Exit sort through Sortable, not their
                    // displayed day text.
                    __b.AddComponentParameter(24, "Columns", _formerColumns);
                    __b.AddComponentParameter(25, "Rows", House.Former);
                    // Keyed by placement, so one person who left twice gets two rows.
                    __b.AddComponentParameter(26, "RowKey", (Func<FormerResidentDto, object>)(r => r.PlacementId));
                    __b.AddComponentParameter(27, "InitialSort", new GridSort("exit", true));
                    __b.AddComponentParameter(28, "OnRowClick",
                        EventCallback.Factory.Create<FormerResidentDto>(this, r => OnOpen.InvokeAsync(("former", r.PlacementId))));
                    __b.AddComponentParameter(29, "SearchPlaceholder", "Search former residents");
                    // Always passed here, so a user in the former view can always switch back to
                    // Current.
                    __b.AddComponentParameter(30, "BarLifecycle", LifecycleTabs);
                    __b.AddComponentParameter(31, "CountNoun", new GridCountNoun("former resident", "former residents"));
                    __b.AddComponentParameter(32, "EmptyTitle", "No former residents");
                    __b.SetKey("rs.former");
                    __b.CloseComponent();
                }
                else
                {
                    __b.OpenComponent<DsDataGrid<ResidentRowDto>>(33);
                    __b.AddComponentParameter(34, "StateKey", "residential.residents");
                    __b.AddComponentParameter(35, "Toolbar", GridToolbar.Full);
                    // Stay sorts by entry date; a PendingEntry row shows "Entry" plus the date in
                    // accent, and other rows show "Since". Hours sort as fixed-width text, so 37.5
                    // becomes "0037.50" and compares in numeric order with other values up to
                    // 9999.99; an unset figure becomes "-0001.00". A missing planned exit sorts as
                    // "9999". The checklist column sorts on the count of done items, a number
                    // rather than text.
                    __b.AddComponentParameter(36, "Columns", _residentColumns);
                    __b.AddComponentParameter(37, "Rows", House.Residents);
                    // PlacementId is the row key here; the profile link inside the row uses
                    // ClientId instead.
                    __b.AddComponentParameter(38, "RowKey", (Func<ResidentRowDto, object>)(r => r.PlacementId));
                    __b.AddComponentParameter(39, "InitialSort", new GridSort("name", false));
                    __b.AddComponentParameter(40, "OnRowClick",
                        EventCallback.Factory.Create<ResidentRowDto>(this, r => OnOpen.InvokeAsync(("resident", r.PlacementId))));
                    __b.AddComponentParameter(41, "SearchPlaceholder", "Search residents");
                    // The Current/Former bar appears only when House.Former has at least one
                    // entry; with nobody moved on, the grid shows no bar.
                    __b.AddComponentParameter(42, "BarLifecycle", House.Former.Count > 0 ? LifecycleTabs : null);
                    __b.AddComponentParameter(43, "CountNoun", new GridCountNoun("resident", "residents"));
                    __b.AddComponentParameter(44, "EmptyTitle", "Nobody lives here yet");
                    // Each of the four grids has its own key, so the residents and former grids,
                    // sharing one case, are never reused for each other.
                    __b.SetKey("rs.residents");
                    __b.CloseComponent();
                }
                break;
        }
    }

    /// <summary>Current residents or Former Residents: one list, two lifecycle
    /// values. The bar is the grid's own, taken away when nobody has moved on.</summary>
    private IReadOnlyList<GridToggle> LifecycleTabs => new[]
    {
        new GridToggle("Current", !_former, EventCallback.Factory.Create(this, () => _former = false),
            House.Residents.Count),
        new GridToggle("Former", _former, EventCallback.Factory.Create(this, () => _former = true),
            House.Former.Count),
    };

    /// <summary>
    /// Passes through to ResidentialCentre.Two; the tone values used in this class are "accent",
    /// "warn", "ok", "muted" or null.
    /// </summary>
    private static RenderFragment Two(string top, string sub, string tone = null)
        => ResidentialCentre.Two(top, sub, tone);

    /// <summary>
    /// Grey single-line text for empty cells, such as "None", "Here" or "Not set".
    /// </summary>
    private static RenderFragment Muted(string text) => ResidentialCentre.Muted(text);

    /// <summary>A real date, not its rendered form, for the columns whose word is
    /// not their order ("4 Sep 2026" sorts as text before "5 Apr 2026").</summary>
    private static string Sortable(DateTime d)
        => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns a fragment: an outer span holding a name button and an optional subline span. Its
    /// sequence numbers 0–11 count only within this fragment. personId is whatever the caller
    /// passes: ClientId for residents, former residents and absences, OccupantId for rooms.
    /// </summary>
    private RenderFragment Person(string name, string sub, int personId) => __b =>
    {
        __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "rs-two");
        __b.OpenElement(2, "button"); __b.AddAttribute(3, "type", "button");
        __b.AddAttribute(4, "class", "rs-link rs-left rs-person");
        // The tooltip is built from the display name, for example "Open Sam's profile".
        __b.AddAttribute(5, "title", "Open " + name + "'s profile");
        // Goes to the route HouseFlows.ProfileRoute builds for this id, not through OnOpen.
        __b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => Nav.NavigateTo(HouseFlows.ProfileRoute(personId))));
        // Keeps the click from bubbling to ancestor elements, so pressing a name does not also
        // trigger the row's own click handler.
        __b.AddEventStopPropagationAttribute(7, "onclick", true);
        __b.AddContent(8, name);
        __b.CloseElement();
        // A null or empty subline leaves out the second span entirely, as happens for absence rows
        // and for former residents with no room at exit.
        if (!string.IsNullOrEmpty(sub)) { __b.OpenElement(9, "span"); __b.AddAttribute(10, "class", "rs-two-s"); __b.AddContent(11, sub); __b.CloseElement(); }
        // Closes the outer span opened at the start of the fragment, after the button and the
        // optional subline.
        __b.CloseElement();
    };

    // Residents: who, since when, whether away, whose staff, which hours (own pool
    // or the site's), planned exit, whether the move-in checklist is done, and the
    // phone.
    private IReadOnlyList<GridColumn<ResidentRowDto>> _residentColumns => new GridColumn<ResidentRowDto>[]
    {
        new() { Key = "name", Label = "Resident", Width = "minmax(190px,1.2fr)", Noun = "resident", Groupable = false,
                Value = r => r.Name, Sub = r => r.Room ?? "No room assigned",
                Render = r => Person(r.Name, r.Room ?? "No room assigned", r.ClientId) },
        new() { Key = "stay", Label = "Stay", Width = "minmax(140px,0.7fr)", Noun = "stay", Groupable = false,
                Value = r => ResidentialCentreRules.Stay(r, House.Today),
                SortValue = r => Sortable(r.EntryDate), SortLabels = ("longest first", "newest first"),
                Render = r => r.State == PlacementState.PendingEntry
                    ? Two(ResidentialCentreRules.Stay(r, House.Today), "Entry " + ResidentialCentreRules.Day(r.EntryDate), "accent")
                    : Two(ResidentialCentreRules.Stay(r, House.Today), "Since " + ResidentialCentreRules.Day(r.EntryDate)) },
        new() { Key = "away", FilterSection = "Status", Label = "Away now", Width = "minmax(150px,0.8fr)", Filter = true, Groupable = true,
                Noun = "away", Value = r => r.AwayNow ? "Away" : "Here",
                Render = r => r.AwayNow
                    ? Two("Away", r.AwayReason + (r.AwaySince is { } since ? " · since " + ResidentialCentreRules.Short(since) : ""), "warn")
                    : Muted("Here") },
        new() { Key = "staff", FilterSection = "Status", Label = "Staff", Width = "minmax(170px,0.9fr)", Filter = true, Groupable = true,
                Noun = "staff", Value = r => r.OwnStaff == null ? "Shared" : "Own staff",
                Render = r => r.OwnStaff is { } s ? Two("Own staff", Raldalio.Core.Houses.HouseStaffingRules.Short(s.DayAwake, s.NightAwake, s.NightAsleep)) : Muted("Shared") },
        new() { Key = "hours", Label = "Hours a week", Width = "minmax(130px,0.6fr)", Noun = "hours",
                Groupable = false,
                Value = r => r.Hours is { HoursPerWeek: { } h } ? HourPoolRules.Figure(h) + "h" : "Not set",
                SortValue = r => (r.Hours?.HoursPerWeek ?? -1m).ToString("0000.00", System.Globalization.CultureInfo.InvariantCulture),
                SortLabels = ("fewest first", "most first"),
                Render = r => r.Hours is not { HoursPerWeek: { } h }
                    ? Muted("Not set")
                    : Two(HourPoolRules.Figure(h) + "h", r.OwnStaff is { } s ? "Own pool, " + HourPoolRules.Ratio(s.DayAwake) : "Site's pool") },
        new() { Key = "exit", Label = "Planned exit", Width = "minmax(130px,0.6fr)", Noun = "planned exit",
                Groupable = false,
                Value = r => r.ExitDate is { } d ? ResidentialCentreRules.Day(d) : "None",
                SortValue = r => r.ExitDate is { } d ? Sortable(d) : "9999",
                Render = r => r.ExitDate is { } d ? Two(ResidentialCentreRules.Day(d), "Current until then") : Muted("None") },
        new() { Key = "check", FilterSection = "What", Label = "Move-in checklist", Width = "minmax(140px,0.7fr)", Filter = true, Noun = "checklist", Groupable = false,
                Value = r => ResidentialCentreRules.ChecklistOutstanding(r) ? "To do" : "Done",
                SortValue = r => r.Checklist.Count(c => c.Done),
                SortLabels = ("least done first", "most done first"),
                Render = r => ResidentialCentreRules.ChecklistOutstanding(r)
                    ? Two(ResidentialCentreRules.ChecklistWord(r), r.Checklist.Count(c => !c.Done) + " to do", "warn")
                    : Two("Done", null) },
        new() { Key = "phone", Label = "Phone", Width = "minmax(120px,0.6fr)", Mono = true, Noun = "phone", Groupable = false,
                Value = r => r.Phone ?? "",
                Render = r => r.Phone is { } p ? Two(p, null) : Muted("Not recorded") },
        GridColumn<ResidentRowDto>.RecordId(r => r.PlacementId),
    };

    // Former residents: who, their dates, and why they left.
    private IReadOnlyList<GridColumn<FormerResidentDto>> _formerColumns => new GridColumn<FormerResidentDto>[]
    {
        new() { Key = "name", Label = "Former resident", Width = "minmax(190px,1.2fr)", Noun = "resident", Groupable = false,
                Value = r => r.Name,
                Render = r => Person(r.Name, r.RoomAtExit is { } room ? "Was in " + room : null, r.ClientId) },
        new() { Key = "entry", Label = "Entry", Width = "minmax(120px,0.6fr)", Noun = "entry", Groupable = false,
                Value = r => ResidentialCentreRules.Day(r.EntryDate), SortValue = r => Sortable(r.EntryDate) },
        new() { Key = "exit", Label = "Exit", Width = "minmax(120px,0.6fr)", Noun = "exit", Groupable = false,
                Value = r => ResidentialCentreRules.Day(r.ExitDate), SortValue = r => Sortable(r.ExitDate) },
        new() { Key = "reason", FilterSection = "Status", Label = "End reason", Width = "minmax(200px,1fr)", Filter = true, Groupable = true,
                Tone = "muted", Noun = "end reason", Value = r => r.EndReason ?? "Not recorded" },
        GridColumn<FormerResidentDto>.RecordId(r => r.PlacementId),
    };

    // Rooms: name, state, occupant, notes and accessibility.
    private IReadOnlyList<GridColumn<RoomRowDto>> _roomColumns => new GridColumn<RoomRowDto>[]
    {
        new() { Key = "label", Label = "Room", Width = "minmax(130px,0.7fr)", Noun = "room", Groupable = false, Value = r => r.Label },
        new() { Key = "state", FilterSection = "Status", Label = "State", Width = "minmax(120px,0.6fr)", Filter = true, Groupable = true,
                Noun = "state",
                Value = r => ResidentialCentreRules.RoomStateWord(r.State),
                Render = r => Two(ResidentialCentreRules.RoomStateWord(r.State), null,
                    r.State == RoomState.Vacated ? "warn" : r.State == RoomState.Occupied ? "ok" : null) },
        new() { Key = "occupant", Label = "Occupant", Width = "minmax(170px,1fr)", Noun = "occupant", Groupable = false,
                Value = r => r.Occupant ?? "",
                Render = r => r.Occupant is null
                    ? (r.Held ? Two("A resident", null) : Muted("None"))
                    : r.OccupantId is { } oc ? Person(r.Occupant, r.OccupantEntry is { } entered ? HouseRules.StayLength(entered, House.Today) : null, oc)
                    : Two(r.Occupant, r.OccupantEntry is { } since ? HouseRules.StayLength(since, House.Today) : null) },
        new() { Key = "notes", Label = "Notes", Width = "minmax(180px,1fr)", Tone = "muted", Noun = "notes", Groupable = false,
                Value = r => r.Notes ?? "",
                Render = r => r.Notes is { } n ? Two(n, null) : Muted("None") },
        new() { Key = "access", Label = "Accessibility", Width = "minmax(200px,1.1fr)", Tone = "muted", Noun = "accessibility", Groupable = false,
                Value = r => r.AccessibilityNotes ?? "",
                Render = r => r.AccessibilityNotes is { } a ? Two(a, null) : Muted("None") },
        GridColumn<RoomRowDto>.RecordId(r => r.Id),
    };

    // Absences: the resident, the kind, the dates, the way back, and who recorded. A
    // note the member may not see arrives missing and says so.
    private IReadOnlyList<GridColumn<AbsenceRowDto>> _absenceColumns => new GridColumn<AbsenceRowDto>[]
    {
        new() { Key = "who", FilterSection = "Who", Label = "Resident", Width = "minmax(170px,1fr)", FilterKind = GridFilterKind.Picker, Groupable = true,
                Noun = "resident", Value = r => r.Resident, Render = r => Person(r.Resident, null, r.ClientId) },
        new() { Key = "reason", FilterSection = "Status", Label = "Kind of absence", Width = "minmax(150px,0.8fr)", Filter = true, Groupable = true,
                Noun = "kind", Value = r => r.Reason },
        new() { Key = "from", Label = "From", Width = "minmax(140px,0.7fr)", Noun = "start", Groupable = false,
                Value = r => ResidentialCentreRules.Day(r.StartDate),
                SortValue = r => Sortable(r.StartDate) + r.StartTime,
                Render = r => Two(ResidentialCentreRules.Day(r.StartDate), r.StartTime is { } t ? ResidentialCentreRules.Time(t) : null) },
        new() { Key = "back", Label = "Return", Width = "minmax(140px,0.7fr)", Noun = "return", Groupable = false,
                Value = r => r.ReturnDate is { } d ? ResidentialCentreRules.Day(d) : "No return date",
                SortValue = r => r.ReturnDate is { } d ? Sortable(d) : "9999",
                Render = r => r.ReturnDate is { } d
                    ? Two(ResidentialCentreRules.Day(d), r.ReturnTime is { } t ? ResidentialCentreRules.Time(t) : null)
                    : Muted("No return date") },
        new() { Key = "state", FilterSection = "Status", Label = "State", Width = "minmax(110px,0.6fr)", Filter = true, Groupable = true,
                Noun = "state", Value = r => ResidentialCentreRules.AbsenceStateWord(r.State),
                Render = r => Two(ResidentialCentreRules.AbsenceStateWord(r.State), null,
                    r.State == AbsenceState.Overdue ? "warn" : r.State == AbsenceState.Active ? "accent" : "muted") },
        new() { Key = "notes", Label = "Notes", Width = "minmax(200px,1.2fr)", Tone = "muted", Noun = "notes",
                Groupable = false,
                Value = r => r.Notes ?? "",
                Render = r => r.Notes is { } n ? Two(n, null) : Muted(r.ReasonHidden ? "Not shown" : "None") },
        new() { Key = "by", Label = "Recorded by", Width = "minmax(150px,0.8fr)", Tone = "muted", Noun = "recorder", Groupable = false,
                Value = r => r.RecordedBy ?? "",
                Sub = r => ResidentialCentreRules.Day(r.RecordedAt.ToLocalTime()) },
        GridColumn<AbsenceRowDto>.RecordId(r => r.Id),
    };
}
