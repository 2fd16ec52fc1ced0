/*
 * A Blazor dialog that lets the viewer tick roster people, singly or by team, and save the choice
 * as a named view. Each time it opens, it ticks the people already on the roster, then loads teams
 * and people from the API. Searches add more people to the known list without dropping ticks, and
 * a counter discards stale replies. Rebuild turns the known people and teams into the groups and
 * items the tick list shows. Saving and removing views go through callbacks the page supplies, and
 * applying reports the chosen people and the teams taken whole.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.TeamRoster;

/// <summary>
/// Picks who is shown on a roster, by team or person by person, and lets the choice be saved
/// as a named view.
/// </summary>
public class RosterPeopleDialog : ComponentBase
{
    /// <summary>
    /// Used to load the teams on opening and to run searches.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// OnParametersSetAsync watches this, and each change from false to true starts a fresh load.
    /// </summary>
    [Parameter] public bool Open { get; set; }

    /// <summary>
    /// The signed-in person's own id. Their own card is marked "you".
    /// </summary>
    [Parameter] public int Me { get; set; }

    /// <summary>
    /// Each opening ticks these people and seeds the known list with them.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<ApptPersonDto> Current { get; set; } = [];

    /// <summary>
    /// The views the person has saved, offered to use or remove.
    /// </summary>
    [Parameter] public RosterPicksDto Picks { get; set; } = new();

    /// <summary>
    /// Raised by the dialog's own close and by Cancel; nothing is applied.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>The chosen people, and every team that was wholly in the choice.</summary>
    [Parameter] public EventCallback<(IReadOnlyList<ApptPersonDto> People, IReadOnlyList<string> Teams)> OnApply { get; set; }

    /// <summary>Use a saved view: the page replaces its choice with the view's people, and applies.</summary>
    [Parameter] public EventCallback<string> OnUseView { get; set; }

    /// <summary>Save the current choice as a named view, returning the failure to show, or null.</summary>
    [Parameter] public Func<string, IReadOnlyList<int>, Task<string?>>? SaveView { get; set; }

    /// <summary>Remove a saved view by name, returning the failure to show, or null.</summary>
    [Parameter] public Func<string, Task<string?>>? DropView { get; set; }

    /// <summary>
    /// Group key for the "Shared with you" group, which Rebuild puts ahead of the teams.
    /// </summary>
    private const string SharedGroupKey = "shared";

    /// <summary>
    /// Null while the teams load. A failed load sets it to an empty DTO, so the loading note stops.
    /// </summary>
    private ApptTeamPeopleDto? _data;
    /// <summary>Everyone screened so far this visit, the teams' people and then the searched ones.</summary>
    private List<ApptPersonDto> _known = [];
    /// <summary>The chosen people, kept across searches: a search replaces what is shown, not what is kept.</summary>
    private HashSet<int> _ticked = [];
    /// <summary>
    /// Only Rebuild replaces these two lists; rendering just reads them.
    /// </summary>
    private IReadOnlyList<TickGroup> _groups = [];
    private IReadOnlyList<TickItem> _items = [];
    private ElementReference _nameBox;
    private string _name = "";
    private bool _naming;
    private bool _saving;
    /// <summary>
    /// One-shot flag that OnAfterRenderAsync consumes to focus the name box.
    /// </summary>
    private bool _focusName;
    private string? _saveFailure;
    private string? _saved;
    private string? _failure;
    private string? _searchFailure;
    private bool _searching;
    /// <summary>
    /// Open as of the last parameter set, used to detect the moment of opening.
    /// </summary>
    private bool _wasOpen;
    /// <summary>
    /// Raised by every search, an empty one included; a reply is used only if its number is still
    /// the latest.
    /// </summary>
    private int _seq;

    /// <summary>
    /// Worked out again on every read, so the footer and Apply always see the current ticks.
    /// </summary>
    private IReadOnlyList<ApptPersonDto> Chosen => ShellPeople.Picked(_known, _ticked);
    /// <summary>
    /// Each saved view is shown as its name and how many people it holds.
    /// </summary>
    private IReadOnlyList<TickSaved> Saved => [.. Picks.Views.Select(v => new TickSaved(v.Name, v.People.Count))];
    /// <summary>
    /// For example, three chosen gives "Show 3 people".
    /// </summary>
    private string GoWords => Chosen.Count switch
    {
        0 => "Show nobody",
        1 => "Show 1 person",
        var count => $"Show {count} people"
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDialog>(0);
        builder.AddComponentParameter(1, "Open", Open);
        builder.AddComponentParameter(2, "Wide", true);
        builder.AddComponentParameter(3, "Title", "Who is on this roster");
        builder.AddComponentParameter(4, "Sub", "Tick a team to tick its staff, or tick people one by one.");
        // Same id as the tick list's SearchId, so it points at the search box.
        builder.AddComponentParameter(5, "FocusId", "rpd-q");
        builder.AddComponentParameter(6, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)Body);
        builder.AddComponentParameter(8, "Footer", (RenderFragment)Footer);
        builder.CloseComponent();
    }

    private void Body(RenderTreeBuilder builder)
    {
        // The error sits above the list, and the list still renders with whoever is already known.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The teams did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.CloseComponent();
        }
        builder.OpenComponent<DsTickList>(3);
        builder.AddComponentParameter(4, "Groups", _groups);
        builder.AddComponentParameter(5, "Items", _items);
        builder.AddComponentParameter(6, "Ticked", _ticked);
        builder.AddComponentParameter(7, "TickedChanged",
            EventCallback.Factory.Create<IReadOnlySet<int>>(this, t => { _ticked = t.ToHashSet(); }));
        builder.AddComponentParameter(8, "GroupsLabel", "Teams");
        builder.AddComponentParameter(9, "ItemsLabel", "People");
        builder.AddComponentParameter(10, "SearchPlaceholder", "Search teams and people");
        builder.AddComponentParameter(11, "SearchId", "rpd-q");
        builder.AddComponentParameter(12, "OnSearch", EventCallback.Factory.Create<string>(this, SearchAsync));
        builder.AddComponentParameter(13, "Saved", Saved);
        builder.AddComponentParameter(14, "SavedLabel", "Views");
        builder.AddComponentParameter(15, "OnUseSaved",
            EventCallback.Factory.Create<string>(this, n => OnUseView.InvokeAsync(n)));
        builder.AddComponentParameter(16, "OnDropSaved", EventCallback.Factory.Create<string>(this, DropAsync));
        builder.AddComponentParameter(17, "Note", (RenderFragment)Note);
        builder.CloseComponent();
    }

    private void Note(RenderTreeBuilder builder)
    {
        // "Loading" shows only until the first load has finished or failed, and it outranks the
        // search notes.
        if (_data is null && _failure is null)
        {
            builder.AddMarkupContent(0, "<span class=\"ds-tick-none\" role=\"status\">Loading your teams…</span>");
            return;
        }
        if (_searching)
        {
            builder.AddMarkupContent(1, "<span class=\"ds-tick-none\" role=\"status\">Searching…</span>");
            return;
        }
        // When idle with no failure, the note renders nothing.
        if (_searchFailure is { } failure)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "ds-tick-none");
            builder.AddAttribute(4, "role", "status");
            builder.AddContent(5, failure);
            builder.CloseElement();
        }
    }

    private void Footer(RenderTreeBuilder builder)
    {
        // While naming, this footer replaces the usual one entirely.
        if (_naming)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "ds-input ds-dialog-name");
            builder.AddAttribute(2, "type", "text");
            builder.AddAttribute(3, "value", _name);
            // Updated on each keystroke, so the note below is recomputed as the name changes.
            builder.AddAttribute(4, "oninput",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _name = e.Value?.ToString() ?? ""; }));
            builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, NameKeyAsync));
            builder.AddAttribute(6, "placeholder", "Name this view");
            builder.AddAttribute(7, "aria-label", "Name this view");
            builder.AddAttribute(8, "maxlength", 40);
            builder.AddAttribute(9, "autocomplete", "off");
            builder.AddAttribute(10, "aria-describedby", "rpd-name-note");
            builder.AddElementReferenceCapture(11, r => _nameBox = r);
            builder.CloseElement();

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "ds-dialog-note");
            builder.AddAttribute(14, "id", "rpd-name-note");
            builder.AddAttribute(15, "role", "status");
            // Shows the first non-null of: the save failure, the line from
            // RosterPicks.ReplacesLine for this name, and the label of the chosen people.
            builder.AddContent(16, _saveFailure ?? RosterPicks.ReplacesLine(Picks, _name) ?? ShellPeople.Label(Chosen));
            builder.CloseElement();

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "pctl");
            // Back leaves naming but keeps the typed name.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _naming = false; }));
            builder.AddContent(21, "Back");
            builder.CloseElement();

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "pctl ds-dialog-go");
            // aria-disabled only marks the button; SaveAsync itself refuses to run while a save is
            // in flight.
            builder.AddAttribute(25, "aria-disabled", _saving ? "true" : null);
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddContent(27, "Save view");
            builder.CloseElement();
            return;
        }

        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "class", "pctl");
        // A click still arrives when nobody is chosen; StartNaming returns early in that case.
        builder.AddAttribute(31, "aria-disabled", Chosen.Count == 0 ? "true" : null);
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartNaming));
        builder.AddMarkupContent(33, "Save as view…");
        builder.CloseElement();

        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "ds-dialog-note");
        builder.AddAttribute(36, "role", "status");
        builder.AddContent(37, _saveFailure ?? _saved ?? ShellPeople.Label(Chosen));
        builder.CloseElement();

        builder.OpenElement(38, "button");
        builder.AddAttribute(39, "type", "button");
        builder.AddAttribute(40, "class", "pctl");
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        builder.AddContent(42, "Cancel");
        builder.CloseElement();

        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "type", "button");
        builder.AddAttribute(45, "class", "pctl ds-dialog-go");
        // As above, ApplyAsync itself ignores the click when nothing is chosen.
        builder.AddAttribute(46, "aria-disabled", Chosen.Count == 0 ? "true" : null);
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyAsync));
        builder.AddContent(48, GoWords);
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Loads only on opening, so renders while the dialog is open keep the ticks and search
        // results.
        if (Open && !_wasOpen) { _wasOpen = true; await OpenAsync(); }
        else if (!Open) _wasOpen = false;
    }

    private async Task OpenAsync()
    {
        // Clears everything from the last opening so no old note or half-typed name survives.
        _data = null;
        _failure = null;
        _searchFailure = null;
        _searching = false;
        _naming = false;
        _saving = false;
        _name = "";
        _saveFailure = null;
        _saved = null;
        // What is on the roster already is chosen before anything arrives.
        _ticked = [.. Current.Select(p => p.Id)];
        // Known starts as the current people, so ticked people have cards before the teams arrive.
        _known = [.. Current];
        // The first Rebuild shows those people with no teams while the load runs.
        Rebuild();
        try
        {
            _data = await Api.GetApptTeamPeopleAsync();
            // Know skips people already seeded from Current.
            Know(_data.People);
        }
        catch (Exception ex)
        {
            // After a failure the empty DTO still lets Rebuild and the notes run, with no teams.
            _data = new ApptTeamPeopleDto();
            _failure = ex.ToUserMessage();
        }
        Rebuild();
    }

    /// <summary>
    /// Looks people up beyond the teams already shown. A reply that comes back after a newer
    /// search has started is thrown away.
    /// </summary>
    private async Task SearchAsync(string q)
    {
        // For example, "al" gets 1 and "ali" gets 2; if the reply for 1 arrives after 2 has
        // started, it is dropped. Clearing the box also raises the number, so a reply in flight is
        // dropped.
        int seq = ++_seq;
        if (q.Length == 0)
        {
            _searching = false;
            _searchFailure = null;
            return;
        }
        _searching = true;
        try
        {
            var found = await Api.FindApptPeopleAsync(q, ApptPeopleKind.Both);
            if (seq != _seq) return;
            // Know only appends, so people from earlier searches stay listed and tickable.
            Know(found);
            _searching = false;
            _searchFailure = null;
            Rebuild();
        }
        catch (Exception ex)
        {
            // A stale failure is ignored just like a stale result.
            if (seq != _seq) return;
            var message = ex.ToUserMessage();
            _searching = false;
            _searchFailure = message;
        }
    }

    private void Know(IEnumerable<ApptPersonDto> people)
    {
        // have.Add returns false for ids already known or repeated in this batch, so each id is
        // appended once, at its first appearance.
        var have = _known.Select(p => p.Id).ToHashSet();
        // Only the newcomers are ordered, and they go after the people already known.
        _known.AddRange(ShellPeople.Ordered(people.Where(p => have.Add(p.Id))));
    }

    private void Rebuild()
    {
        // Keyed by id, and Know adds only ids not yet known.
        var people = _known.ToDictionary(p => p.Id);
        var groups = (_data?.Teams ?? []).Select(t =>
            new TickGroup(t.Id.ToString(RosterView.En), t.Name,
                ShellPeople.TeamTicks(t, people))).ToList();
        // People who have shared their roster with the viewer come first, as a group of their own.
        var shared = (_data?.SharedWithYou ?? []).Where(people.ContainsKey).ToList();
        if (shared is { Count: > 0 })
            groups.Insert(0, new TickGroup(SharedGroupKey, "Shared with you", shared));
        _groups = groups;
        // Items follow the order of the known list: the current people first, then the teams'
        // people, then search finds.
        _items = [.. _known.Select(p => new TickItem(p.Id, p.Name, Sub(p), p.Inert, p.InertReason))];
    }

    /// <summary>
    /// The line under a name: "Client" for a client, the signed-in person's own card marked "you",
    /// and otherwise a staff line with the person's position.
    /// </summary>
    private string Sub(ApptPersonDto p) =>
        p.IsClient ? "Client"
        : p.Id == Me ? "Staff · you"
        : !p.SharesRoster ? ((p.Position ?? "") is { Length: > 0 } position ? $"Staff · {position}" : "Staff")
        : RosterShareRules.PersonLine(p.Position);

    /// <summary>
    /// Starts naming a view of the ticked people, offering the name of a saved view that already
    /// holds exactly them.
    /// </summary>
    private void StartNaming()
    {
        if (Chosen.Count == 0) return;
        var ids = Chosen.Select(p => p.Id).ToHashSet();
        // Example: ticks {4, 7} match a saved view holding [7, 4], so that view's name is
        // pre-filled. The first match wins; with no match the name starts empty.
        _name = Picks.Views.FirstOrDefault(v => v.People.ToHashSet().SetEquals(ids))?.Name ?? "";
        _naming = true;
        _saveFailure = null;
        _saved = null;
        // The input does not exist until the next render, so focusing waits for
        // OnAfterRenderAsync.
        _focusName = true;
    }

    private async Task NameKeyAsync(KeyboardEventArgs e)
    {
        // Enter saves the same way the Save view button does.
        if (e.Key == "Enter") await SaveAsync();
    }

    private async Task SaveAsync()
    {
        // Blocks a second save, for example Enter pressed again while the first call is pending.
        if (_saving || SaveView is null) return;
        _saving = true;
        // A null from CleanName becomes an empty string, and whatever the callback returns is
        // shown.
        var name = RosterPickRules.CleanName(_name) ?? "";
        // The chosen ids are copied as they are when the save starts.
        _saveFailure = await SaveView(name, [.. Chosen.Select(p => p.Id)]);
        _saving = false;
        if (_saveFailure is null)
        {
            _saved = $"Saved as {name}.";
            // On success the footer goes back to normal and shows the "Saved as" note.
            _naming = false;
        }
    }

    private async Task DropAsync(string name)
    {
        if (DropView is null) return;
        // The old success note is cleared first, so a failed drop shows only its failure.
        _saved = null;
        _saveFailure = await DropView(name);
        if (_saveFailure is null) _saved = $"Removed {name}.";
    }

    // The name field only exists after the render that follows StartNaming, so it is focused here.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render, but acts only once per StartNaming.
        if (!_focusName) return;
        _focusName = false;
        await _nameBox.FocusAsync();
    }

    private async Task ApplyAsync()
    {
        // Chosen is read once, so the empty check and the list sent out are the same.
        var chosen = Chosen;
        if (chosen.Count == 0) return;
        // A team counts only when every one of its people is taken.
        var teams = _data is null ? (IReadOnlyList<string>)[]
            : ShellPeople.WholeTeams(_data, chosen.Select(p => p.Id).ToHashSet());
        // For example, if a team's people are 1, 2 and 3 and only 1 and 2 are ticked, that team is
        // not reported.
        await OnApply.InvokeAsync((chosen, teams));
    }
}
