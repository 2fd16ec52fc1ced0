using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Core;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

public partial class AlertSwitchesBoard : ComponentBase, IDisposable
{
    /// <summary>What About for the To do list says: exactly what the row does.</summary>
    private const string AboutToDoList =
        "As leader: only someone in the position who is the person's leader today. " +
        "Gets it: everyone in the position. Off: not sent. A position that cannot get an " +
        "item says what it needs. Turning a To do list item off hides the row only: the work " +
        "still waits in its centre.";

    /// <summary>What About for Notifications says.</summary>
    private const string AboutNotifications =
        "On: sent today, or switched on. Whole team: everyone in the position, not only " +
        "leaders. Off: not sent. A position that cannot get a notification says what it needs.";

    /// <summary>Where the alert goes, for the picker. Plain words, never the token.</summary>
    private static readonly IReadOnlyList<DsPick.Group> RouteChoices =
    [
        new DsPick.Group(null, Enum.GetValues<AlertRoute>()
            .Select(r => new DsPick.Option(r.ToString(),
                AlertSwitches.RouteWord(r), AlertSwitches.RouteLine(r))).ToArray())
    ];

    /// <summary>The two tabs.</summary>
    private static readonly IReadOnlyList<DsSegmentScope.Segment> Tabs =
    [
        new(nameof(AlertList.ToDoList), "To do list"),
        new(nameof(AlertList.Notifications), "Notifications")
    ];

    // ---- the second way in: pick a person, see where it goes today ----

    /// <summary>Open while we show where a specific person gets a specific item.</summary>
    private bool _trying;

    /// <summary>Whose work we are looking at, to a real person the grid could open.</summary>
    private sealed record AsPerson(int UserId, string Name, string Position);

    // The people to pick from, and which search is the latest one asked, so an
    // answer that arrives late cannot overwrite a newer one.
    private List<AsPerson>? _people;
    private string? _peopleFailure;
    private string? _peopleNote;
    private int _peopleAsked;
    private AsPerson? _tryPerson;
    private AlertWhereDto? _where;
    private string? _whereFailure;

    /// <summary>The columns of the people picker.</summary>
    private static readonly IReadOnlyList<GridColumn<AsPerson>> _peopleColumns =
    [
        new() { Key = "name", Label = "Name", Value = x => x.Name },
        new() { Key = "position", Label = "Position", Value = x => x.Position }
    ];

    private Raldalio.Client.Admin.AlertSwitchesDraft? _draft;
    private string? _failure;
    private readonly Dictionary<AlertList, string> _pickedKeys = [];
    private string _q = string.Empty;
    private string? _saveFailure;

    /// <summary>True while a save is in flight.</summary>
    private bool _saving;

    private FreshnessSource? _freshnessSource;

    /// <summary>The To do list item to try for a person.</summary>
    private string _tryKind = "review";

    [Inject] private EditorRegistry Editors { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The position to highlight, when the board is opened from a search.
    /// </summary>
    [Parameter] public int? Focus { get; set; }

    /// <summary>May the signed-in user change the board at all.</summary>
    [Parameter] public bool CanManage { get; set; }

    /// <summary>
    /// Whether the signed-in user may set one position's From to do list and
    /// Notifications cells. Null leaves every position editable.
    /// </summary>
    [Parameter] public Func<int, bool>? MayChange { get; set; }

    /// <summary>The same test the service applies, for one position, so a cell we cannot set is locked rather than silently refused.</summary>
    private bool MayChangeRow(int roleId) => MayChange?.Invoke(roleId) ?? true;

    /// <summary>Raised after a successful save, with the board the server returned.</summary>
    [Parameter] public EventCallback<AlertSwitchBoardDto> Saved { get; set; }

    private string? PickedKey(AlertSwitchesDraft d) =>
        _pickedKeys.GetValueOrDefault(d.List);

    private void Pick(AlertSwitchesDraft d, AlertKind kind)
    {
        _pickedKeys[d.List] = kind.Key;
        // The picked key is remembered per tab so each tab keeps its own selection. Only a To do
        // list pick is passed to the draft; a notification pick lives only in this dictionary.
        if (kind.List == AlertList.ToDoList)
        {
            d.Pick(kind);
        }
    }

    /// <summary>
    /// The allowed cell states of one alert, each drawn with the tone the table gives it,
    /// so the picker and the table cannot drift apart.
    /// </summary>
    private static IReadOnlyList<DsPick.Group> CellChoices(AlertSwitchesDraft d, AlertKind kind)
    {
        var items = new List<DsPick.Option>();
        // Only the states allowed under the alert's current route are offered, each drawn with the
        // tone its cell would take.
        items.AddRange(AlertSwitches.Cycle(kind, d.RouteOf(kind))
            .Select(v => new DsPick.Option(v.ToString(), AlertSwitches.Word(kind, v),
                Tone: AlertSwitchesDraft.Tone(LookOf(kind, v)))));
        return [new DsPick.Group(null, items)];
    }

    /// <summary>The row-cell cycle as the look the cell would take, so it shares the cell's tone.</summary>
    private static string LookOf(AlertKind kind, AlertCell value) => value switch
    {
        AlertCell.Off => "off",
        AlertCell.WholeTeam when kind.List == AlertList.ToDoList => "lead",
        AlertCell.Team => "team",
        _ => "on",
    };

    /// <summary>
    /// Where it goes today, and why: pick an item and a person, read the answer
    /// the task service gives, do not repeat the rules in another file.
    /// </summary>
    private async Task ToggleTryAsync()
    {
        _trying = !_trying;
        // Somewhere to choose from, as soon as the chooser is open.
        if (_trying && _people is null)
        {
            // The first time the chooser opens, load the people using whatever search was last
            // typed.
            await SearchPeopleAsync(_peopleSearch);
        }
    }

    private string _peopleSearch = string.Empty;

    /// <summary>
    /// Load the people an item can be about, filtered by the search term. The count
    /// the server returns says when there are more than it gave back.
    /// </summary>
    private async Task SearchPeopleAsync(string? term)
    {
        _peopleSearch = term ?? string.Empty;
        _peopleFailure = null;
        // Each search takes a new number, so only the answer to the latest one is applied. Typing
        // "an" then "ann" can return in either order, and only the "ann" answer may land.
        var asked = ++_peopleAsked;
        try
        {
            var term2 = _peopleSearch.Trim();
            // A blank or all-space search is sent as null, to ask for the unfiltered list.
            var page = await Api.GetWhoSeesWhatPeopleAsync(term2.Length > 0 ? term2 : null);
            // A newer search was asked while this one waited, so this result is dropped and the
            // newer one is left to fill the list.
            if (asked != _peopleAsked)
            {
                return;
            }
            // A person with no position still needs a label in the grid's second column.
            _people = page.People.Select(p => new AsPerson(p.UserId, p.Name, p.Position ?? "No position")).ToList();
            // The note compares the number returned with the server's total, to say when the list
            // was cut short.
            _peopleNote = WhoSeesWhatPersonRules.PickNote(page.People.Count, page.Total);
        }
        catch (Exception ex)
        {
            // Only the attempt that is still wanted, so a slow earlier one cannot surface over a good one.
            if (asked == _peopleAsked)
            {
                _peopleFailure = ex.ToUserMessage();
            }
        }
    }

    /// <summary>A person was chosen, answer where today's work for them goes.</summary>
    private async Task PickPersonAsync(AsPerson person)
    {
        _tryPerson = person;
        await TryAsync();
    }

    private void ClearPerson()
    {
        _tryPerson = null;
        _where = null;
        _whereFailure = null;
    }

    private async Task TryAsync()
    {
        if (_tryPerson is not { } person)
        {
            return;
        }
        // The old answer is cleared first, so the loading state shows rather than a result for the
        // previous item or person.
        _where = null;
        _whereFailure = null;
        try
        {
            _where = await Api.GetAlertWhereAsync(_tryKind, person.UserId);
        }
        catch (Exception ex)
        {
            _whereFailure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// The freshness tracker, for the board to say it has moved.
    /// </summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    /// <summary>Reload when the tracker says the board has moved, unless there are unsaved changes.</summary>
    private async Task RefreshForPillAsync()
    {
        var draft = _draft;
        // A reload would replace the draft and lose unsaved edits, so the tracker's signal is
        // ignored while there are changes.
        if (draft is not null && draft.IsDirty)
        {
            return;
        }
        await LoadAsync();
        // This refresh comes from the tracker's callback rather than from Blazor's own
        // dispatch, so nothing re-renders until we ask: without it the list stays stale.
        await InvokeAsync(StateHasChanged);
    }

    protected override Task OnInitializedAsync()
    {
        // Register only once, so a second initialisation cannot add a second refresh callback.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        return LoadAsync();
    }

    /// <summary>Unregister from the tracker.</summary>
    public void Dispose()
    {
        // Both registrations are released, so neither holds this board after it is gone.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>
    /// The window this editor is on.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    private IDisposable? _tracked;

    /// <summary>
    /// Tells the editor registry while the draft has unsaved changes, until the window closes.
    /// </summary>
    protected override void OnInitialized()
    {
        // The registry reads this label while the draft has unsaved changes, and gets null once it
        // has none. Tracking stops when the window closes.
        _tracked = Editors.Track(
            () => _draft is { IsDirty: true } ? "To do list and notifications" : null,
            Lifetime?.Closed ?? default);
    }

    private async Task LoadAsync()
    {
        _failure = null;
        // Keep the tab the user was on, so a reload does not jump back to To do list.
        var was = _draft?.List ?? AlertList.ToDoList;
        // Clearing the draft makes the board show its loading state until the answer comes.
        _draft = null;
        try
        {
            var dto = await Api.GetAlertSwitchesAsync();
            // A fresh draft from the server has no changes, so it starts clean on the remembered
            // tab.
            _draft = new Raldalio.Client.Admin.AlertSwitchesDraft(dto) { List = was };
            // Tells the tracker the board now matches the server.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
    }

    private void Discard()
    {
        // Only the draft's edits are undone; a save error from before is cleared with them.
        _draft?.Discard();
        _saveFailure = null;
    }

    private async Task SaveAsync()
    {
        var draft = _draft;
        if (draft is null || !draft.IsDirty)
        {
            return;
        }
        // Locks every cell and control while the request is out, so no edit is made against a
        // draft about to be replaced.
        _saving = true;
        _saveFailure = null;
        try
        {
            var saved = await Api.UpdateAlertSwitchesAsync(draft.ToRequest());
            // The draft is rebuilt from what the server returned, so the board shows the saved
            // state with no changes pending, on the same tab.
            _draft = new Raldalio.Client.Admin.AlertSwitchesDraft(saved) { List = draft.List };
            // Only raised after a save succeeded; a failure goes to the save bar instead.
            await Saved.InvokeAsync(saved);
        }
        catch (Exception ex)
        {
            _saveFailure = ex.ToUserMessage();
        }
        finally
        {
            // Runs on success and failure alike, so the board never stays locked.
            _saving = false;
        }
    }
}
