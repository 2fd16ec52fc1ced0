using Raldalio.Application.DTOs.Search;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Modules;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.UI.Search;

/// <summary>
/// Popup that lists recent people and host commands, then merges API search results as the user
/// types. Rows are rebuilt per term; _shownFor records which term the rows on screen belong to.
/// </summary>
public class SearchPalette : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The fixed keys the layout answers. A consumer must map its own actions to these
    /// rather than failing when it drops one.
    /// </summary>
    public const string SignOutKey = "signout";
    public const string LockKey = "lock";

    /// <summary>
    /// Passed to the people search as its count; the API decides how many actually come back.
    /// </summary>
    private const int PeopleShown = 6;
    /// <summary>
    /// Team matches are filtered locally from the cached roster, so this cap is applied here, not
    /// by the API.
    /// </summary>
    private const int TeamsShown = 4;

    /// <summary>A command the host offers: its key, its label, its icon and the page it opens,
    /// if it opens one.</summary>
    public sealed record PaletteAction(string Key, string Label, string Icon, string Route);

    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private SessionTrail Trail { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>Commands, fixed by the host at construction. Entity results come from the
    /// API and are the only thing that changes as the user types.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<PaletteAction> Actions { get; set; } = Array.Empty<PaletteAction>();

    /// <summary>The hint at the left of an empty search box.</summary>
    [Parameter] public string Placeholder { get; set; } = "Search people, teams, notes, plans, property and actions";

    /// <summary>
    /// The modules switched on, which decide where a pasted identifier belongs. Null means
    /// none are known and the palette offers every destination it has.
    /// </summary>
    [Parameter] public ModuleSet? Modules { get; set; }

    /// <summary>
    /// Only the host's commands are offered. Used where the host must work with no one open:
    /// the sign-in screen before there is even a password, and the people list before there is
    /// anyone to find. Searching then would put known names a hostile person could sit and
    /// type for, which the nav never did.
    /// </summary>
    [Parameter] public bool ActionsOnly { get; set; }

    /// <summary>Open a page from a dictionary row.</summary>
    [Parameter] public EventCallback<string> OnGo { get; set; }

    /// <summary>Run a host action by key that has no route of its own.</summary>
    [Parameter] public EventCallback OnSignOut { get; set; }
    /// <summary>
    /// Receives the key of any action whose route is empty, other than sign-out.
    /// </summary>
    [Parameter] public EventCallback<string> OnAction { get; set; }

    private string _query = string.Empty;
    private bool _open;
    private bool _searching;
    /// <summary>True when the term changed and the rows below are from before it.</summary>
    private bool Stale => !string.Equals(_query.Trim(), _shownFor, StringComparison.Ordinal);
    private bool _failed;
    /// <summary>
    /// -1 means no row is selected; ShowDefault, ShowActionsFor and a finished search always reset
    /// it to 0.
    /// </summary>
    private int _selected = -1;
    private List<PaletteItem> _items = new();
    private string _shownFor = string.Empty;
    private ElementReference _input;
    /// <summary>
    /// One-shot flags set by state changes and consumed in OnAfterRenderAsync, because focus and
    /// script calls need the rendered DOM.
    /// </summary>
    private bool _focusWanted, _openerWanted, _returnWanted, _shownOpen, _scrollWanted;
    private IJSObjectReference? _shell, _tabTrap;
    private bool _contentPending, _contentFailed;
    /// <summary>
    /// Fetched once per component lifetime and reused for every later term; a failed load caches an
    /// empty list, so teams are not retried.
    /// </summary>
    private List<TeamListDto>? _teams;
    /// <summary>
    /// Holds only the latest search's token source; replacing it cancels the previous debounce,
    /// search and content append together.
    /// </summary>
    private CancellationTokenSource? _debounce;

    public bool IsOpen => _open;

    /// <summary>The option the input points at, which must exist in the list for a screen
    /// reader to find it; between a keystroke and its results there is briefly nothing.</summary>
    private static string RowId(int index) => $"pal-row-{index}";
    /// <summary>
    /// Null while stale or out of range, so aria-activedescendant never names a row that belongs to
    /// an older term or does not exist.
    /// </summary>
    private string? ActiveId => Stale || _selected < 0 || _selected >= _items.Count ? null : RowId(_selected);
    private bool IsOn(int index) => !Stale && index == _selected;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered while closed, so _input and every row id exist only while the
        // palette is open.
        if (!_open) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pal-scrim");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
        builder.CloseElement();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pal");
        builder.AddAttribute(5, "role", "dialog");
        builder.AddAttribute(6, "aria-modal", "true");
        builder.AddAttribute(7, "aria-label", "Search");

        // The search box.
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "pal-box");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "pal-glyph");
        builder.OpenComponent<DsStrokeIcon>(12);
        builder.AddComponentParameter(13, "Kind", "search");
        builder.AddComponentParameter(14, "Size", "15");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n");
        builder.OpenElement(16, "input");
        builder.AddAttribute(17, "class", "pal-input");
        builder.AddAttribute(18, "type", "text");
        builder.AddAttribute(19, "role", "combobox");
        builder.AddAttribute(20, "placeholder", Placeholder);
        builder.AddAttribute(21, "aria-label", Placeholder);
        builder.AddAttribute(22, "aria-expanded", "true");
        builder.AddAttribute(23, "aria-controls", "pal-results");
        builder.AddAttribute(24, "aria-activedescendant", ActiveId);
        builder.AddAttribute(25, "autocomplete", "off");
        builder.AddAttribute(26, "spellcheck", "false");
        builder.AddAttribute(27, "value", _query);
        builder.AddAttribute(28, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(29, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddElementReferenceCapture(30, reference => _input = reference);
        builder.CloseElement();
        if (_searching)
        {
            // Shown from the keystroke onward, not only during the fetch; see OnInput.
            builder.AddMarkupContent(31, "<span class=\"pal-busy\" role=\"status\" aria-label=\"Searching\">…</span>");
        }
        builder.AddMarkupContent(32, "<kbd class=\"pal-esc\">Esc</kbd>");
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n\n");

        // The results.
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "pal-results");
        builder.AddAttribute(36, "id", "pal-results");
        builder.AddAttribute(37, "role", "listbox");
        builder.AddAttribute(38, "aria-label", "Results");
        // Hides the empty-state message while content is still pending, so "Nothing matches" does
        // not flash before notes arrive.
        if (_items.Count > 0 || !_contentPending)
        {
            if (_items.Count == 0)
            {
                builder.OpenElement(39, "p");
                builder.AddAttribute(40, "class", "pal-empty");
                // A failed search leaves _items empty, so the empty message must tell failure
                // apart from no matches.
                builder.AddContent(41, _failed
                    ? "The search did not come back. Nothing was found because nothing was read — try again."
                    : "Nothing matches “" + _query.Trim() + "”.");
                builder.CloseElement();
            }
            else
            {
                // Sequence numbers are fixed per row, which Blazor allows inside a loop; rows are
                // diffed by position because no key is set.
                foreach (var (row, i) in _items.Select((it, index) => (it, index)))
                {
                    if (row.Section is { Length: > 0 } section)
                    {
                        builder.OpenElement(42, "div");
                        builder.AddAttribute(43, "class", "pal-section");
                        builder.AddContent(44, section);
                        builder.CloseElement();
                    }

                    builder.OpenElement(45, "button");
                    builder.AddAttribute(46, "type", "button");
                    builder.AddAttribute(47, "class", "pal-row");
                    builder.AddAttribute(48, "role", "option");
                    builder.AddAttribute(49, "id", RowId(i));
                    builder.AddAttribute(50, "aria-selected", IsOn(i).ToString().ToLowerInvariant());
                    // A null value omits the attribute, and the script's revealSelected selector
                    // finds only the row with data-on="1".
                    builder.AddAttribute(51, "data-on", IsOn(i) ? "1" : null);
                    builder.AddAttribute(52, "data-blocked", row.CanOpen ? null : "1");
                    // Captures the row itself rather than the index, so a click still runs the row
                    // it was drawn for even if _items is replaced.
                    builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Execute(row)));
                    // Hovering moves the selection without a re-render request or a scroll, unlike
                    // the keys.
                    builder.AddAttribute(54, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _selected = i; }));

                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "pal-row-glyph");
                    builder.OpenComponent<DsStrokeIcon>(57);
                    builder.AddComponentParameter(58, "Kind", row.Icon);
                    builder.AddComponentParameter(59, "Size", "14");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(60, "\n");

                    builder.OpenElement(61, "span");
                    builder.AddAttribute(62, "class", "pal-row-body");
                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "pal-row-primary");
                    builder.AddContent(65, row.Primary);
                    builder.CloseElement();
                    if (row.Secondary is { Length: > 0 } secondary)
                    {
                        builder.OpenElement(66, "span");
                        builder.AddAttribute(67, "class", "pal-row-secondary");
                        builder.AddContent(68, secondary);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    if (row.Chip is { Length: > 0 } chip)
                    {
                        builder.OpenElement(69, "span");
                        builder.AddAttribute(70, "class", "pal-row-chip");
                        builder.AddContent(71, chip);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
        }
        builder.CloseElement();

        if (_contentPending)
        {
            builder.AddMarkupContent(72, "<p class=\"pal-empty\" role=\"status\">Searching notes, journals and plans…</p>");
        }
        else if (_contentFailed)
        {
            builder.AddMarkupContent(73, "<p class=\"pal-empty\" role=\"status\">Notes, journals and plans did not come back. Everything above did.</p>");
        }

        // The key guide.
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "pal-foot");
        builder.AddMarkupContent(76, "<span><kbd>↑</kbd><kbd>↓</kbd> to move</span>\n");
        builder.OpenElement(77, "span");
        builder.AddMarkupContent(78, "<kbd>Enter</kbd> ");
        // Enter on stale rows flushes the search instead of opening anything (see OnKeyDown), and
        // the guide says so.
        builder.AddContent(79, Stale ? "to search" : "to open");
        builder.CloseElement();
        builder.AddMarkupContent(80, "\n");
        builder.AddMarkupContent(81, "<span><kbd>Esc</kbd> to close</span>\n");
        builder.AddMarkupContent(82, "<span><kbd>Ctrl</kbd><kbd>/</kbd> for every key</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Always starts from an empty query and the default rows, so each opening ignores what was
    /// typed before.
    /// </summary>
    public void Open()
    {
        _query = string.Empty;
        _failed = false;
        _searching = false;
        ShowDefault();
        _open = true;
        _focusWanted = true;
        // Asks OnAfterRenderAsync to tell the script the palette opened once the dialog is in the
        // DOM.
        _openerWanted = true;
        StateHasChanged();
    }

    public void Close()
    {
        if (!_open) return;
        // Cancels a pending search so it cannot publish rows into a closed palette; reopening
        // rebuilds them anyway.
        _debounce?.Cancel();
        _open = false;
        StateHasChanged();
    }

    /// <summary>Close and hand focus back, for the Escape and scrim paths the user dismissed
    /// themselves; following a choice does not (the user is moving on).</summary>
    public void Dismiss()
    {
        if (!_open) return;
        _returnWanted = true;
        Close();
    }

    public void Toggle()
    {
        if (_open) Dismiss(); else Open();
    }

    public async ValueTask DisposeAsync()
    {
        _debounce?.Cancel();
        try
        {
            // The script-side trap is disposed first, then both JS references; failures are
            // swallowed because the circuit may already be gone.
            if (_tabTrap is not null) await _tabTrap.InvokeVoidAsync("dispose");
            if (_tabTrap is not null) await _tabTrap.DisposeAsync();
            if (_shell is not null) await _shell.DisposeAsync();
        }
        catch { }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // Loaded once on first render even while closed, so the module is ready when the
                // palette opens; if it fails, every later call is skipped through the null checks.
                _shell = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
                // Keeps Tab cycling inside the .pal dialog.
                _tabTrap = await _shell.InvokeAsync<IJSObjectReference>("trapTab", ".pal");
            }
            catch { }
        }

        // Opened by blurring, so the layout can keep the keystroke that paused its idle wait;
        // the blur is under the page alone, not under whatever this belongs to.
        if (_openerWanted && _open)
        {
            _openerWanted = false;
            try { if (_shell is not null) await _shell.InvokeVoidAsync("paletteOpened"); } catch { }
        }

        if (_focusWanted)
        {
            _focusWanted = false;
            // Runs after the render that put the input in the DOM; before that, _input has no
            // element.
            try { await _input.FocusAsync(); } catch { }
        }

        // Closing returns the blur, but only if the palette ever opened it — Open and Close
        // are public and this one must not demand they be used as a pair.
        if (_open) _shownOpen = true;
        else if (_shownOpen)
        {
            _shownOpen = false;
            try { if (_shell is not null) await _shell.InvokeVoidAsync("paletteClosed"); } catch { }
        }

        // Only Dismiss sets this, so choosing a row closes without handing focus back.
        if (_returnWanted && !_open)
        {
            _returnWanted = false;
            try { if (_shell is not null) await _shell.InvokeVoidAsync("paletteDismissed"); } catch { }
        }

        // Scroll only when the selection moved, not on every shift+tab, keeping the row
        // nearest the ends visible from inside the list.
        if (_open && _scrollWanted && _shell is not null)
        {
            _scrollWanted = false;
            try { await _shell.InvokeVoidAsync("revealSelected", ".pal-row[data-on=\"1\"]"); } catch { }
        }
    }

    /// <summary>Open with no query: the commands, led by anyone just opened, since returning to
    /// someone is the commonest jump and typing for them is what this palette is slowest at.
    /// In commands-only mode no one is listed.</summary>
    private void ShowDefault()
    {
        var rows = new List<PaletteItem>();
        // At most five recent people, in whatever order the trail returns them, and none in
        // commands-only mode.
        var recent = Trail.Since()
            .Where(e => !ActionsOnly && e.Kind == TrailKind.Person)
            .Take(5)
            .ToList();
        bool first = true;
        foreach (var e in recent)
        {
            // Falls back to the person type when the trail entry has no section.
            var loc = e.Section is { Length: > 0 } s ? s : e.PersonType;
            rows.Add(new PaletteItem(
                PaletteItemKind.Person,
                first ? "Recently opened" : null,
                "person", e.Name, loc, null, e.Route, CanOpen: true, ActionKey: ""));
            first = false;
        }

        // Always carry a section, since a row without one prints its results section's
        // name above it the moment there are results.
        bool firstAction = true;
        foreach (var a in Actions)
        {
            rows.Add(new PaletteItem(PaletteItemKind.Action,
                firstAction ? "Actions" : null,
                a.Icon, a.Label, null, null, a.Route, CanOpen: true, a.Key));
            firstAction = false;
        }

        _items = rows;
        // Selects the first row, which is the most recent person when there is one.
        _selected = 0;
        // Empty matches the trimmed empty query, so the default rows are never stale.
        _shownFor = string.Empty;
    }

    /// <summary>The commands whose name holds every word typed. Immediate, never on the
    /// debounce: the rows are already here and Enter must mean what the screen shows.</summary>
    private void ShowActionsFor(string term)
    {
        // Every word must appear in the label, in any order and ignoring case; "sign out" matches
        // "Sign out now" but not "Signout".
        var words = term.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var rows = new List<PaletteItem>();
        // An all-space term gives no words, and All over no words is true, so every action
        // matches; RefreshAsync returns before this for a blank term.
        foreach (var a in Actions.Where(a => words.All(w => a.Label.Contains(w, StringComparison.OrdinalIgnoreCase))))
        {
            rows.Add(new PaletteItem(PaletteItemKind.Action, rows.Count == 0 ? "Actions" : null,
                a.Icon, a.Label, null, null, a.Route, CanOpen: true, ActionKey: a.Key));
        }

        // Published here rather than left to RefreshAsync: Enter resolves the row under
        // _selected, and the two would otherwise talk across a debounce the typing deferred.
        _items = rows;
        _selected = 0;
        _shownFor = term;
        _failed = false;
        _contentPending = false;
        _contentFailed = false;
    }

    private void OnInput(ChangeEventArgs e)
    {
        // Only the query and the busy flag change here; the rows stay until the debounce publishes
        // new ones, so they go stale in between.
        _query = e.Value?.ToString() ?? string.Empty;
        // Present the wait at once. Otherwise a keystroke that comes back empty shows "nothing
        // matches" until the debounce and the fetch after it have finished, which reads as a
        // refusal rather than a wait.
        _searching = Stale;

        _debounce?.Cancel();
        // Cancelling the old source also stops its in-flight search and content append, whose
        // tokens came from it.
        var cts = _debounce = new CancellationTokenSource();
        _ = DebounceAsync(cts.Token);
    }

    /// <summary>The keystroke starts the look-up at once, not after its wait. The inherent
    /// palette.noSearchBeforeSettled is about yielding to the page in front of the search,
    /// which is what cancelling that wait is; a palette that is already in front of the page
    /// is searching what was asked for, and the delay was the whole of the wait after a
    /// person had stopped.</summary>
    private void Flush()
    {
        _debounce?.Cancel();
        var cts = _debounce = new CancellationTokenSource();
        // Whitespace-only queries go straight back to the default rows, so no busy marker is
        // shown.
        _searching = _query.Trim().Length > 0;
        _ = RefreshAsync(cts.Token);
    }

    private async Task DebounceAsync(CancellationToken token)
    {
        try
        {
            // 250 ms after the last keystroke; each new keystroke cancels this wait.
            await Task.Delay(250, token);
            await RefreshAsync(token);
        }
        catch (OperationCanceledException) { /* superseded */ }
    }

    private async Task RefreshAsync(CancellationToken token)
    {
        var term = _query.Trim();
        // An empty or all-space query shows the defaults without calling the API.
        if (term.Length == 0)
        {
            _failed = false;
            _searching = false;
            ShowDefault();
            await InvokeAsync(StateHasChanged);
            return;
        }

        // In commands-only mode no request is ever sent, whatever is typed.
        if (ActionsOnly)
        {
            ShowActionsFor(term);
            _searching = false;
            await InvokeAsync(StateHasChanged);
            return;
        }

        _searching = true;
        _failed = false;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Asked first and awaited last. The look-up goes to another machine, so until it
            // comes back the searcher has the screen and can move on — which, on this page,
            // means opening whatever they came here for. That is what the site's own rule was
            // written to stop, and why this shows its answer rather than after it.
            var searchTask = Api.SearchAsync(term, PeopleShown, token);
            // Only for a term that could be a phrase. Scanning every note's text for an "a" is a
            // job the searcher would notice, and a plan has no ordering on any of these matches.
            var counted = term.Count(char.IsLetterOrDigit) >= 3;
            var contentTask = counted ? Api.SearchContentAsync(term, token) : null;
            // Observes a faulted content task so its exception is never unobserved if the append
            // is never attached (for example when the people search throws first).
            contentTask?.ContinueWith(
                t => t.Exception,
                CancellationToken.None,
                TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled
                    | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            // Set before the people result is published, so the pending line shows together with
            // the first rows.
            _contentPending = contentTask is not null;
            _contentFailed = false;

            // Teams are offered only where the host offers the teams page, which also decides
            // whether the list is worth fetching.
            var findsTeams = Actions.Any(a => a.Key == "nav:teams");
            if (findsTeams && _teams is null)
            {
                _teams = await LoadTeamsAsync();
            }

            var result = await searchTask;
            // A newer keystroke won; this term's rows must not overwrite its rows.
            if (token.IsCancellationRequested) return;

            // Rows for a pasted identifier come first, above people.
            var rows = new List<PaletteItem>(RecordRows(term));

            bool first = true;
            foreach (var p in result.People)
            {
                rows.Add(new PaletteItem(PaletteItemKind.Person,
                    first ? "People" : null,
                    "person", p.FullName,
                    // The reason it was found, over the team it already showed.
                    p.CanOpen ? MatchProvenance.HiddenMatchLine(p.MatchedFields) ?? p.TeamLine : "Same or higher rank — cannot be opened",
                    PersonChip(p.IsActive, p.UserType),
                    $"/people/{p.Id}",
                    CanOpen: p.CanOpen, ActionKey: ""));
                first = false;
            }

            // A name is rarely unique, so the way out to every match is kept even when people
            // answered — otherwise what the searcher hasn't been shown is gone, since the
            // request is never sent again.
            if (result.People.Count > 0)
            {
                // Every match ended: offering the working list for them would hand back
                // the same method turned off.
                var ended = result.People.All(p => !p.IsActive);
                rows.Add(new PaletteItem(PaletteItemKind.Action, null,
                    "people", $"See all people matching “{term}”",
                    "In the People list, with its filters and export", null,
                    $"/people?q={Uri.EscapeDataString(term)}" + (ended ? "&ended=true" : ""),
                    CanOpen: true, ActionKey: ""));
            }

            first = true;
            // Without the teams page, or before a roster exists, no team rows are offered.
            foreach (var t in (findsTeams ? _teams ?? new List<TeamListDto>() : new List<TeamListDto>())
                .Where(t => t.IsActive && t.Name.Contains(term, StringComparison.OrdinalIgnoreCase)).Take(TeamsShown))
            {
                rows.Add(new PaletteItem(PaletteItemKind.Team,
                    first ? "Teams" : null,
                    "teams", t.Name,
                    $"Open this team · {t.MemberCount} {(t.MemberCount == 1 ? "person" : "people")}",
                    null, $"/teams?team={t.Id}", CanOpen: true, ActionKey: ""));
                first = false;
            }

            first = true;
            // Null collections from the API are treated as empty.
            foreach (var r in result.Positions ?? Array.Empty<PositionSearchHitDto>())
            {
                rows.Add(new PaletteItem(PaletteItemKind.Position,
                    first ? "Positions" : null,
                    "shield", r.Name,
                    $"{r.Band} · {r.HolderCount} {(r.HolderCount == 1 ? "person" : "people")}",
                    null, $"/admin?tab=positions&position={r.RoleId}", CanOpen: true, ActionKey: ""));
                first = false;
            }

            // After people, and a record has no rank so there is no question to put it first.
            // Kept to a separate section rather than dropped into People, which the API orders by
            // band and the way to the record is its URL, not a member of that list.
            first = true;
            foreach (var r in result.Property ?? Array.Empty<PropertySearchHitDto>())
            {
                rows.Add(new PaletteItem(PaletteItemKind.Property,
                    first ? "Property" : null,
                    "box", r.Label,
                    // The line says the car has a status and no ASN; what was asked for is
                    // appended, since settling for the first reading is how it was missed.
                    r.Matched is null ? r.Line : r.Line + "  ·  " + r.Matched,
                    null, $"/property?item={r.Id}", CanOpen: true, ActionKey: ""));
                first = false;
            }

            first = true;
            // Matches the whole term as one substring, unlike ShowActionsFor, which matches words.
            foreach (var a in Actions.Where(a => a.Label.Contains(term, StringComparison.OrdinalIgnoreCase)))
            {
                rows.Add(new PaletteItem(PaletteItemKind.Action,
                    first ? "Actions" : null,
                    a.Icon, a.Label, null, null, a.Route, CanOpen: true, ActionKey: a.Key));
                first = false;
            }

            _items = rows;
            _selected = 0;
            _shownFor = term;

            if (contentTask is not null)
            {
                // Not awaited, so people rows render now and content rows are merged in later.
                _ = AppendContentAsync(contentTask, term, token);
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Superseded by a later keystroke. Not a failure, and not yet done — the next
            // refresh clears the flag.
        }
        catch (Exception)
        {
            // Never a silent nothing: a failed search and an empty one must read differently.
            _items = new List<PaletteItem>();
            // Results are cleared so no row from an earlier term can be opened after a failure.
            _failed = true;
            _contentPending = false;
            _shownFor = term;
        }
        finally
        {
            // A superseded search leaves the busy flag to the newer one still running.
            if (!token.IsCancellationRequested) _searching = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>Records the term is itself an address of, on the pages the user can open.
    /// Reads no data, so it needs no round trip.</summary>
    private IEnumerable<PaletteItem> RecordRows(string term)
    {
        // Keys "nav:x" map to "x"; duplicates keep the first action. Only those targets are
        // offered.
        var rail = Actions.Where(a => a.Key.StartsWith("nav:", StringComparison.Ordinal))
            .GroupBy(a => a.Key[4..]).ToDictionary(g => g.Key, g => g.First());

        bool first = true;
        foreach (var link in RecordIdLinks.For(term, rail.Keys.ToHashSet(), Modules))
        {
            // Assumes RecordIdLinks returns only targets from the set it was given; any other
            // target would throw KeyNotFoundException.
            var target = rail[link.Target.Centre];
            // The words are dropped here: "Open in Go to Tasks" says it twice.
            var name = target.Label.StartsWith("Go to ", StringComparison.Ordinal)
                ? target.Label["Go to ".Length..]
                : target.Label;
            yield return new PaletteItem(PaletteItemKind.Record,
                first ? "By ID" : null,
                target.Icon, link.Record.ToString(), "Open in " + name, null, link.Route,
                CanOpen: true, ActionKey: "");
            first = false;
        }
    }

    /// <summary>
    /// The second ask, landing after the response of the first. Merged rather than resorted, so a
    /// row does not move under the cursor when a set of hits arrives; and discarded when the term
    /// has moved on, since rows for what has since been typed would sit beside what it found.
    /// </summary>
    private async Task AppendContentAsync(Task<ContentSearchDto> task, string term, CancellationToken token)
    {
        try
        {
            var hits = await task;
            // The term check drops hits from an older term that arrive after the rows moved on.
            if (token.IsCancellationRequested || _shownFor != term) return;

            var rows = new List<PaletteItem>();
            void section(string heading, string icon, IReadOnlyList<ContentHitDto> hits, bool utc = false)
            {
                bool first = true;
                foreach (var h in hits)
                {
                    rows.Add(new PaletteItem(PaletteItemKind.Content, first ? heading : null, icon,
                        h.PersonName + " · " + h.Title, h.Snippet,
                        // An instant is printed as its day in New Zealand.
                        h.When is { } when
                            ? NzStamp.ToStamp(utc ? NzClock.ToNz(when) : when, "d MMM yyyy")
                            : null,
                        h.Route, CanOpen: true, ActionKey: ""));
                    first = false;
                }
            }
            section("Notes", "note", hits.Notes);
            section("Journals", "quote", hits.Journals);
            section("Goals", "star", hits.Goals);
            section("Support needs", "heart", hits.SupportNeeds);
            // Off people: "Aggression" names an alert and matches a person under it, and the row
            // and its meaning are what settle that.
            section("Alerts", "alert", hits.Alerts, utc: true);

            // With no content hits, the pending flag is still cleared in finally.
            if (rows.Count == 0) return;

            // Placed with the people, above the commands, where the chance is as good as it gets
            // rather than last where it has become one.
            int at = _items.FindIndex(i => i.Kind == PaletteItemKind.Action);
            if (at < 0) at = _items.Count;

            var items = new List<PaletteItem>(_items);
            items.InsertRange(at, rows);
            // Keeps the same row selected: if the selection was at index 5 and three rows land at
            // index 2, it moves to 8.
            if (_selected >= at) _selected += rows.Count;
            _items = items;
        }
        catch (OperationCanceledException) { /* superseded */ }
        catch (Exception)
        {
            // One way of searching coming back does not take the results already shown down
            // with it.
            if (!token.IsCancellationRequested && _shownFor == term) _contentFailed = true;
        }
        finally
        {
            // A superseded append leaves the pending flag alone, because it now belongs to the
            // newer term.
            if (!token.IsCancellationRequested && _shownFor == term)
            {
                _contentPending = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>
    /// The tag a person row carries, and the distinction the API's policy has to be drawn on
    /// here too: a former ISC who holds an account is a client still — the account is what
    /// answers for the conduct and where the name-not-password exception turns on — and on a
    /// final break the rows are the person's no more than the screen is. A plain leaver, with no
    /// role and no account, is there because the selection kept them, and the user is
    /// the only one who can say they are wrong.
    /// </summary>
    public static string PersonChip(bool isActive, UserType type)
        => isActive ? TypeChip(type.ToString()) : (type is UserType.ServiceClient or UserType.Client ? "Service ended" : "Terminated");

    /// <summary>
    /// Unknown user types show their enum name as is.
    /// </summary>
    private static string TypeChip(string userType) => userType switch
    {
        "ServiceClient" or "Client" => "Client",
        "Individual" or "Company" => "Legacy",
        _ => userType,
    };

    /// <summary>The team roster. A failure yields no rows rather than failing the search around
    /// it, since teams are the appendix and people are the answer.</summary>
    private async Task<List<TeamListDto>> LoadTeamsAsync()
    {
        // A failure is cached as empty by the caller, so teams stay missing until the component is
        // recreated.
        try { return await Api.GetTeamsAsync(); }
        catch { return new List<TeamListDto>(); }
    }

    private void OnKeyDown(KeyboardEventArgs e)
    {
        // Never mid-settle. Rows, _shownFor and _failed move independently, and no renderer
        // locks between them, so moving the selection while "no longer matches" is on screen
        // is the write-after-snapshot that lets a wrong row's route reach the pasted copy.
        if (Stale && e.Key is "ArrowDown" or "ArrowUp" or "Tab" or "Enter")
        {
            Flush();
            return;
        }

        switch (e.Key)
        {
            case "ArrowDown": Move(1); break;
            case "ArrowUp": Move(-1); break;
            case "Tab": Move(e.ShiftKey ? -1 : 1); break;
            case "Enter":
                if (_selected >= 0 && _selected < _items.Count)
                    _ = Execute(_items[_selected]);
                break;
            case "Escape": Dismiss(); break;
        }
    }

    private void Move(int delta)
    {
        if (_items.Count == 0) return;
        // Wraps around both ways: with 5 rows, -1 from 0 gives 4 and +1 from 4 gives 0; from -1,
        // +1 gives 0.
        _selected = ((_selected + delta) % _items.Count + _items.Count) % _items.Count;
        _scrollWanted = true;
    }

    private async Task Execute(PaletteItem item)
    {
        // A person who cannot be opened is not actionable, matching the disabled row.
        if (item.Kind == PaletteItemKind.Person && !item.CanOpen) return;

        if (item.Kind == PaletteItemKind.Action && item.ActionKey == SignOutKey)
        {
            // Closes before the callback, so the palette is gone while sign-out runs.
            Close();
            await OnSignOut.InvokeAsync();
            return;
        }

        // An action with no route of its own is handed to the host by key, like sign-out, so
        // every consumer gets the same behaviour.
        if (item.Kind == PaletteItemKind.Action && item.Route.Length == 0 && item.ActionKey is { Length: > 0 })
        {
            Close();
            await OnAction.InvokeAsync(item.ActionKey);
            return;
        }

        // Rows without a route and without an action key do nothing and leave the palette open.
        if (item.Route.Length == 0) return;
        Close();
        await OnGo.InvokeAsync(item.Route);
    }
}
