/*
 * Drives a side dialog for one planned, blocked-out stretch of time: creating it, showing someone
 * else's, editing or removing your own, and recording your own as per-client service entries. Each
 * new Request resets the private fields, loads the block and its lookup lists through the API, and
 * picks a view; a counter (_seq) makes replies to an older request drop themselves. Clicks and
 * keys change the same private fields that the hand-built render tree reads back, and the save,
 * remove and record calls report success through OnChanged and then OnClose. A snapshot string of
 * what was typed tells the editor registry when unsaved typing is held. After each render the
 * dialog moves focus and attaches or releases a JavaScript list walker, and disposal releases that
 * and the tracking.
 */
using System.Globalization;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>Block out time, read it back, and record it as worked.</summary>
/// <remarks>
/// Four views share the dialog:
/// <list type="bullet">
///   <item><b>New</b> — block out a time of your own.</item>
///   <item><b>Read</b> — someone else's block, which you cannot change.</item>
///   <item><b>Edit</b> — rename, note, move or remove one of your own times.</item>
///   <item><b>Record</b> — turn your time into the work you did: one service entry per client.</item>
/// </list>
/// </remarks>
public class PlannedDrawer : ComponentBase, IAsyncDisposable
{
    /// <summary>Told while the dialog holds typing that is not saved yet.</summary>
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    /// <summary>
    /// Used only to import the drawer's JavaScript module, which then drives keyboard walking
    /// through an open list.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = default!;
    /// <summary>
    /// Every read and write goes through this client: the block, its names, the day's choices, and
    /// the save, remove, drop-name and record calls.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The planned time to show, to edit, or to record. Null while closed.</summary>
    [Parameter] public PlannedSlide? Request { get; set; }

    /// <summary>The signed-in staff member's centre.</summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;
    /// <summary>
    /// Invoked by CloseAsync, which does nothing while a call is in flight, and after a save, a
    /// removal or a record that every client accepted.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>Something changed. The page reloads what it shows.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>Hand the time over to another drawer.</summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>
    /// Its Closed value is handed to the editor registry in OnInitialized; with no cascade, the
    /// default value goes instead.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Chosen in OnParametersSetAsync: a request without an id opens New; a loaded block that is
    /// Mine opens Edit when the request asks for it and Record otherwise; anyone else's block, or a
    /// failed load, opens Read.
    /// </summary>
    private enum View
    {
        /// <summary>
        /// The only view reached from a request that carries no id, and the only one that shows the
        /// Who section.
        /// </summary>
        New,
        /// <summary>
        /// Reached either from a request with Edit set or, in place, from Record through EditBlock.
        /// </summary>
        Edit,
        /// <summary>Record the time as work you did.</summary>
        Record,
        /// <summary>Someone else's block.</summary>
        Read,
    }

    /// <summary>
    /// The last Request handled. OnParametersSetAsync compares with == and returns early on a
    /// match, so a parent rerender that passes the same request keeps what has been typed.
    /// </summary>
    private PlannedSlide? _for;
    /// <summary>
    /// Decides which body and footer the render methods draw and which loads follow the open.
    /// </summary>
    private View _view;

    /// <summary>
    /// The loaded block; null for New, while loading and after a failed load. Read and Record draw
    /// nothing in the body without it, and RemoveAsync, RecordAsync and ChoicesAsync return early
    /// on null.
    /// </summary>
    private ApptPlannedTimeDto? _block;
    /// <summary>
    /// Null until the name list arrives, which shows "Reading your names…"; after a failed load it
    /// is an empty list, which shows "Type a name for this time" instead.
    /// </summary>
    private List<ApptPlannedNameDto>? _names;
    /// <summary>
    /// The clients and offices for the block's day. It is only fetched for the Record view, so
    /// OwnOffice, ClientOptions and the Where section see null in any other view.
    /// </summary>
    private ApptBookChoicesDto? _choices;
    /// <summary>
    /// Per-client refusals from the last record call. Every change to the entries, the split or a
    /// row's minutes empties it, so no reason stays beside a row it no longer describes.
    /// </summary>
    private List<ApptPlannedRefusalDto> _refused = [];
    /// <summary>
    /// One search box text shared by whichever picker is open; opening, closing or picking from a
    /// list resets it to empty.
    /// </summary>
    private string? _query = "";

    /// <summary>
    /// The block's name as typed or picked in New and Edit, tidied through PlannedTimeRules.Tidy
    /// before it is shown or saved.
    /// </summary>
    private string? _name;
    /// <summary>
    /// Notes for the block itself, saved with SavePlannedAsync; separate from the notes given to
    /// recorded entries.
    /// </summary>
    private string? _notes;
    /// <summary>
    /// Notes sent with every entry by RecordAsync; reset to null for each new request.
    /// </summary>
    private string? _recordNotes;
    /// <summary>
    /// The single message shown in the footer. Load, save, remove and record failures land here,
    /// and so does the removal confirmation prompt.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// With _end, the times being edited in New and Edit and sent by SaveAsync. Record and Read
    /// show and use the loaded block's own times instead.
    /// </summary>
    private DateTime _start;
    private DateTime _end;
    /// <summary>
    /// Raised once per new request. Each load captures its own copy and compares it after every
    /// await, so a reply to a request that has since been replaced neither writes state nor changes
    /// the view.
    /// </summary>
    private int _seq;
    /// <summary>
    /// True only while GetPlannedAsync runs for the current request; the body shows a status line
    /// and the footer offers only Close.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// True while save, remove or record is in flight. It disables CloseAsync, CanSave, CanRecord
    /// and EditBlock, and hides unsaved typing from the registry.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Whether the last render was open, so the panel takes focus only on the render where the
    /// dialog goes from closed to open.
    /// </summary>
    private bool _wasOpen;
    /// <summary>
    /// Set by the first Remove press; the second press then removes. It goes back to false only
    /// when a new request arrives.
    /// </summary>
    private bool _confirmRemove;
    /// <summary>
    /// Asks the next render to put focus back on the toggle of the list just closed or picked from.
    /// </summary>
    private bool _focusBack;
    /// <summary>
    /// Whether a list was open at the last render, so the JavaScript walker is attached or released
    /// only on the render where that changes.
    /// </summary>
    private bool _listWasOpen;
    /// <summary>
    /// The Typing snapshot taken when a view opened; null until the first one. HoldsTyping compares
    /// the current Typing against it.
    /// </summary>
    private string? _openedAs;

    /// <summary>
    /// The dialog element, focused when it opens; its tabindex of -1 makes it focusable.
    /// </summary>
    private ElementReference _panel;
    /// <summary>
    /// The open list's container. Every picker captures into this one field, which works because
    /// only one list is open at a time.
    /// </summary>
    private ElementReference _listRef;
    private ElementReference _nameToggle;
    private ElementReference _kindToggle;
    private ElementReference _clientToggle;
    /// <summary>
    /// The imported module, loaded on the first list opened and kept until DisposeAsync.
    /// </summary>
    private IJSObjectReference? _js;
    /// <summary>
    /// The handle walkList returned for the list that is open now; null when none is open.
    /// </summary>
    private IJSObjectReference? _walk;
    /// <summary>
    /// The editor registry registration made in OnInitialized and disposed in DisposeAsync.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>The clients the time is divided between, in the order they were chosen.</summary>
    private sealed class Entry { public int ClientId { get; init; } public string Name { get; init; } = ""; public int Minutes { get; set; } }
    /// <summary>
    /// Their order is kept: Even and Spans receive the minutes in this order, so adding or removing
    /// a row can change which client gets which share and which part of the block.
    /// </summary>
    private readonly List<Entry> _entries = [];

    /// <summary>Which shift type the time is recorded as.</summary>
    private int _kindId;

    /// <summary>How the whole block is split across those clients. Zero is set by hand.</summary>
    private int _split = 30;

    /// <summary>
    /// The option values are parsed with int.Parse in SplitAsync, so each one must stay an integer
    /// string; "0" is the by-hand mode that shows a minutes picker on every row.
    /// </summary>
    private static readonly DsSegment.Option[] SplitOptions =
    [
        new DsSegment.Option("30", "30 minutes", null, null, false),
        new DsSegment.Option("60", "1 hour", null, null, false),
        new DsSegment.Option("0", "Set each one", null, null, false),
    ];

    /// <summary>Your office, recorded with the time.</summary>
    /// <remarks>Read from your own row on the staff list, or the only office there is.</remarks>
    private ApptPlaceChoiceDto? OwnOffice
    {
        // Your office is the one your staff row points at, if that office is among the day's
        // offices; failing that, the only office when there is exactly one; otherwise null, and
        // the Where section asks you to pick.
        get
        {
            // Example: your row has OfficeId 7 and the offices include 7, so that office is
            // returned even when there are several; with no matching row or office, the count test
            // decides.
            if (_choices is { } c
                && c.Staff.FirstOrDefault(s => s.Id == Centre.Viewer.UserId)?.OfficeId is { } mine
                && c.Offices.FirstOrDefault(o => o.Id == mine) is { } office)
                return office;
            // Null also while _choices has not loaded, so outside Record this is always null.
            return _choices?.Offices.Count == 1 ? _choices.Offices[0] : null;
        }
    }

    /// <summary>Chosen when you have more than one office and none of them is your own.</summary>
    private int? _officeId;

    /// <summary>
    /// The blank "Pick the office…" option has an empty value, which fails to parse and sets null;
    /// with offices but no own office, that keeps CanRecord false.
    /// </summary>
    private void OfficePicked(ChangeEventArgs e) =>
        _officeId = int.TryParse(e.Value?.ToString(), out int id) ? id : null;

    /// <summary>
    /// Open means a request is held; closing is the parent setting Request back to null.
    /// </summary>
    private bool IsOpen => Request is not null;

    /// <summary>Everything typed into the dialog, as one string to compare against.</summary>
    private string Typing() =>
        string.Join("|", _view, _name, _notes, _start.Ticks, _end.Ticks, _recordNotes, _kindId,
            string.Join(",", _entries.Select(e => e.ClientId + ":" + e.Minutes)));

    /// <summary>
    /// Typing joins the view, name, notes, both times' ticks, record notes, kind and each entry's
    /// client and minutes. Example: opening Edit takes the snapshot; renaming the block makes
    /// Typing differ, so this turns true until the snapshot is taken again. Read, loading, busy and
    /// the time before the first snapshot never count.
    /// </summary>
    private bool HoldsTyping =>
        IsOpen && !_busy && !_loading && _view != View.Read && _openedAs is not null && Typing() != _openedAs;

    /// <summary>
    /// Registers once per component, not per request, so the same registration serves every time
    /// the drawer opens.
    /// </summary>
    protected override void OnInitialized()
    {
        // The registry gets a function that answers with the heading's kind while unsaved typing
        // is held and null otherwise; it is given Lifetime's Closed value, or the default when
        // nothing cascades.
        _tracked = Editors.Track(() => HoldsTyping ? HeadKind : null, Lifetime?.Closed ?? default);
    }

    /// <summary>Which shift types may be recorded against — Coordination ones, offices first.</summary>
    private IReadOnlyList<ApptKindDto> RecordKinds =>
        Centre.Kinds
            .Where(k => k.Category == WorkCategory.Coordination)
            .OrderBy(k => k.Name.Contains("Office", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .ThenBy(k => k.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Null when _kindId is not one of the recordable kinds, for example 0 when the centre has no
    /// Coordination kind; CanRecord then stays false and RenderRecord shows a warning.
    /// </summary>
    private ApptKindDto? RecordKind => RecordKinds.FirstOrDefault(k => k.Id == _kindId);

    /// <summary>The kind, stated rather than only coloured, with whether it is paid and claimed.</summary>
    private static string KindSub(ApptKindDto k) =>
        "Coordination" + (k.Paid ? " · paid" : " · not paid") + (k.Billable ? " · claimed" : " · not claimed");

    /// <summary>Your clients not yet in the list, matching the search.</summary>
    private IReadOnlyList<ApptClientChoiceDto> ClientOptions =>
        (_choices?.Clients ?? [])
            .Where(c => !c.IsTest)
            .Where(c => _entries.All(e => e.ClientId != c.Id))
            .Where(c => DrawerSearch.Matches(_query, c.Name, c.Address))
            .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>How many entries, and how much of the block they take.</summary>
    private string EntriesChip => _block is { } b
        ? $"{_entries.Count} {(_entries.Count == 1 ? "entry" : "entries")} · {Hours(_entries.Sum(e => e.Minutes))} h of {Hours((int)(b.End - b.Start).TotalMinutes)} h"
        : "";

    /// <summary>Minutes as hours, to one place.</summary>
    private static string Hours(int minutes) =>
        (minutes / 60.0).ToString("0.0", CultureInfo.InvariantCulture);

    /// <summary>Fifteen minutes a step, and never more than the block has left once the other rows are counted.</summary>
    /// <remarks>The row's own minutes stay on offer even when they are more than that.</remarks>
    private IEnumerable<int> MinuteChoices(int at)
    {
        // With no loaded block there is nothing to divide, so no choices are offered.
        if (_block is not { } b) yield break;
        // Every other row's minutes, so each row's ceiling shrinks as the others grow.
        int others = _entries.Where((_, i) => i != at).Sum(e => e.Minutes);
        // Example: a 120-minute block with the other rows holding 75 minutes leaves at most 45
        // here.
        int most = (int)(b.End - b.Start).TotalMinutes - others;
        // Continuing the example, this yields 15, 30 and 45; when nothing is left, no step is
        // offered at all.
        for (int m = 15; m <= most; m += 15)
            yield return m;
        // If this row already holds more than the ceiling, for example 60 against 45, that value
        // is still yielded so the select can show the row's current minutes.
        if (_entries[at].Minutes > most)
            yield return _entries[at].Minutes;
    }

    /// <summary>
    /// Runs on every parameter set but does its work only when Request changes; the reset comes
    /// first so nothing from the previous open leaks into this one.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Same request as last time: keep everything typed.
        if (Request == _for) return;
        _for = Request;
        // A null request is the dialog closing; state is left as it is and the body is not
        // rendered.
        if (Request is not { } request) return;

        // Clears everything from the previous open; the name, notes and times are set below per
        // view.
        _failure = null;
        _refused = [];
        _list = Picker.None;
        _query = "";
        _busy = _confirmRemove = false;
        _entries.Clear();
        _recordNotes = null;
        _split = 30;
        // The block goes to null before loading so no view draws the previous block while the new
        // one is read.
        _block = null;
        // The new sequence value, captured for every await below and handed to NamesAsync and
        // ChoicesAsync.
        int seq = ++_seq;

        // New is start - end and a name you can change later; the name picker is open straight away.
        if (request.Id is not { } id)
        {
            // New needs no load: the times come from the request, the name list loads afterwards.
            _view = View.New;
            // Without a given start, the default is nine o'clock on the day after the centre's
            // current date.
            _start = request.Start ?? Centre.Now.Date.AddDays(1).AddHours(9);
            // A given end is used only when it is after the start; otherwise the time lasts an
            // hour, for example 09:00 becomes 09:00–10:00.
            _end = request.End is { } e && e > _start ? e : _start.AddHours(1);
            _name = _notes = null;
            // The name picker opens straight away, since a new time has no name yet.
            _list = Picker.Name;
            // The snapshot is taken before the name list arrives, so its arrival never counts as
            // typing.
            _openedAs = Typing();
            // Awaited last, after the view and snapshot are ready; the render before it shows
            // "Reading your names…".
            await NamesAsync(seq);
            return;
        }

        // Cleared in finally only by the request that still owns it.
        _loading = true;
        try
        {
            // Reads the block by id; any exception is shown in the footer.
            ApptPlannedTimeDto block = await Api.GetPlannedAsync(id);
            // A newer request has started; drop this block without touching state.
            if (seq != _seq) return;
            _block = block;
            // Anyone else's block is Read whatever the request asked; your own opens Edit only
            // when the request says so, Record otherwise.
            _view = block.Mine ? (request.Edit ? View.Edit : View.Record) : View.Read;
            _name = block.Name;
            _notes = block.Notes;
            (_start, _end) = (block.Start, block.End);

            // A default kind, so opening the record view already shows something chosen.
            _kindId = RecordKinds.FirstOrDefault()?.Id ?? 0;
        }
        catch (Exception error)
        {
            // A failure from an old request is dropped so it cannot overwrite the current one.
            if (seq != _seq) return;
            _failure = error.ToUserMessage();
            // Read has no form and its footer offers only Close, with the failure shown above it.
            _view = View.Read;
        }
        finally
        {
            // A newer request may have set _loading itself, so an old one must not clear it.
            if (seq == _seq) _loading = false;
        }
        // The finally block ran for a stale request too; stop before the snapshot and loads.
        if (seq != _seq) return;

        // Snapshot after the loaded values are in place, so loading them never counts as typing.
        _openedAs = Typing();
        // Edit needs the name list for its picker; Record needs the day's clients and offices
        // instead.
        if (_view == View.Edit) await NamesAsync(seq);
        if (_view == View.Record) await ChoicesAsync(seq);
    }

    /// <summary>
    /// Fills _names for the name picker; seq guards against the reply landing after another request
    /// has begun.
    /// </summary>
    private async Task NamesAsync(int seq)
    {
        try
        {
            List<ApptPlannedNameDto> names = await Api.GetPlannedNamesAsync();
            // Only the current request's reply is kept.
            if (seq == _seq) _names = names;
        }
        catch (Exception)
        {
            // A new name still saves: naming a time does not need the list.
            if (seq == _seq) _names = [];
        }
    }

    /// <summary>Your clients and offices for the block's day, so the time can be put in against them.</summary>
    private async Task ChoicesAsync(int seq)
    {
        // Needs the loaded block's date; without a block there is nothing to ask for.
        if (_block is not { } block) return;
        try
        {
            // Asked for the day of the block's start, so clients and offices match that day.
            ApptBookChoicesDto choices = await Api.GetAppointmentChoicesAsync(block.Start.Date);
            if (seq == _seq) _choices = choices;
        }
        catch (Exception error)
        {
            // A failure is shown in the footer; _choices stays null, so the client list keeps
            // showing "Reading your clients…".
            if (seq == _seq) _failure = error.ToUserMessage();
        }
    }

    /// <summary>
    /// At most one list is open at a time; which one it is also steers where focus returns and
    /// which toggle reads as expanded.
    /// </summary>
    private enum Picker { None, Name, Kind, Client }

    private Picker _list;

    /// <summary>
    /// Opens a picker, or closes it when it is the one already open.
    /// </summary>
    private void Toggle(Picker p)
    {
        // Pressing another picker's toggle switches straight to that picker.
        _list = _list == p ? Picker.None : p;
        // Each open starts with an empty search so no earlier filter carries over.
        _query = "";
    }

    /// <summary>
    /// Bound on every list container, which also stops keydown from bubbling, so Escape closes only
    /// the list and not the dialog.
    /// </summary>
    private void ListKey(KeyboardEventArgs e)
    {
        // Any other key is left for the list's own inputs and the JavaScript walker.
        if (e.Key != "Escape") return;
        _list = Picker.None;
        // Focus goes back to the toggle that opened the list on the next render.
        _focusBack = true;
    }

    /// <summary>What you typed, when what you typed is a name that is not there yet.</summary>
    private string? NewName =>
        PlannedTimeRules.Tidy(_query) is { Length: > 0 } typed
            && (_names ?? []).All(n => !PlannedTimeRules.Same(n.Name, typed))
            ? typed : null;

    /// <summary>
    /// Closes the list and clears the search; nothing is saved until SaveAsync.
    /// </summary>
    private void PickName(string name)
    {
        // Stored tidied, so the heading, the chip and the save all see the same text.
        _name = PlannedTimeRules.Tidy(name);
        _list = Picker.None;
        _query = "";
        // Focus returns to the name toggle after the render.
        _focusBack = true;
    }

    /// <summary>
    /// Example: with names "Admin" and "Admin meeting", typing "adm" offers a new name that Same
    /// does not match to the first option, so Enter keeps "adm"; when no new name is offered,
    /// including an empty search, Enter takes the first listed name.
    /// </summary>
    private Task NameSearchKeyAsync(KeyboardEventArgs e)
    {
        // Enter keeps what you have typed rather than throwing it away for the first name that
        // happens to match it.
        if (e.Key != "Enter") return Task.CompletedTask;
        // The first option also wins when Same finds it equal to the typed text, even though a new
        // name is on offer.
        if (NameOptions.FirstOrDefault() is { } first && (NewName is null || PlannedTimeRules.Same(first.Name, _query)))
            PickName(first.Name);
        else if (NewName is { } typed)
            PickName(typed);
        // Any key other than Enter does nothing here.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Drops one name from your list on the server and then from the local list; the block's own
    /// name is left as it is.
    /// </summary>
    private async Task DropNameAsync(string name)
    {
        try
        {
            // The local list is filtered only after the server accepts the drop.
            await Api.DropPlannedNameAsync(new ApptPlannedNameDropRequest { Name = name });
            // Every entry Same treats as equal to the dropped name goes, not only the exact text.
            _names = _names?.Where(n => !PlannedTimeRules.Same(n.Name, name)).ToList();
        }
        catch (Exception error)
        {
            // A refused drop leaves the list untouched and shows the reason in the footer.
            _failure = error.ToUserMessage();
        }
    }

    /// <summary>The names matching the search.</summary>
    private IReadOnlyList<ApptPlannedNameDto> NameOptions =>
        (_names ?? []).Where(n => DrawerSearch.Matches(_query, n.Name)).ToList();

    /// <summary>
    /// Only sets the kind in the form; the choice is sent when RecordAsync runs.
    /// </summary>
    private void PickKind(int id)
    {
        _kindId = id;
        _list = Picker.None;
        _focusBack = true;
    }

    /// <summary>Enter in the client search adds the first match.</summary>
    private Task ClientSearchKeyAsync(KeyboardEventArgs e) =>
        e.Key == "Enter" && ClientOptions.FirstOrDefault() is { } first ? AddClientAsync(first) : Task.CompletedTask;

    /// <summary>Put one of your clients in, leaving the rest of what you have typed alone.</summary>
    private Task AddClientAsync(ApptClientChoiceDto c)
    {
        // A new row starts with zero minutes; Spread below gives it its time.
        _entries.Add(new Entry { ClientId = c.Id, Name = c.Name });
        _query = "";
        _list = Picker.None;
        _focusBack = true;
        // The split is recomputed on every add, so in an even split every row's minutes can
        // change.
        Spread();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes one client by position, and only when the position is within the list.
    /// </summary>
    private Task DropAsync(int at)
    {
        // An out-of-range position skips the removal; Spread still runs.
        if (at >= 0 && at < _entries.Count) _entries.RemoveAt(at);
        // In an even split all shares are recomputed; by hand, the remaining rows keep their
        // minutes and only rows at zero are filled.
        Spread();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called by the split segment with 30, 60 or 0.
    /// </summary>
    private Task SplitAsync(int each)
    {
        // Switching to 0 keeps the minutes the even split last gave, and Spread by hand then fills
        // only rows at zero.
        _split = each;
        Spread();
        return Task.CompletedTask;
    }

    /// <summary>One entry's own minutes, for a time not shared equally.</summary>
    private Task MinutesAsync(int at, ChangeEventArgs e)
    {
        // Sets one row's minutes from its select; a value that does not parse, or a position past
        // the end, leaves the row as it is.
        if (at < _entries.Count && int.TryParse(e.Value?.ToString(), out int m)) _entries[at].Minutes = m;
        // Any reason from the last record no longer matches the edited minutes.
        _refused = [];
        return Task.CompletedTask;
    }

    /// <summary>Divides the block across the clients — by the chosen share each, or by hand.</summary>
    /// <remarks>By hand, each client without time takes up to half an hour of what is left.</remarks>
    private void Spread()
    {
        // Earlier refusals no longer describe the new split.
        _refused = [];
        // Without the loaded block's length there is nothing to divide.
        if (_block is not { } b) return;
        // An even split: shares of the chosen size come from PlannedTimeRules.Even in row order.
        if (_split > 0)
        {
            // Given the block's two ends, the number of rows and the share size.
            IReadOnlyList<int> shares = PlannedTimeRules.Even(b.Start, b.End, _entries.Count, _split);
            // Rows past the end of the returned shares get zero, which shows "No time left in the
            // block" and keeps CanRecord false.
            for (int i = 0; i < _entries.Count; i++) _entries[i].Minutes = i < shares.Count ? shares[i] : 0;
            return;
        }
        // By hand: what the block has left after every row that already holds time.
        int left = (int)(b.End - b.Start).TotalMinutes - _entries.Where(e => e.Minutes > 0).Sum(e => e.Minutes);
        // Example: a 90-minute block with rows of 45, 0 and 0 leaves 45; the first empty row takes
        // min(30, 45) = 30 and the second takes min(30, 15) = 15.
        foreach (Entry e in _entries.Where(e => e.Minutes == 0))
        {
            // The remainder is cut down to whole quarter hours first, so 50 left gives 45 and then
            // 30, while 10 left gives 0.
            e.Minutes = Math.Min(30, left - left % 15);
            left -= e.Minutes;
        }
    }

    /// <summary>Move both ends together by whole days.</summary>
    private void Day(int days)
    {
        (_start, _end) = (_start.AddDays(days), _end.AddDays(days));
    }

    /// <summary>A date typed into the date field moves the time to that day.</summary>
    private void DateTyped(ChangeEventArgs e)
    {
        // Only the ISO day the date field sends is accepted; anything else leaves the times as
        // they are.
        if (!DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day)) return;
        // Both ends move by the same whole number of days, so the time of day and length stay.
        // Example: 09:00–10:00 on Monday, typing Wednesday's date moves both by two days.
        Day((day.Date - _start.Date).Days);
    }

    /// <summary>
    /// DrawerTimes.MoveStart returns both ends, so moving the start can move the end as well.
    /// </summary>
    private void StartChanged(DateTime value) => (_start, _end) = DrawerTimes.MoveStart(_start, _end, value);

    /// <summary>
    /// An end at or before the start is read as the next day. Example: with a 22:00 start, an end
    /// of 06:00 on the start's date becomes 06:00 the following day.
    /// </summary>
    private void EndChanged(DateTime value) => _end = value <= _start ? value.AddDays(1) : value;

    // ----- Save --------------------------------------------------------------------------------

    /// <summary>Hands the time over to the booking drawer when another kind is picked.</summary>
    private Task KindSegAsync(BookKindSeg.Mode mode)
    {
        // Picking booking or supervision hands the times over to another drawer through OnSlide
        // with you as the only staff member; picking block out again does nothing.
        if (mode != BookKindSeg.Mode.BlockOut)
            return OnSlide.InvokeAsync(new BookSlide(new BookSeed
            {
                Start = _start,
                End = _end,
                StaffIds = [Centre.Viewer.UserId],
                Supervision = mode == BookKindSeg.Mode.Supervision,
            }));
        // Block out is this drawer already, so nothing changes.
        return Task.CompletedTask;
    }

    /// <summary>Put your own block back on screen to change it, without closing anything.</summary>
    private void EditBlock()
    {
        // Only your own loaded block, and not while a call runs.
        if (_busy || _block is null) return;
        // Switches Record to Edit in place: the request stays the same, so OnParametersSetAsync
        // does not run again.
        _view = View.Edit;
        _failure = null;
        _list = Picker.None;
        // The snapshot is retaken because Typing includes the view, so the switch itself would
        // otherwise read as unsaved typing.
        _openedAs = Typing();
        // Not awaited; the names arrive later under the current sequence value and the picker
        // shows "Reading your names…" until then.
        _ = NamesAsync(_seq);
    }

    /// <summary>
    /// Creates or updates the block from the form; on success the page reloads and the dialog
    /// closes.
    /// </summary>
    private async Task SaveAsync()
    {
        // The same test that disables the save button.
        if (!CanSave) return;
        // Busy holds off Close, a second save and the registry's unsaved-typing report until the
        // call returns.
        _busy = true;
        _failure = null;
        try
        {
            // Only Edit sends the block's id, so New always creates; Version is the loaded
            // block's, or 0 when there is none.
            var result = await Api.SavePlannedAsync(new ApptPlannedSaveRequest
            {
                Id = _view == View.Edit ? _block?.Id : null,
                Version = _block?.Version ?? 0,
                Name = PlannedTimeRules.Tidy(_name),
                Start = _start,
                End = _end,
                Notes = _notes,
            });
            // A refusal the server states comes back as a message; the dialog stays open on it
            // with the typing kept.
            if (result.Problem is { } refused)
            {
                _failure = refused;
                return;
            }
            // The page is told to reload before the dialog is closed.
            await OnChanged.InvokeAsync();
            await OnClose.InvokeAsync();
        }
        catch (Exception error)
        {
            _failure = error.ToUserMessage();
        }
        finally
        {
            // Cleared on every outcome, so a failure leaves the form usable again.
            _busy = false;
        }
    }

    /// <summary>Take the block off the roster.</summary>
    /// <remarks>The first press asks <b>Remove it</b> rather than removing it, so a misclick costs a click.</remarks>
    private async Task RemoveAsync()
    {
        // Only your own loaded block can be removed, and not while another call runs.
        if (_busy || _block is not { } block) return;
        // The first press only asks; the footer message and the button's "Remove it" label come
        // from this flag.
        if (!_confirmRemove)
        {
            _confirmRemove = true;
            // The prompt uses the same footer slot as failures, so a later failure replaces it.
            _failure = "Remove this blocked-out time? Press Remove it to confirm.";
            return;
        }
        // From here the second press removes.
        _busy = true;
        _failure = null;
        try
        {
            // Sent with the loaded version, or 0 when the block has none.
            var result = await Api.RemovePlannedAsync(new ApptPlannedRemoveRequest
            {
                Id = block.Id,
                Version = block.Version ?? 0,
            });
            // A stated refusal keeps the dialog open; the confirmation flag stays set, so the next
            // press removes straight away.
            if (result.Problem is { } refused)
            {
                _failure = refused;
                return;
            }
            // The page reloads first, then the dialog closes.
            await OnChanged.InvokeAsync();
            await OnClose.InvokeAsync();
        }
        catch (Exception error)
        {
            _failure = error.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>Turns the time into service entries — one per client.</summary>
    /// <remarks>
    /// What cannot be recorded comes back with each client's own reason, and the dialog stays open
    /// on it.
    /// </remarks>
    private async Task RecordAsync()
    {
        // The loaded block is needed for its id and version; CanRecord covers the rest.
        if (!CanRecord || _block is not { } block) return;
        _busy = true;
        _failure = null;
        // Earlier refusals are cleared so only this call's reasons show beside the rows.
        _refused = [];
        try
        {
            // Every entry goes with the same kind, notes and place; each row sends only its client
            // and minutes.
            ApptPlannedRecordResultDto result = await Api.RecordPlannedAsync(new ApptPlannedRecordRequest
            {
                Id = block.Id,
                Version = block.Version ?? 0,
                PlaceId = OwnOffice is null ? _officeId : null,
                KindId = _kindId,
                Notes = _recordNotes,
                Entries = _entries.Select(e => new ApptPlannedEntryDto { ClientId = e.ClientId, Minutes = e.Minutes }).ToList(),
            });
            // Some entries may have been recorded even where others were refused; the page
            // reloads for those, and the dialog stays open on the rest.
            _refused = result.Refused;
            // Some clients refused: the message shows, and if any entry was recorded (Keys not
            // empty) the page reloads for those while the dialog stays open on the rest.
            if (result.Problem is { } refused)
            {
                _failure = refused;
                if (result.Keys.Count > 0) await OnChanged.InvokeAsync();
            }
            else
            {
                // Everything was recorded: reload and close.
                await OnChanged.InvokeAsync();
                await OnClose.InvokeAsync();
            }
        }
        catch (Exception error)
        {
            // An exception leaves the refusals empty and shows the message in the footer.
            _failure = error.ToUserMessage();
        }
        finally
        {
            // Cleared on every outcome so the record button can be pressed again.
            _busy = false;
        }
    }

    /// <summary>
    /// While a call is in flight, closing does nothing, so its result still lands in an open
    /// dialog.
    /// </summary>
    private Task CloseAsync() => _busy ? Task.CompletedTask : OnClose.InvokeAsync();

    /// <summary>Escape closes the dialog, unless a list is open to close first.</summary>
    private Task KeydownAsync(KeyboardEventArgs e) =>
        e.Key == "Escape" && _list == Picker.None ? CloseAsync() : Task.CompletedTask;

    /// <summary>
    /// Runs after every render: focus the panel on open, return focus after a pick, and attach or
    /// release the list walker when a list opens or closes.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            // The panel is focused only on the render that takes the dialog from closed to open.
            bool open = IsOpen;
            if (open && !_wasOpen) await _panel.FocusAsync(preventScroll: true);
            _wasOpen = open;

            // The flag is cleared before the await so that a later render does not focus again.
            if (_focusBack)
            {
                _focusBack = false;
                // In Record, the kind list returns focus to the kind toggle and anything else to
                // the client toggle; New and Edit return it to the name toggle.
                await (_view == View.Record ? (_list == Picker.Kind ? _kindToggle : _clientToggle) : _nameToggle).FocusAsync();
            }

            // Nothing to do unless a list has just opened or just closed.
            bool listOpen = _list != Picker.None;
            if (listOpen == _listWasOpen) return;
            _listWasOpen = listOpen;
            if (listOpen)
            {
                // The module is imported on the first list opened and then reused.
                _js ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-drawer.js");
                // The walker is handed the open list and the class that marks its options.
                _walk = await _js.InvokeAsync<IJSObjectReference>("walkList", _listRef, ".abk-pko");
                // The first input in the list, its search box, takes focus.
                await _js.InvokeVoidAsync("focusFirst", _listRef, "input");
                return;
            }
            // The list has just closed, so the walker goes with it.
            await ReleaseWalkAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Takes the handle out of the field before any await, so a second call during release finds
    /// nothing to release.
    /// </summary>
    private async Task ReleaseWalkAsync()
    {
        IJSObjectReference? walk = _walk;
        _walk = null;
        if (walk is null) return;
        try
        {
            // The walker is told to dispose on the JavaScript side before the .NET reference to it
            // is released.
            await walk.InvokeVoidAsync("dispose");
            await walk.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Ends tracking first, then releases the walker and the module; JavaScript failures and a lost
    /// circuit are swallowed here.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // The registry stops asking about unsaved typing.
        _tracked?.Dispose();
        await ReleaseWalkAsync();
        try
        {
            // The module exists only if a list was ever opened.
            if (_js is not null) await _js.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Used as aria-disabled; a null value leaves the attribute out of the markup.
    /// </summary>
    private string Busy => _busy ? "true" : null!;

    /// <summary>The heading's kind.</summary>
    private string HeadKind => _view switch
    {
        View.Record => "Record the time",
        View.Read => "Blocked-out time",
        _ => "Block out time",
    };

    /// <summary>
    /// New and Edit show the name being typed, or a placeholder while it is empty; Record and Read
    /// show the loaded block's name.
    /// </summary>
    private string HeadName => _view is View.New or View.Edit
        ? PlannedTimeRules.Tidy(_name) is { Length: > 0 } n ? n : "New blocked-out time"
        : _block?.Name ?? "Blocked-out time";

    /// <summary>What the dialog is about, as a screen reader announces it.</summary>
    private string DialogName => HeadKind + " · " + HeadName;

    /// <summary>
    /// New and Edit follow the live times; Record and Read use the loaded block and add its length,
    /// and show nothing before it loads.
    /// </summary>
    private string HeadSub => _view is View.New or View.Edit
        ? DrawerTimes.LongDate(_start) + " · " + SeriesRules.Span(_start, _end)
        : _block is not { } b
            ? ""
            : DrawerTimes.LongDate(b.Start) + " · " + SeriesRules.Span(b.Start, b.End) + " · " + BookingRules.Length((int)(b.End - b.Start).TotalMinutes) + " blocked out";

    /// <summary>What is wrong, where something is wrong.</summary>
    private string? Problem => _failure;

    /// <summary>
    /// PlannedTimeRules.Refusal judges the name, times and notes; null means nothing stands in the
    /// way.
    /// </summary>
    private bool CanSave => !_busy && PlannedTimeRules.Refusal(_name, _start, _end, _notes) is null;

    /// <summary>Recordable once the block has its clients, a kind to record it as, and an office where one is needed.</summary>
    private bool CanRecord => !_busy
        && _block is { } block
        && RecordKind is not null
        && _entries.Count > 0
        && _entries.All(e => e.Minutes > 0)
        && !(_choices is { Offices: { Count: > 0 } } && OwnOffice is null && _officeId is null)
        && PlannedTimeRules.EntriesRefusal(
            block.Start,
            block.End,
            _entries.Select(e => e.Minutes).ToList()) is null;

    // ----- Markup ------------------------------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The wrapper and panel always render, so the open state is a data attribute; the head,
        // body and foot render only while a request is held. Each method uses its own fixed range
        // of sequence numbers, which Blazor's diff relies on to match elements between renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap");
        builder.AddAttribute(2, "data-open", IsOpen ? "1" : "0");

        // A click on the backdrop closes, subject to the same busy check as the Close button.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "dscrim");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n");

        // The dialog panel; it is inert while closed and has tabindex -1 so OnAfterRenderAsync can
        // focus it.
        builder.OpenElement(7, "aside");
        builder.AddAttribute(8, "class", "drw abk-drw");
        builder.AddAttribute(9, "role", "dialog");
        builder.AddAttribute(10, "aria-modal", "true");
        builder.AddAttribute(11, "aria-label", DialogName);
        builder.AddAttribute(12, "tabindex", "-1");
        builder.AddAttribute(13, "inert", !IsOpen);
        // Escape here closes the dialog only when no list is open; lists stop their own keydown
        // from reaching it.
        builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeydownAsync));
        // Captured so the panel can be focused as it opens.
        builder.AddElementReferenceCapture(15, r => _panel = r);

        // Closed: no head, body or foot, so nothing inside the panel can be reached.
        if (Request is not null)
        {
            RenderHead(builder);

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "dbody abk");
            // While loading, only the status line shows, whatever the view.
            if (_loading)
                builder.AddMarkupContent(42, "<span class=\"abk-k\" role=\"status\">Reading the time…</span>");
            else if (_view == View.Read && _block is { } read)
                RenderRead(builder, read);
            else if (_view == View.Record && _block is { } block)
                RenderRecord(builder, block);
            else if (_view is View.New or View.Edit)
                RenderForm(builder);
            // With no loaded block, Read and Record fall through every branch and the body stays
            // empty.
            builder.CloseElement();
            builder.AddMarkupContent(472, "\n");

            // The footer renders in every view, including after a failed load.
            RenderFoot(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Heading, the block's name, its day and span, and the close button.
    /// </summary>
    private void RenderHead(RenderTreeBuilder builder)
    {
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "dhead");

        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "dhead-t");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "dhead-k");
        builder.AddContent(22, HeadKind);
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "dhead-n");
        builder.AddContent(26, HeadName);
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n");
        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "dhead-s");
        builder.AddContent(30, HeadSub);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n");

        // The close button is subject to the same busy check as every other way of closing.
        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "type", "button");
        builder.AddAttribute(34, "class", "dhead-x");
        builder.AddAttribute(35, "aria-label", "Close");
        builder.AddAttribute(36, "title", "Close");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddMarkupContent(38, "✕");
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(39, "\n");
    }

    /// <summary>
    /// Read view: what the planned time is, plus the block's notes when it has any.
    /// </summary>
    private static void RenderRead(RenderTreeBuilder builder, ApptPlannedTimeDto block)
    {
        builder.OpenElement(43, "section");
        builder.AddAttribute(44, "class", "abk-cd");
        builder.AddAttribute(45, "aria-labelledby", "pln-read");
        builder.AddMarkupContent(46, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"pln-read\">Blocked-out time</h3></div>\n");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "abk-cdb");
        builder.OpenElement(49, "span");
        builder.AddAttribute(50, "class", "abk-k");
        builder.AddContent(51, "Planned · not recorded");
        builder.AddContent(52, ". Nobody is paid and nothing is claimed for it.");
        builder.CloseElement();
        // Empty or missing notes show no paragraph.
        if (block.Notes is { Length: > 0 } notes)
        {
            builder.OpenElement(53, "p");
            builder.AddAttribute(54, "class", "dnote");
            builder.AddContent(55, notes);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Record view: the kind to record as, the clients and their minutes, the office where one is
    /// needed, and notes for every entry.
    /// </summary>
    private void RenderRecord(RenderTreeBuilder builder, ApptPlannedTimeDto block)
    {
        // Record as
        builder.OpenElement(56, "section");
        builder.AddAttribute(57, "class", "abk-cd");
        builder.AddAttribute(58, "aria-labelledby", "pln-as");
        builder.AddMarkupContent(59, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"pln-as\">Record as</h3></div>\n");
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "abk-cdb");
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "abk-fr");
        builder.AddMarkupContent(64, "<span class=\"abk-k\">Shift type</span>\n");
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "abk-wcs");

        // With a kind available, it shows as a card; without one, a warning replaces it and
        // CanRecord stays false.
        if (RecordKind is { } kind)
        {
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "abk-wc");
            builder.AddAttribute(69, "data-k", "t");
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "class", "abk-av abk-sw");
            builder.AddAttribute(72, "data-kc", kind.Colour);
            builder.AddAttribute(73, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddMarkupContent(74, "\n");
            builder.OpenElement(75, "span");
            builder.AddAttribute(76, "class", "abk-wcn");
            builder.OpenElement(77, "b");
            builder.AddContent(78, kind.Name);
            builder.CloseElement();
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "abk-k");
            builder.AddContent(81, KindSub(kind));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, "\n<span></span>");
            // The Change button appears only when there is another kind to switch to.
            if (RecordKinds.Count > 1)
            {
                builder.OpenElement(83, "button");
                builder.AddAttribute(84, "type", "button");
                builder.AddAttribute(85, "class", "abk-btn");
                builder.AddAttribute(86, "aria-label", "Change the shift type");
                builder.AddAttribute(87, "aria-expanded", _list == Picker.Kind ? "true" : "false");
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(Picker.Kind)));
                // Captured so focus can come back here after a kind is picked.
                builder.AddElementReferenceCapture(89, r => _kindToggle = r);
                builder.AddContent(90, "Change");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            // Shown when no Coordination kind exists, so nothing can be recorded.
            builder.AddMarkupContent(91, "<p class=\"dnote\" data-tone=\"warn\" role=\"note\">There is no Coordination shift type to record it as. An administrator adds one in Admin › Reference.</p>");
        }

        // The kind list, open only while the kind picker is.
        if (_list == Picker.Kind)
        {
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "abk-pkl");
            builder.AddAttribute(94, "data-field", "Shift type");
            builder.AddAttribute(95, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ListKey));
            // Keydown stops at the list, so Escape closes the list and not the dialog.
            builder.AddEventStopPropagationAttribute(96, "onkeydown", true);
            builder.AddElementReferenceCapture(97, r => _listRef = r);
            foreach (ApptKindDto option in RecordKinds)
            {
                // Marks the currently chosen kind as pressed.
                bool on = option.Id == _kindId;
                builder.OpenElement(98, "button");
                builder.AddAttribute(99, "type", "button");
                builder.AddAttribute(100, "class", "abk-pko");
                builder.AddAttribute(101, "data-on", on ? "1" : "0");
                builder.AddAttribute(102, "aria-pressed", on ? "true" : "false");
                builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickKind(option.Id)));
                builder.OpenElement(104, "span");
                builder.AddAttribute(105, "class", "abk-av abk-sw");
                builder.AddAttribute(106, "data-kc", option.Colour);
                builder.AddAttribute(107, "aria-hidden", "true");
                builder.CloseElement();
                builder.AddMarkupContent(108, "\n");
                builder.OpenElement(109, "span");
                builder.AddAttribute(110, "class", "abk-pkt");
                builder.OpenElement(111, "b");
                builder.AddContent(112, option.Name);
                builder.CloseElement();
                builder.OpenElement(113, "span");
                builder.AddAttribute(114, "class", "abk-k");
                builder.AddContent(115, KindSub(option));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(116, "\n");
        builder.AddMarkupContent(117, "<span class=\"abk-k\">Each client below becomes an entry of its own, claimed against that client's funding.</span>");
        builder.CloseElement();
        builder.CloseElement();

        // Clients
        builder.OpenElement(118, "section");
        builder.AddAttribute(119, "class", "abk-cd");
        builder.AddAttribute(120, "aria-labelledby", "pln-cl");
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "abk-cdh");
        builder.AddMarkupContent(123, "<h3 class=\"abk-cdt\" id=\"pln-cl\">Clients</h3>\n");
        builder.OpenElement(124, "span");
        builder.AddAttribute(125, "class", "abk-chip");
        builder.AddAttribute(126, "aria-live", "polite");
        builder.AddContent(127, EntriesChip);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(128, "\n");

        builder.OpenElement(129, "div");
        builder.AddAttribute(130, "class", "abk-cdb");
        builder.OpenElement(131, "div");
        builder.AddAttribute(132, "class", "abk-fr");
        builder.AddMarkupContent(133, "<span class=\"abk-k\" id=\"pln-split\">Each client gets</span>\n");
        // The split segment's value is the current split, shown as a string.
        builder.OpenComponent<DsSegment>(134);
        builder.AddComponentParameter(135, "Options", (IReadOnlyList<DsSegment.Option>)SplitOptions);
        builder.AddComponentParameter(136, "Value", _split.ToString());
        // Parsed straight to an integer; the options above all hold integer strings.
        builder.AddComponentParameter(137, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SplitAsync(int.Parse(v))));
        builder.AddComponentParameter(138, "Fill", true);
        builder.AddComponentParameter(139, "LabelledBy", "pln-split");
        builder.CloseComponent();
        builder.CloseElement();

        // Rows draw only once a client is in the list.
        if (_entries.Count > 0)
        {
            // The time windows for every row, worked out once per render from the block's start
            // and each row's minutes, in row order.
            var spans = PlannedTimeRules.Spans(block.Start, _entries.Select(e => e.Minutes));
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "abk-fr");
            builder.AddMarkupContent(142, "<span class=\"abk-k\">In the order you saw them</span>\n");
            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "abk-wcs");
            for (int i = 0; i < _entries.Count; i++)
            {
                // Copied because a for loop's variable is shared by every lambda made inside it;
                // without the copy each row's select and remove button would see the final index.
                int at = i;
                Entry entry = _entries[i];
                // A refusal from the last record is found by client id and shown on that row.
                string? refusal = _refused.FirstOrDefault(r => r.ClientId == entry.ClientId)?.Problem;

                builder.OpenElement(145, "div");
                builder.AddAttribute(146, "class", "abk-wc");
                builder.AddAttribute(147, "data-k", "t");
                builder.OpenElement(148, "span");
                builder.AddAttribute(149, "class", "abk-av");
                builder.AddAttribute(150, "aria-hidden", "true");
                builder.AddContent(151, DrawerSearch.Initials(entry.Name));
                builder.CloseElement();
                builder.AddMarkupContent(152, "\n");
                builder.OpenElement(153, "span");
                builder.AddAttribute(154, "class", "abk-wcn");
                builder.OpenElement(155, "b");
                builder.AddContent(156, entry.Name);
                builder.CloseElement();
                builder.AddMarkupContent(157, "\n");
                builder.OpenElement(158, "span");
                builder.AddAttribute(159, "class", "abk-k");
                // A row with zero minutes has no window to show, so it says the block is full
                // instead.
                builder.AddContent(160, entry.Minutes > 0
                    ? SeriesRules.Span(spans[at].Item1, spans[at].Item2) + " · " + BookingRules.Length(entry.Minutes)
                    : "No time left in the block");
                builder.CloseElement();
                if (refusal is not null)
                {
                    builder.OpenElement(161, "span");
                    builder.AddAttribute(162, "class", "abk-k");
                    builder.AddAttribute(163, "data-tone", "bad");
                    builder.AddAttribute(164, "role", "alert");
                    builder.AddContent(165, refusal);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Only the by-hand split lets each row pick its minutes.
                if (_split == 0)
                {
                    builder.OpenElement(166, "select");
                    builder.AddAttribute(167, "class", "abk-in");
                    builder.AddAttribute(168, "aria-label", "Time with " + entry.Name);
                    // The select shows the row's own minutes; MinuteChoices always includes them
                    // when they exceed the ceiling.
                    builder.AddAttribute(169, "value", entry.Minutes);
                    builder.AddAttribute(170, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ev => MinutesAsync(at, ev)));
                    // Quarter-hour steps up to what the other rows leave.
                    foreach (int minutes in MinuteChoices(at))
                    {
                        builder.OpenElement(171, "option");
                        builder.AddAttribute(172, "value", minutes);
                        builder.AddContent(173, BookingRules.Length(minutes));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(174, "<span></span>");
                }

                // Removing a row runs Spread again.
                builder.OpenElement(175, "button");
                builder.AddAttribute(176, "type", "button");
                builder.AddAttribute(177, "class", "abk-ib");
                builder.AddAttribute(178, "aria-label", "Take " + entry.Name + " off");
                builder.AddAttribute(179, "title", "Take " + entry.Name + " off");
                builder.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DropAsync(at)));
                builder.AddMarkupContent(181, "✕");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // The toggle that opens and closes the client list.
        builder.OpenElement(182, "div");
        builder.AddAttribute(183, "class", "abk-wcs");
        builder.OpenElement(184, "button");
        builder.AddAttribute(185, "type", "button");
        builder.AddAttribute(186, "class", "abk-pkc");
        builder.AddAttribute(187, "data-on", _list == Picker.Client ? "true" : "false");
        builder.AddAttribute(188, "aria-expanded", _list == Picker.Client ? "true" : "false");
        builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(Picker.Client)));
        // Captured so focus returns here after a client is added or the list closes.
        builder.AddElementReferenceCapture(190, r => _clientToggle = r);
        builder.AddMarkupContent(191, "<span class=\"abk-pki\" aria-hidden=\"true\">+</span>\n");
        builder.OpenElement(192, "span");
        builder.AddAttribute(193, "class", "abk-pkt");
        builder.OpenElement(194, "b");
        builder.AddContent(195, _entries.Count == 0 ? "Pick a client" : "Add a client");
        builder.CloseElement();
        builder.AddMarkupContent(196, "<span class=\"abk-k\">Each one is an entry of its own</span>");
        builder.CloseElement();
        builder.AddMarkupContent(197, "\n");
        builder.AddMarkupContent(198, "<span class=\"abk-sgbc\" aria-hidden=\"true\">▾</span>");
        builder.CloseElement();

        // The client list, open only while the client picker is.
        if (_list == Picker.Client)
        {
            // Evaluated once per render so the rows and the empty check see the same list.
            IReadOnlyList<ApptClientChoiceDto> options = ClientOptions;
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "abk-pkl");
            builder.AddAttribute(201, "data-field", "Client");
            builder.AddAttribute(202, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ListKey));
            builder.AddEventStopPropagationAttribute(203, "onkeydown", true);
            builder.AddElementReferenceCapture(204, r => _listRef = r);

            builder.OpenElement(205, "input");
            builder.AddAttribute(206, "class", "abk-in");
            builder.AddAttribute(207, "type", "search");
            builder.AddAttribute(208, "data-walk-lead");
            builder.AddAttribute(209, "placeholder", "Search clients");
            builder.AddAttribute(210, "aria-label", "Search clients");
            builder.AddAttribute(211, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ClientSearchKeyAsync));
            builder.AddAttribute(212, "value", BindConverter.FormatValue(_query));
            // The search updates on each keystroke, so the options filter as you type.
            builder.AddAttribute(213, "oninput", EventCallback.Factory.CreateBinder(this, v => _query = v, _query));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            // Clicking a client adds it straight away and closes the list.
            foreach (ApptClientChoiceDto client in options)
            {
                builder.OpenElement(214, "button");
                builder.AddAttribute(215, "type", "button");
                builder.AddAttribute(216, "class", "abk-pko");
                builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddClientAsync(client)));
                builder.OpenElement(218, "span");
                builder.AddAttribute(219, "class", "abk-av");
                builder.AddAttribute(220, "aria-hidden", "true");
                builder.AddContent(221, DrawerSearch.Initials(client.Name));
                builder.CloseElement();
                builder.AddMarkupContent(222, "\n");
                builder.OpenElement(223, "span");
                builder.AddAttribute(224, "class", "abk-pkt");
                builder.OpenElement(225, "b");
                builder.AddContent(226, client.Name);
                builder.CloseElement();
                builder.OpenElement(227, "span");
                builder.AddAttribute(228, "class", "abk-k");
                builder.AddContent(229, client.Address ?? "");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // No options: still loading when the day's choices have not arrived, otherwise nothing
            // matches the search.
            if (options.Count == 0)
            {
                builder.OpenElement(230, "span");
                builder.AddAttribute(231, "class", "abk-k abk-none");
                builder.AddAttribute(232, "role", "status");
                builder.AddAttribute(233, "data-search-empty");
                builder.AddContent(234, _choices is null ? "Reading your clients…" : "Nothing matches");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(235, "\n");
        builder.AddMarkupContent(236, "<span class=\"abk-k\">Time left with no client stays planned, and is not paid or claimed.</span>");
        builder.CloseElement();
        builder.CloseElement();

        // Where
        if (_choices is { } choices && choices.Offices is { Count: > 0 })
        {
            // Shown only when the day has offices.
            builder.OpenElement(237, "section");
            builder.AddAttribute(238, "class", "abk-cd");
            builder.AddAttribute(239, "aria-labelledby", "pln-where");
            builder.AddMarkupContent(240, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"pln-where\">Where</h3></div>\n");
            builder.OpenElement(241, "div");
            builder.AddAttribute(242, "class", "abk-cdb");
            builder.OpenElement(243, "div");
            builder.AddAttribute(244, "class", "abk-fr");
            // Your own office is stated rather than asked for; otherwise a select asks, and
            // PlaceId is sent from it.
            if (OwnOffice is { } own)
            {
                builder.OpenElement(245, "span");
                builder.AddAttribute(246, "class", "abk-k");
                builder.AddContent(247, "At ");
                builder.AddContent(248, own.Name);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(249, "<label class=\"abk-k\" for=\"pln-office\">Office</label>\n");
                builder.OpenElement(250, "select");
                builder.AddAttribute(251, "id", "pln-office");
                builder.AddAttribute(252, "class", "abk-in");
                // Empty while nothing is picked, matching the blank first option.
                builder.AddAttribute(253, "value", _officeId?.ToString() ?? "");
                builder.AddAttribute(254, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OfficePicked));
                // The blank option keeps the choice explicit when there are several offices and
                // none is yours.
                builder.OpenElement(255, "option");
                builder.AddAttribute(256, "value");
                builder.AddContent(257, "Pick the office you worked from");
                builder.CloseElement();
                foreach (ApptPlaceChoiceDto office in choices.Offices)
                {
                    builder.OpenElement(258, "option");
                    builder.AddAttribute(259, "value", office.Id);
                    builder.AddContent(260, office.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.AddMarkupContent(261, "<span class=\"abk-k\">Every entry is held at the office, so there is no travel between clients.</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Notes
        builder.OpenElement(262, "section");
        builder.AddAttribute(263, "class", "abk-cd");
        builder.AddAttribute(264, "aria-labelledby", "pln-rnt");
        builder.AddMarkupContent(265, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"pln-rnt\">Notes</h3></div>\n");
        builder.OpenElement(266, "div");
        builder.AddAttribute(267, "class", "abk-cdb");
        builder.OpenElement(268, "div");
        builder.AddAttribute(269, "class", "abk-fr");
        builder.AddMarkupContent(270, "<label class=\"abk-k\" for=\"pln-rnotes\">Notes for every entry</label>\n");
        // Bound per keystroke; the 2000-character limit is applied by the browser.
        builder.OpenElement(271, "textarea");
        builder.AddAttribute(272, "id", "pln-rnotes");
        builder.AddAttribute(273, "class", "abk-in");
        builder.AddAttribute(274, "rows", "2");
        builder.AddAttribute(275, "maxlength", "2000");
        builder.AddAttribute(276, "placeholder", "Optional. Each entry can have its own after this.");
        builder.AddAttribute(277, "value", BindConverter.FormatValue(_recordNotes));
        builder.AddAttribute(278, "oninput", EventCallback.Factory.CreateBinder(this, v => _recordNotes = v, _recordNotes));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(279, "\n");
        // Given the same text as the notes box.
        builder.OpenComponent<DsGrammar>(280);
        builder.AddComponentParameter(281, "Value", _recordNotes);
        builder.AddComponentParameter(282, "Label", "Notes for every entry");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// New and Edit: the kind of time being made (New only), the name and notes, and the day and
    /// times.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        // Who
        if (_view == View.New)
        {
            // Only New can still become a booking or supervision instead.
            builder.OpenElement(283, "section");
            builder.AddAttribute(284, "class", "abk-cd");
            builder.AddAttribute(285, "aria-labelledby", "pln-who");
            builder.AddMarkupContent(286, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"pln-who\">Who</h3></div>\n");
            builder.OpenElement(287, "div");
            builder.AddAttribute(288, "class", "abk-cdb");
            builder.OpenComponent<BookKindSeg>(289);
            builder.AddComponentParameter(290, "Value", BookKindSeg.Mode.BlockOut);
            // Supervision is offered only when DrawerSupervision.Kind finds a kind for it among
            // the centre's kinds.
            builder.AddComponentParameter(291, "OffersSupervision", DrawerSupervision.Kind(Centre.Kinds) is not null);
            builder.AddComponentParameter(292, "OffersBlockOut", true);
            // A pick other than block out hands over through KindSegAsync.
            builder.AddComponentParameter(293, "OnPick", EventCallback.Factory.Create<BookKindSeg.Mode>(this, KindSegAsync));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        // What
        builder.OpenElement(294, "section");
        builder.AddAttribute(295, "class", "abk-cd");
        builder.AddAttribute(296, "aria-labelledby", "pln-what");
        builder.AddMarkupContent(297, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"pln-what\">What</h3></div>\n");
        builder.OpenElement(298, "div");
        builder.AddAttribute(299, "class", "abk-cdb");
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "abk-fr");
        builder.AddMarkupContent(302, "<span class=\"abk-k\" id=\"pln-name-l\">Name</span>\n");
        builder.OpenElement(303, "div");
        builder.AddAttribute(304, "class", "abk-wcs");

        // Once a name is set it shows as a card with a Change button; before that, a prompt opens
        // the picker.
        if (PlannedTimeRules.Tidy(_name) is { Length: > 0 } named)
        {
            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "class", "abk-wc");
            builder.AddAttribute(307, "data-k", "t");
            builder.AddMarkupContent(308, "<span class=\"abk-av abk-sw\" data-kc=\"grey\" aria-hidden=\"true\"></span>\n");
            builder.OpenElement(309, "span");
            builder.AddAttribute(310, "class", "abk-wcn");
            builder.OpenElement(311, "b");
            builder.AddContent(312, named);
            builder.CloseElement();
            builder.AddMarkupContent(313, "<span class=\"abk-k\">Your name · not paid · not claimed</span>");
            builder.CloseElement();
            builder.AddMarkupContent(314, "\n<span></span>\n");
            builder.OpenElement(315, "button");
            builder.AddAttribute(316, "type", "button");
            builder.AddAttribute(317, "class", "abk-btn");
            builder.AddAttribute(318, "aria-label", "Change the name");
            builder.AddAttribute(319, "aria-expanded", _list == Picker.Name ? "true" : "false");
            builder.AddAttribute(320, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(Picker.Name)));
            // Both this button and the prompt capture into the same field; only one of them exists
            // at a time.
            builder.AddElementReferenceCapture(321, r => _nameToggle = r);
            builder.AddContent(322, "Change");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(323, "button");
            builder.AddAttribute(324, "type", "button");
            builder.AddAttribute(325, "class", "abk-pkc");
            builder.AddAttribute(326, "data-t", "need");
            builder.AddAttribute(327, "data-on", _list == Picker.Name ? "true" : "false");
            builder.AddAttribute(328, "aria-expanded", _list == Picker.Name ? "true" : "false");
            builder.AddAttribute(329, "aria-labelledby", "pln-name-l");
            builder.AddAttribute(330, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(Picker.Name)));
            builder.AddElementReferenceCapture(331, r => _nameToggle = r);
            builder.AddMarkupContent(332, "<span class=\"abk-pki\" aria-hidden=\"true\">+</span>\n");
            builder.AddMarkupContent(333, "<span class=\"abk-pkt\"><b>Name the time</b><span class=\"abk-k\">One of your names, or a new one</span></span>\n");
            builder.AddMarkupContent(334, "<span class=\"abk-sgbc\" aria-hidden=\"true\">▾</span>");
            builder.CloseElement();
        }

        // The name list, open only while the name picker is.
        if (_list == Picker.Name)
        {
            // Evaluated once per render so the rows and the empty check agree.
            IReadOnlyList<ApptPlannedNameDto> options = NameOptions;
            builder.OpenElement(335, "div");
            builder.AddAttribute(336, "class", "abk-pkl");
            builder.AddAttribute(337, "data-field", "Name");
            builder.AddAttribute(338, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ListKey));
            builder.AddEventStopPropagationAttribute(339, "onkeydown", true);
            builder.AddElementReferenceCapture(340, r => _listRef = r);

            builder.OpenElement(341, "input");
            builder.AddAttribute(342, "class", "abk-in");
            builder.AddAttribute(343, "type", "search");
            builder.AddAttribute(344, "data-walk-lead");
            // Names are limited to 100 characters in the search box as well.
            builder.AddAttribute(345, "maxlength", 100);
            builder.AddAttribute(346, "placeholder", "Search your names, or type a new one");
            builder.AddAttribute(347, "aria-label", "Search your names, or type a new one");
            builder.AddAttribute(348, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, NameSearchKeyAsync));
            builder.AddAttribute(349, "value", BindConverter.FormatValue(_query));
            builder.AddAttribute(350, "oninput", EventCallback.Factory.CreateBinder(this, v => _query = v, _query));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            foreach (ApptPlannedNameDto option in options)
            {
                // The current name is marked pressed, matched through Same rather than by exact
                // text.
                bool on = PlannedTimeRules.Same(option.Name, _name);
                builder.OpenElement(351, "div");
                builder.AddAttribute(352, "class", "abk-pkr");
                builder.OpenElement(353, "button");
                builder.AddAttribute(354, "type", "button");
                builder.AddAttribute(355, "class", "abk-pko");
                builder.AddAttribute(356, "data-on", on ? "1" : "0");
                builder.AddAttribute(357, "aria-pressed", on ? "true" : "false");
                builder.AddAttribute(358, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickName(option.Name)));
                builder.AddMarkupContent(359, "<span class=\"abk-av abk-sw\" data-kc=\"grey\" aria-hidden=\"true\"></span>\n");
                builder.OpenElement(360, "span");
                builder.AddAttribute(361, "class", "abk-pkt");
                builder.OpenElement(362, "b");
                builder.AddContent(363, option.Name);
                builder.CloseElement();
                builder.OpenElement(364, "span");
                builder.AddAttribute(365, "class", "abk-k");
                builder.AddContent(366, "Last used ");
                // When it was last used, in local time, formatted with RosterView.En.
                builder.AddContent(367, option.LastUsedAt.ToLocalTime().ToString("ddd d MMM", RosterView.En));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(368, "\n");
                builder.OpenElement(369, "button");
                builder.AddAttribute(370, "type", "button");
                builder.AddAttribute(371, "class", "abk-ib");
                builder.AddAttribute(372, "aria-label", "Take " + option.Name + " off your list");
                builder.AddAttribute(373, "title", "Take it off your list");
                // Drops the name from your list only; the block's current name is kept.
                builder.AddAttribute(374, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DropNameAsync(option.Name)));
                builder.AddMarkupContent(375, "✕");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Offered only when the search holds a name that is not on your list.
            if (NewName is { } typed)
            {
                builder.OpenElement(376, "button");
                builder.AddAttribute(377, "type", "button");
                builder.AddAttribute(378, "class", "abk-pko");
                builder.AddAttribute(379, "data-on", "0");
                builder.AddAttribute(380, "aria-pressed", "false");
                // Picking it only sets the form's name; it is saved with the block.
                builder.AddAttribute(381, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickName(typed)));
                builder.AddMarkupContent(382, "<span class=\"abk-pki\" aria-hidden=\"true\">+</span>\n");
                builder.OpenElement(383, "span");
                builder.AddAttribute(384, "class", "abk-pkt");
                builder.OpenElement(385, "b");
                builder.AddMarkupContent(386, "Save “");
                builder.AddContent(387, typed);
                builder.AddMarkupContent(388, "” as a new name");
                builder.CloseElement();
                builder.AddMarkupContent(389, "<span class=\"abk-k\">Kept on your list for next time. Nobody else's list changes.</span>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Neither matches nor a new name: still loading, or nothing typed to offer.
            if (options.Count == 0 && NewName is null)
            {
                builder.OpenElement(390, "span");
                builder.AddAttribute(391, "class", "abk-k abk-none");
                builder.AddAttribute(392, "role", "status");
                builder.AddAttribute(393, "data-search-empty");
                builder.AddContent(394, _names is null ? "Reading your names…" : "Type a name for this time");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(395, "\n");
        builder.AddMarkupContent(396, "<span class=\"abk-k\">Only your own names are listed, the most recent first. Capitals and spaces are ignored.</span>");
        builder.CloseElement();
        builder.AddMarkupContent(397, "\n");

        // Notes for the block itself, saved with SaveAsync.
        builder.OpenElement(398, "div");
        builder.AddAttribute(399, "class", "abk-fr");
        builder.AddMarkupContent(400, "<label class=\"abk-k\" for=\"pln-notes\">Notes</label>\n");
        builder.OpenElement(401, "textarea");
        builder.AddAttribute(402, "id", "pln-notes");
        builder.AddAttribute(403, "class", "abk-in");
        builder.AddAttribute(404, "rows", "2");
        builder.AddAttribute(405, "maxlength", 2000);
        builder.AddAttribute(406, "placeholder", "Optional.");
        builder.AddAttribute(407, "value", BindConverter.FormatValue(_notes));
        builder.AddAttribute(408, "oninput", EventCallback.Factory.CreateBinder(this, v => _notes = v, _notes));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(409, "\n");
        builder.OpenComponent<DsGrammar>(410);
        builder.AddComponentParameter(411, "Value", _notes);
        builder.AddComponentParameter(412, "Label", "Notes");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(413, "\n");

        // When
        builder.OpenElement(414, "section");
        builder.AddAttribute(415, "class", "abk-cd");
        builder.AddAttribute(416, "aria-labelledby", "pln-when");
        builder.AddMarkupContent(417, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"pln-when\">When</h3></div>\n");
        builder.OpenElement(418, "div");
        builder.AddAttribute(419, "class", "abk-cdb");
        builder.OpenElement(420, "div");
        builder.AddAttribute(421, "class", "abk-wh");

        // Day row: step one day back or forward, or type a date.
        builder.OpenElement(422, "div");
        builder.AddAttribute(423, "class", "abk-whd");
        builder.OpenElement(424, "button");
        builder.AddAttribute(425, "type", "button");
        builder.AddAttribute(426, "class", "abk-ib");
        builder.AddAttribute(427, "aria-label", "Previous day");
        builder.AddAttribute(428, "title", "Previous day");
        // Moves both ends back a whole day, keeping the times.
        builder.AddAttribute(429, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Day(-1)));
        builder.AddMarkupContent(430, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(431, "\n");
        builder.OpenElement(432, "b");
        builder.AddContent(433, DrawerTimes.LongDate(_start));
        builder.CloseElement();
        builder.AddMarkupContent(434, "\n");
        builder.OpenElement(435, "button");
        builder.AddAttribute(436, "type", "button");
        builder.AddAttribute(437, "class", "abk-ib");
        builder.AddAttribute(438, "aria-label", "Next day");
        builder.AddAttribute(439, "title", "Next day");
        builder.AddAttribute(440, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Day(1)));
        builder.AddMarkupContent(441, "›");
        builder.CloseElement();
        builder.AddMarkupContent(442, "\n");
        // Given the start's day in the same ISO form that DateTyped parses.
        builder.OpenComponent<DsDateField<string>>(443);
        builder.AddComponentParameter(444, "class", "abk-in abk-date");
        builder.AddComponentParameter(445, "aria-label", "Go to a date");
        builder.AddComponentParameter(446, "title", "Go to a date");
        builder.AddComponentParameter(447, "Value", _start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddComponentParameter(448, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, DateTyped));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(449, "\n");

        builder.OpenElement(450, "div");
        builder.AddAttribute(451, "class", "abk-wht");
        // The start moves in five-minute steps, and the end in quarter hours below.
        builder.OpenComponent<TimeField>(452);
        builder.AddComponentParameter(453, "Label", "Start");
        builder.AddComponentParameter(454, "StepMinutes", 5);
        builder.AddComponentParameter(455, "Value", _start);
        builder.AddComponentParameter(456, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, StartChanged));
        builder.CloseComponent();
        builder.AddMarkupContent(457, "\n");
        builder.AddMarkupContent(458, "<span class=\"abk-arr\" aria-hidden=\"true\">→</span>\n");
        builder.OpenComponent<TimeField>(459);
        builder.AddComponentParameter(460, "Label", "End");
        builder.AddComponentParameter(461, "StepMinutes", 15);
        builder.AddComponentParameter(462, "Value", _end);
        // The end's handler treats an end at or before the start as the next day.
        builder.AddComponentParameter(463, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, EndChanged));
        builder.AddComponentParameter(464, "ShowDuration", true);
        // The end field is given the start to measure its duration from.
        builder.AddComponentParameter(465, "LengthFrom", (DateTime?)_start);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(466, "\n");

        builder.OpenElement(467, "div");
        builder.AddAttribute(468, "class", "abk-whf");
        builder.OpenElement(469, "span");
        builder.AddAttribute(470, "class", "abk-chip");
        // The length chip shows a dash until the end is after the start.
        builder.AddContent(471, _end > _start ? BookingRules.Length((int)(_end - _start).TotalMinutes) : "–");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The footer holds the message slot and the buttons for the current view.
    /// </summary>
    private void RenderFoot(RenderTreeBuilder builder)
    {
        builder.OpenElement(473, "div");
        builder.AddAttribute(474, "class", "dfoot");
        // Failures, refusals and the removal prompt all show here.
        if (Problem is { } problem)
        {
            builder.OpenElement(475, "p");
            builder.AddAttribute(476, "class", "dnote");
            builder.AddAttribute(477, "data-tone", "bad");
            builder.AddAttribute(478, "role", "alert");
            builder.AddContent(479, problem);
            builder.CloseElement();
        }

        builder.OpenElement(480, "div");
        builder.AddAttribute(481, "class", "dfoot-row");
        // Read, or still loading, offers only Close.
        if (_view == View.Read || _loading)
        {
            builder.OpenElement(482, "button");
            builder.AddAttribute(483, "type", "button");
            builder.AddAttribute(484, "class", "dsave");
            builder.AddAttribute(485, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddContent(486, "Close");
            builder.CloseElement();
        }
        else if (_view == View.Record)
        {
            builder.OpenElement(487, "button");
            builder.AddAttribute(488, "type", "button");
            builder.AddAttribute(489, "class", "dcancel");
            builder.AddAttribute(490, "aria-disabled", Busy);
            // Switches to Edit in place through EditBlock.
            builder.AddAttribute(491, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditBlock));
            builder.AddContent(492, "Change the block");
            builder.CloseElement();
            builder.AddMarkupContent(493, "\n<span class=\"va-gap\"></span>\n");
            builder.OpenElement(494, "button");
            builder.AddAttribute(495, "type", "button");
            builder.AddAttribute(496, "class", "dcancel");
            builder.AddAttribute(497, "aria-disabled", Busy);
            builder.AddAttribute(498, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddContent(499, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(500, "\n");
            builder.OpenElement(501, "button");
            builder.AddAttribute(502, "type", "button");
            builder.AddAttribute(503, "class", "dsave");
            // Disabled until CanRecord holds.
            builder.AddAttribute(504, "disabled", !CanRecord);
            builder.AddAttribute(505, "aria-disabled", Busy);
            builder.AddAttribute(506, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RecordAsync));
            // The label counts the entries that will be recorded.
            builder.AddContent(507, _busy ? "Recording…" : _entries.Count == 1 ? "Record 1 entry" : $"Record {_entries.Count} entries");
            builder.CloseElement();
        }
        else
        {
            // Only Edit can remove; New has nothing to remove.
            if (_view == View.Edit)
            {
                builder.OpenElement(508, "button");
                builder.AddAttribute(509, "type", "button");
                builder.AddAttribute(510, "class", "dcancel");
                builder.AddAttribute(511, "aria-disabled", Busy);
                builder.AddAttribute(512, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAsync));
                // The label changes once the first press has asked.
                builder.AddContent(513, _confirmRemove ? "Remove it" : "Remove");
                builder.CloseElement();
                builder.AddMarkupContent(514, "\n<span class=\"va-gap\"></span>");
            }
            builder.OpenElement(515, "button");
            builder.AddAttribute(516, "type", "button");
            builder.AddAttribute(517, "class", "dcancel");
            builder.AddAttribute(518, "aria-disabled", Busy);
            builder.AddAttribute(519, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddContent(520, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(521, "\n");
            builder.OpenElement(522, "button");
            builder.AddAttribute(523, "type", "button");
            builder.AddAttribute(524, "class", "dsave");
            // Disabled until CanSave holds.
            builder.AddAttribute(525, "disabled", !CanSave);
            builder.AddAttribute(526, "aria-disabled", Busy);
            builder.AddAttribute(527, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            // New says Block out; Edit says Save.
            builder.AddContent(528, _busy ? "Saving…" : _view == View.New ? "Block out" : "Save");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
