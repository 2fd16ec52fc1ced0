using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Manager;

using EvtaRel.UI.Appointments;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;

/// <summary>The manager's journal queue: the entries their reviewable people wrote, to approve or return.</summary>
public partial class JournalQueue : ComponentBase, IDisposable
{
    private sealed record FlashState(
        IReadOnlyList<int> Ids,
        string Text);

    private static readonly GridCountNoun EntryNoun = new("entry", "entries");

    private static readonly IReadOnlyList<JournalQueueTab> Tabs =
    [
        JournalQueueTab.Waiting,
        JournalQueueTab.Returned,
        JournalQueueTab.Approved,
    ];

    /// <summary>The most approved entries loaded at once.</summary>
    private const int ApprovedTake = 200;

    private int? _focusTaken;
    private int? _selectedId;
    private FlashState? _flash;
    private string? _error;
    private bool _busy;
    private JournalReviewDetailDto? _detail;
    private string? _detailFailure;
    private int? _loadingId;
    private JournalQueueTab _tab;
    private DateTime? _from;
    private DateTime? _to;
    private string? _search;
    private bool _datesOpen;
    private List<JournalQueueRowDto>? _approved;
    private string? _approvedFailure;
    private int _approvedVersion;
    private IReadOnlyList<JournalQueueRowDto>? _shown;
    private object? _shownKey;
    private IReadOnlyList<GridColumn<JournalQueueRowDto>>? _columns;
    private bool _wasReturned;
    private IDisposable? _tracked;
    private bool _oldestFirst = true;
    private readonly HashSet<int> _checked = new();
    private readonly Dictionary<int, string> _notes = new();
    private IReadOnlyDictionary<string, IReadOnlyList<string>> _picks = new Dictionary<string, IReadOnlyList<string>>();

    [Parameter] public string StateKey { get; set; } = "people.journals";

    [Parameter] public bool OnReturned { get; set; }

    [Parameter] public EventCallback<bool> OnTab { get; set; }

    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>True while the owner is reloading the queue.</summary>
    [Parameter] public bool Updating { get; set; }

    /// <summary>True while the queue is being reloaded or a command is running.</summary>
    private bool Busy => _busy || Updating;

    /// <summary>A journal id to open with on first paint, so the ribbon's Open lands on it.</summary>
    [Parameter] public int? Focus { get; set; }

    [Parameter] public EventCallback<int> OnSelected { get; set; }

    /// <summary>The author the whole surface is held to, or null for any. From the workstation.</summary>
    [Parameter] public int? AuthorId { get; set; }

    /// <summary>The name of that author, shown on the "Written by" chip.</summary>
    [Parameter] public string? AuthorName { get; set; }

    [Parameter] public EventCallback OnClearAuthor { get; set; }

    [Parameter] public bool Compact { get; set; }

    /// <summary>Asks the hosting window to navigate, when this runs inside one.</summary>
    [Inject] private EvtaRel.UI.Services.RecordPopoutHub Hub { get; set; } = null!;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>The host's cancel and child-close hooks; null outside a closable window, so optional.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>The registry of unsaved edits, consulted before a window may close.</summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;

    private static DateTime Today => NzClock.Today;

    /// <summary>The queue handed down, which must not be null, so a caller may not leave it out.</summary>
    [Parameter, EditorRequired] public JournalReviewQueueDto Queue { get; set; } = new();

    private FreshnessSource? _freshnessSource;

    /// <summary>True while a search or a filter pick narrows the rows.</summary>
    private bool Narrowed =>
        !string.IsNullOrWhiteSpace(_search) || _picks.Any(p => p.Value.Count > 0);

    private IReadOnlyList<JournalQueueRowDto> TabRows(JournalQueueTab tab) => tab switch
    {
        JournalQueueTab.Returned => Queue.Returned,
        JournalQueueTab.Approved => _approved ?? new List<JournalQueueRowDto>(),
        _ => Queue.ToReview,
    };

    /// <summary>The rows of the open tab after every filter, cached until anything they hang on changes.</summary>
    private IReadOnlyList<JournalQueueRowDto> Shown
    {
        get
        {
            // Equals on this tuple compares Queue, _approved and _picks by reference. A new list
            // or dictionary rebuilds the rows even when its contents are the same, which is why
            // FilterAsync keeps the old picks when SamePicks holds.
            var key = (Queue, _tab, _approved, AuthorId, _from, _to, _search, (_picks, _oldestFirst));

            if (_shown == null || !Equals(_shownKey, key))
            {
                _shownKey = key;
                _shown = JournalQueueView.Shown(TabRows(_tab), AuthorId, _from, _to, _search, _picks, _oldestFirst);
            }

            return _shown;
        }
    }

    /// <summary>The count beside a tab; none for the approved tab before it has loaded.</summary>
    private int? CountFor(JournalQueueTab tab)
    {
        // Only the open tab uses the cached rows. Every other tab filters its rows again on each
        // call.
        if (tab == _tab)
        {
            return Shown.Count;
        }

        // Before the approved list has loaded there are no rows to count, so the tab shows no
        // number rather than a zero.
        if (tab == JournalQueueTab.Approved && _approved == null)
        {
            return null;
        }

        return JournalQueueView.Shown(TabRows(tab), AuthorId, _from, _to, _search, _picks, _oldestFirst).Count;
    }

    private IReadOnlyDictionary<string, IReadOnlyList<GridOption>> Options =>
        JournalQueueView.Options(TabRows(_tab), AuthorId, _from, _to, _search, _picks);

    private JournalQueueRowDto? Selected =>
        Shown.FirstOrDefault(r => r.JournalId == _selectedId) ?? Shown.FirstOrDefault();

    /// <summary>
    /// Only checked rows the filters still show are counted. A checked row hidden by a search stays
    /// in _checked but is not sent to be approved.
    /// </summary>
    private List<int> CheckedIds =>
        _tab == JournalQueueTab.Waiting
            ? Shown.Where(r => _checked.Contains(r.JournalId)).Select(r => r.JournalId).ToList()
            : new List<int>();

    private bool AllChecked =>
        _tab == JournalQueueTab.Waiting && Shown.Count > 0 && CheckedIds.Count == Shown.Count;

    private static object RowKeyOf(JournalQueueRowDto r) => r.JournalId;

    private IReadOnlyList<GridChip> AuthorChips
    {
        get
        {
            // There is no chip when no author name is given, even if AuthorId is set.
            if (AuthorName is not { } name)
            {
                return Array.Empty<GridChip>();
            }

            return [new GridChip("Written by", name, () => OnClearAuthor.InvokeAsync())];
        }
    }

    /// <summary>Says the approved list was cut short, when it was.</summary>
    private string? ApprovedNote =>
        _tab == JournalQueueTab.Approved && _approved is { Count: >= ApprovedTake }
            ? $"Your newest {ApprovedTake} approvals: change dates for earlier ones"
            : null;

    private async Task PickDatesAsync((DateTime, DateTime) span)
    {
        await DatesAsync(span.Item1.Date, span.Item2.Date);
    }

    private async Task AnyDateAsync()
    {
        await DatesAsync(null, null);
    }

    /// <summary>Moves the date span back or forward by its own length.</summary>
    private async Task StepAsync(int direction)
    {
        // The span can only step when both ends are set. With an open-ended span this does
        // nothing.
        if (_from is not { } from || _to is not { } to)
        {
            return;
        }

        var (start, end) = CaseloadFeedWords.Step(from, to, direction);
        await DatesAsync(start, end);
    }

    private async Task DatesAsync(DateTime? from, DateTime? to)
    {
        _from = from;
        _to = to;
        _datesOpen = false;
        // The approved list is bounded by these dates, so it is dropped here. It reloads at once
        // if that page is open, or when the tab is next picked.
        _approved = null;
        _approvedFailure = null;

        if (_tab == JournalQueueTab.Approved)
        {
            await LoadApprovedAsync();
        }

        await LoadDetailAsync();
    }

    private async Task PickTabAsync(JournalQueueTab tab)
    {
        if (tab == _tab)
        {
            return;
        }

        _tab = tab;
        _checked.Clear();
        _selectedId = null;
        _detail = null;

        // Only the waiting and returned pages are reported to the owner. Picking Approved leaves
        // _wasReturned as it was, so OnParametersSetAsync does not pull the tab back.
        if (tab != JournalQueueTab.Approved)
        {
            _wasReturned = tab == JournalQueueTab.Returned;
            await OnTab.InvokeAsync(_wasReturned);
        }
        else if (_approved == null)
        {
            await LoadApprovedAsync();
        }

        await LoadDetailAsync();
    }

    /// <summary>Loads what the manager approved in the date span; a later load wins over an earlier one.</summary>
    private async Task LoadApprovedAsync()
    {
        // Each load takes a new number. A reply is used only if no later load has started since,
        // so an earlier, slower reply cannot overwrite a later one.
        var version = ++_approvedVersion;
        _approvedFailure = null;
        StateHasChanged();

        try
        {
            var rows = await Api.GetJournalsApprovedByMeAsync(_from, _to, ApprovedTake);

            // A newer load has started. This reply is dropped and the newer one decides the rows.
            if (version != _approvedVersion)
            {
                return;
            }

            _approved = rows;
        }
        catch (Exception ex)
        {
            // A failure from a load that has already been overtaken is not shown.
            if (version == _approvedVersion)
            {
                _approvedFailure = ex.ToUserMessage();
            }
        }
    }

    private Task SearchAsync(string? text)
    {
        // Blank text counts as no search, and text is trimmed. Typing only spaces, or the same
        // words again, does not reload the detail.
        var search = string.IsNullOrWhiteSpace(text) ? null : text.Trim();

        if (search == _search)
        {
            return Task.CompletedTask;
        }

        _search = search;
        return LoadDetailAsync();
    }

    private Task FilterAsync(IReadOnlyDictionary<string, IReadOnlyList<string>> picks)
    {
        if (JournalQueueView.SamePicks(picks, _picks))
        {
            return Task.CompletedTask;
        }

        _picks = picks;
        return LoadDetailAsync();
    }

    private IReadOnlyList<GridColumn<JournalQueueRowDto>> Columns => _columns ??= BuildColumns();

    private static IReadOnlyList<GridColumn<JournalQueueRowDto>> BuildColumns() =>
    [
        Filter("client", "Client", "People", "client"),
        Filter("author", "Written by", "People", "written by"),
        Filter("goal", "Goal", "The entry", "goal"),
        Filter("type", "Type", "The entry", "type"),
        Filter("returned", "Returned", "The entry", "returned"),
        Filter("photos", "Photos", "The entry", "photos"),
    ];

    /// <summary>A column that is only offered as a filter, never shown or sorted.</summary>
    private static GridColumn<JournalQueueRowDto> Filter(string key, string label, string section, string noun) => new()
    {
        Key = key,
        Label = label,
        Value = r => JournalQueueView.ValueOf(key, r),
        FilterOnly = true,
        Filter = true,
        ServerFilter = true,
        Sortable = false,
        Groupable = false,
        FilterSection = section,
        Noun = noun,
    };

    private string NoteFor(int id) => _notes.GetValueOrDefault(id) ?? string.Empty;

    protected override void OnInitialized()
    {
        // Registers with the workstation's refresh, so its Refresh reloads this queue.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);

        // A return note that has been written but not sent counts as an unsaved edit.
        _tracked = Editors.Track(() => HoldsNote ? "Journal review note" : null, Lifetime?.Closed ?? default);
    }

    /// <summary>True while a note has been written for an entry still in the queue.</summary>
    private bool HoldsNote =>
        _notes.Any(n => n.Value.Trim().Length > 0 && Queue.ToReview.Any(r => r.JournalId == n.Key));

    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    private async Task RefreshAsync()
    {
        _detail = null;

        if (_tab == JournalQueueTab.Approved)
        {
            await LoadApprovedAsync();
        }

        await LoadDetailAsync();
        // A refresh can come from the workstation outside this component's own events, so the
        // render is marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // The owner moved between the waiting and the returned page.
        if (_wasReturned != OnReturned)
        {
            _wasReturned = OnReturned;
            _tab = OnReturned ? JournalQueueTab.Returned : JournalQueueTab.Waiting;
            _checked.Clear();
            _selectedId = null;
        }

        // The one entry to open with, taken once.
        if (Focus is { } focused && focused != _focusTaken)
        {
            _focusTaken = focused;
            _selectedId = focused;
        }

        // A reload may have dropped an entry a decision removed; forget it.
        _checked.IntersectWith(Queue.ToReview.Select(r => r.JournalId));

        await LoadDetailAsync();
    }

    private async Task SelectAsync(int journalId)
    {
        _selectedId = journalId;
        _error = null;

        await OnSelected.InvokeAsync(journalId);
        await LoadDetailAsync();
    }

    private async Task LoadDetailAsync()
    {
        var id = Selected?.JournalId;

        if (id == null)
        {
            _detail = null;
            return;
        }

        // The entry already shown, or one still loading, is not fetched again. Re-renders
        // therefore issue one request per selection.
        if (_detail?.JournalId == id || _loadingId == id)
        {
            return;
        }

        _loadingId = id;
        _detailFailure = null;

        try
        {
            // The approved page reviews after the fact, so it loads the one read that is
            // open to any of the manager's people; the others hold the reviewable set.
            var detail = _tab == JournalQueueTab.Approved
                ? await Api.GetJournalForReviewAsync(id.Value)
                : await Api.GetJournalReviewDetailAsync(id.Value);

            // The selection moved while this request was out. The newer load owns _detail, so this
            // result is thrown away.
            if (_loadingId != id)
            {
                return;
            }

            _detail = detail;

            if (_detail == null)
            {
                _detailFailure = "That entry has left the queue.";
                return;
            }

            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            if (_loadingId == id)
            {
                _detailFailure = ex.ToUserMessage();
            }
        }
        finally
        {
            // The id is cleared only if it is still this load's. A later load that took over keeps
            // its own marker.
            if (_loadingId == id)
            {
                _loadingId = null;
            }
        }
    }

    private void ToggleChecked(int id)
    {
        if (!_checked.Remove(id))
        {
            _checked.Add(id);
        }
    }

    private void ToggleAll()
    {
        // When every shown row is checked, the box clears all checks, including any rows hidden by
        // filters.
        if (AllChecked)
        {
            _checked.Clear();
            return;
        }

        _checked.UnionWith(Shown.Select(r => r.JournalId));
    }

    private Task ApproveSelectedAsync() =>
        Selected is { } row ? DecideAsync([row.JournalId], approve: true) : Task.CompletedTask;

    private Task ApproveChecked() => DecideAsync(CheckedIds, approve: true);

    private Task ReturnSelectedAsync() =>
        Selected is { } row ? DecideAsync([row.JournalId], approve: false) : Task.CompletedTask;

    /// <summary>Approves or returns one or more entries, the selected one or all the checked ones.</summary>
    private async Task DecideAsync(IReadOnlyList<int> ids, bool approve)
    {
        // A refresh is reloading the queue; a decision made now would land on rows the
        // reload is replacing, so it is dropped.
        if (Updating)
        {
            return;
        }

        if (ids.Count == 0 || _busy)
        {
            return;
        }

        _busy = true;
        _error = null;

        // Where the selected entry sits, so the list can keep its place once it is gone.
        var before = Shown.ToList();
        // FindIndex gives -1 when nothing is selected. The Math.Max below turns that into 0.
        var index = before.FindIndex(r => r.JournalId == Selected?.JournalId);

        // A decision changes what is approved, so the approved list is dropped and reloads when
        // that page is next opened.
        _approved = null;

        try
        {
            IReadOnlyList<int> done;

            if (approve)
            {
                var result = await Api.ApproveJournalsAsync(ids);
                done = result.Done;

                foreach (var id in done)
                {
                    _notes.Remove(id);
                }

                // Refused holds one message for each entry the server would not approve. The ones
                // that were done still go ahead below.
                if (result.Refused.Count > 0)
                {
                    // A part-done decision says what did not, rather than nothing.
                    _error = string.Join(" ", result.Refused);
                }
            }
            else
            {
                // A return sends only the first id, together with the note written for it.
                var id = ids[0];
                await Api.ReturnJournalAsync(id, NoteFor(id));
                _notes.Remove(id);
                done = [id];
            }

            if (done.Count > 0)
            {
                _flash = new FlashState(done, JournalQueueWords.Flash(approve, before
                    .Where(r => done.Contains(r.JournalId))
                    .Select(r => r.Client)
                    .ToList()));

                // The selection stays at the same place in the list. For example, with A, B, C, D
                // shown and B (index 1) decided, the rest is A, C, D; skipping 1 gives C. If D
                // (index 3) was decided, skipping 3 on A, B, C gives nothing, so the last one
                // left, C, is chosen.
                var next = (index >= 0 && !done.Contains(before[index].JournalId) ? before[index] : null)
                    ?? before
                    .Where(r => !done.Contains(r.JournalId))
                    .Skip(Math.Max(0, index))
                    .FirstOrDefault()
                    ?? before.LastOrDefault(r => !done.Contains(r.JournalId));

                _selectedId = next?.JournalId;
                // Decided entries leave the queue, so they are unchecked as well.
                _checked.ExceptWith(done);
                _detail = null;
            }

            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Holds the selected entry back and opens the incident report raised for it straight away.
    /// </summary>
    private async Task HoldBackSelectedAsync()
    {
        // The hold-back acts on the entry whose detail is on screen. If the loaded detail is not
        // the selected row, nothing is done.
        if (Updating || _busy || _detail is not { } detail || detail.JournalId != Selected?.JournalId)
        {
            return;
        }

        _busy = true;
        _error = null;
        _flash = null;

        var before = Shown.ToList();
        var index = before.FindIndex(r => r.JournalId == detail.JournalId);

        try
        {
            var result = await Api.HoldBackJournalAsync(detail.JournalId);

            // The note and check are cleared only after the server has taken the hold-back. A
            // thrown call leaves them in place.
            _notes.Remove(detail.JournalId);
            _checked.Remove(detail.JournalId);

            var next = before
                .Where(r => r.JournalId != detail.JournalId)
                .Skip(Math.Max(0, index))
                .FirstOrDefault()
                ?? before.LastOrDefault(r => r.JournalId != detail.JournalId);

            _selectedId = next?.JournalId;
            _detail = null;

            // The owner reloads before navigating, so the queue behind the report is already
            // current.
            await OnChanged.InvokeAsync();

            if (result.IncidentId is { } incident)
            {
                GoTo($"/forms?form={incident}");
                return;
            }

            // The hold-back succeeded but the report did not open. Say so, rather than leave
            // the writer with nothing in front of them and no idea the hold-back did happen.
            _error = JournalQueueWords.HeldNotReported(result.IncidentRefused ?? string.Empty);
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Navigates to a route, through the hosting window's hub when this runs inside one.
    /// </summary>
    private void GoTo(string route)
    {
        // Inside a closable window the hub navigates the host. Otherwise the browser's own
        // navigation is used.
        if (Lifetime is not null)
        {
            Hub.RequestNavigate(route);
        }
        else
        {
            Nav.NavigateTo(route);
        }
    }

    /// <summary>
    /// Takes back the last decision while its notice is still shown.
    /// </summary>
    private async Task UndoAsync()
    {
        if (_flash is not { } flash || _busy)
        {
            return;
        }

        _busy = true;
        _error = null;

        try
        {
            var result = await Api.UndoJournalDecisionAsync(flash.Ids);

            if (result.Refused.Count > 0)
            {
                // A part-done undo says what did not, rather than nothing.
                _error = string.Join(" ", result.Refused);
            }

            // The notice is cleared even when part of the undo was refused, so the same undo
            // cannot be sent twice.
            _flash = null;

            if (result.Done.Count > 0)
            {
                // The entry is back on Waiting, so that is the page to show.
                _approved = null;

                // Picking the tab clears the selection and detail. For that reason the undone
                // entry is selected only afterwards.
                if (_tab != JournalQueueTab.Waiting)
                {
                    await PickTabAsync(JournalQueueTab.Waiting);
                }

                // Only the first undone entry is selected, even when several came back.
                _selectedId = result.Done[0];
                _detail = null;
            }

            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>Pins or unpins the selected entry.</summary>
    private async Task PinSelectedAsync()
    {
        if (_detail is not { } detail || _busy)
        {
            return;
        }

        if (await PinAsync(detail.JournalId, !detail.Pinned))
        {
            // The local flag flips only once the server accepts the pin. A failed call leaves the
            // label as it was.
            detail.Pinned = !detail.Pinned;
            await OnChanged.InvokeAsync();
        }
    }

    /// <summary>
    /// Pins or unpins one of the other entries shown below the open one. Like pinning the open
    /// entry, this does not take it out of any queue.
    /// </summary>
    private async Task PinOtherAsync(JournalOtherEntryDto other)
    {
        if (_busy)
        {
            return;
        }

        if (await PinAsync(other.JournalId, !other.Pinned))
        {
            other.Pinned = !other.Pinned;
        }
    }

    /// <summary>
    /// This sets _busy itself. The callers check _busy first, so two pins cannot overlap.
    /// </summary>
    private async Task<bool> PinAsync(int journalId, bool pinned)
    {
        _busy = true;
        _error = null;

        try
        {
            await Api.PinJournalAsync(journalId, pinned);
            return true;
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            return false;
        }
        finally
        {
            _busy = false;
        }
    }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Inject] private NavigationManager Nav { get; set; } = null!;
}
