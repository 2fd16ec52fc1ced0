/*
 * Renders the staff picker rail used when reviewing pending appointments. It shows a search box,
 * an optional team menu, an everyone button with a head count, and one row per person with a tick
 * box and a show-only button. The parent owns the selection: Picked and the counts come in as
 * parameters, and each click is passed back through OnAll, OnOnly, OnTick or OnClient rather than
 * changing local state. The only local state is the search text, the client results and a list of
 * all reviewable workers fetched on first search. TypedAsync fills these after a debounce, and
 * Listed and Outside read them on every render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Picker of the staff whose pending appointments are reviewed: everyone, one person only, or a ticked set,
/// with a search that also finds staff outside the team and clients.
/// </summary>
public class ReviewWhoRail : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Parameter] public IReadOnlyList<WhoRow> Staff { get; set; } = Array.Empty<WhoRow>();
    /// <summary>
    /// An empty collection marks the everyone choice; the all button shows as pressed only then.
    /// </summary>
    [Parameter] public IReadOnlyCollection<int> Picked { get; set; } = Array.Empty<int>();
    [Parameter] public int AllCount { get; set; }
    [Parameter] public string AllLabel { get; set; } = "Everyone in your teams";
    [Parameter] public string? TeamLabel { get; set; }
    [Parameter] public ApptReviewWorkersDto? TeamWorkers { get; set; }

    [Parameter] public RenderFragment? TeamMenu { get; set; }

    [Parameter] public EventCallback OnAll { get; set; }
    [Parameter] public EventCallback<int> OnOnly { get; set; }
    [Parameter] public EventCallback<int> OnTick { get; set; }

    [Parameter] public EventCallback<int> OnClient { get; set; }

    /// <summary>
    /// Stays null until a client search has returned, which keeps "Nobody found" hidden while a
    /// lookup is pending or after it failed.
    /// </summary>
    private List<ApptPersonDto>? _clients;

    /// <summary>
    /// Turns a flag into the strings written to data-on and aria-pressed.
    /// </summary>
    private static string On(bool on) => on ? "1" : "0";
    private static string Ar(bool on) => on ? "true" : "false";
    /// <summary>
    /// Text made only of spaces counts as no search, so the rail keeps its normal list.
    /// </summary>
    private bool Searching => _q.Trim().Length > 0;

    /// <summary>
    /// The typed search split into words; a name matches when it contains every word.
    /// </summary>
    private string[] Words => _q.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    /// <summary>
    /// Every word must appear somewhere in the name, in any order and ignoring case: "a b" matches
    /// a name containing both letters. Callers only use this while Searching, so Words is never
    /// empty here.
    /// </summary>
    private bool Matches(string name) => Words.All(t => name.Contains(t, StringComparison.OrdinalIgnoreCase));
    private string? _clientFailure;
    /// <summary>
    /// Numbers each debounced search; a reply is stored only while its number is still the latest,
    /// so an older reply that arrives last cannot overwrite a newer one.
    /// </summary>
    private int _seq;
    private CancellationTokenSource? _wait;

    private async Task OnlyAsync(int id)
    {
        // The search is reset before the parent is told, so the rerender that follows shows the
        // unsearched list.
        Clear();
        await OnOnly.InvokeAsync(id);
    }

    private async Task PickClientAsync(int id)
    {
        Clear();
        await OnClient.InvokeAsync(id);
    }

    private void Clear()
    {
        // Cancels any pending debounce so a half-typed search does not start its lookups after the
        // pick.
        _wait?.Cancel();
        _q = "";
        _clients = null;
        _clientFailure = null;
    }

    /// <summary>
    /// Debounced by 250 ms; a newer keystroke discards the results of an older one.
    /// </summary>
    private async Task TypedAsync(ChangeEventArgs e)
    {
        _q = e.Value?.ToString() ?? "";
        // Cancelling the previous token ends its Task.Delay early, which is how the 250 ms wait
        // restarts on each keystroke.
        _wait?.Cancel();
        var q = _q.Trim();
        // Emptying the box drops client results and errors at once without calling the API.
        if (q.Length == 0) { _clients = null; _clientFailure = null; return; }

        var wait = _wait = new CancellationTokenSource();
        var seq = ++_seq;
        try { await Task.Delay(250, wait.Token); }
        catch (TaskCanceledException) { return; }

        // The full worker list is fetched only while it is still null. A failure leaves it null,
        // so the next search tries again, and until then Outside stays empty.
        if (_everyone is null)
        {
            try
            {
                var everyone = await Api.GetReviewWorkersAsync(null);
                // A newer search started during the call, so this one stops and leaves the loading
                // to it.
                if (seq != _seq) return;
                _everyone = everyone;
            }
            catch (Exception) { /*rail draws without*/ }
        }

        try
        {
            var found = await Api.FindApptPeopleAsync(q, ApptPeopleKind.Clients);
            if (seq != _seq) return;
            // Only entries flagged IsClient are kept from the people search.
            _clients = found.Where(p => p.IsClient).ToList();
            _clientFailure = null;
        }
        catch (Exception e2)
        {
            // A stale failure is ignored just like a stale result; the current one clears the list
            // and keeps the message for display.
            if (seq != _seq) return;
            _clients = null;
            _clientFailure = e2.ToUserMessage();
        }
    }

    private List<WhoRow> Listed
    {
        get
        {
            // Keyed by id so rows from Staff keep their counts; ToDictionary throws if Staff holds
            // the same id twice.
            var counted = Staff.ToDictionary(s => s.Id);
            if (!Searching)
            {
                // Team workers come first in the concatenation, so when both lists carry an id the
                // team's name wins.
                var names = (TeamWorkers?.Workers ?? new()).Concat(_everyone?.Workers ?? new())
                    .GroupBy(w => w.Id).ToDictionary(g => g.Key, g => g.First().Name);
                // Picked people with no Staff row are appended with a count of 0 so a tick never
                // vanishes from the rail. For example, Picked {4, 9} with Staff holding only 4
                // adds a row for 9, named from the worker lists or "Staff member".
                var rest = Picked.Where(id => !counted.ContainsKey(id))
                    .Select(id => new WhoRow(id, names.GetValueOrDefault(id) ?? "Staff member", 0));
                return Staff.Concat(rest).ToList();
            }
            // While searching, only team workers are candidates, and Staff rows whose id is not
            // among them are left out here. Matches are sorted by count, highest first, then by
            // name.
            return (TeamWorkers?.Workers ?? new())
                .Where(w => Matches(w.Name))
                .Select(w => counted.TryGetValue(w.Id, out var r) ? r : new WhoRow(w.Id, w.Name, 0))
                .OrderByDescending(w => w.Count).ThenBy(w => w.Name)
                .ToList();
        }
    }

    private ApptReviewWorkersDto? _everyone;

    private HashSet<int> TeamIds => (TeamWorkers?.Workers ?? new()).Select(w => w.Id).ToHashSet();

    /// <summary>
    /// The head count: listed staff out of the team's size, or just the listed count when there is no team.
    /// </summary>
    private string HeadLine
    {
        get
        {
            // Worked case: a team of 5 and Staff ids 0, 3, 7 and 9, where only 3 and 7 are in the
            // team, gives "2 of 5 listed".
            var team = TeamWorkers?.Workers.Count ?? 0;
            var ids = TeamIds;
            // Id 0, the open shifts, is never counted as a person; with no team, every other Staff
            // row counts.
            var listed = Staff.Count(s => s.Id != 0 && (team == 0 || ids.Contains(s.Id)));
            return team > 0 ? $"{listed} of {team} listed" : $"{listed} listed";
        }
    }

    /// <summary>
    /// While searching, the matching staff who are not in the team, with their counts.
    /// </summary>
    private List<WhoRow> Outside
    {
        get
        {
            // Stays empty until the full worker list has loaded.
            if (!Searching || _everyone is null) return new();
            var team = TeamIds;
            var counted = Staff.ToDictionary(s => s.Id);
            return _everyone.Workers
                .Where(w => !team.Contains(w.Id) && Matches(w.Name))
                .Select(w => counted.TryGetValue(w.Id, out var r) ? r : new WhoRow(w.Id, w.Name, w.ToCheck))
                .OrderByDescending(w => w.Count).ThenBy(w => w.Name)
                .ToList();
        }
    }

    /// <summary>
    /// A person and the count of their appointments shown. Id 0 stands for the open shifts.
    /// </summary>
    public sealed record WhoRow(int Id, string Name, int Count);

    /// <summary>
    /// The sequence numbers 60 to 79 are fixed per call site so Blazor's diff can match each row's
    /// frames between renders.
    /// </summary>
    private RenderFragment RowOf(WhoRow w, string? where) => b =>
    {
        var on = Picked.Contains(w.Id);
        var who = w.Id == 0 ? "Open shifts" : w.Name;
        b.OpenElement(60, "span"); b.AddAttribute(61, "class", "avl-wr");
        // The open-shift row gets an inert placeholder instead of a tick box, so it can be shown
        // alone but not ticked.
        if (w.Id == 0)
        {
            b.AddMarkupContent(62, "<span class=\"avl-tk\" aria-hidden=\"true\"></span>");
        }
        else
        {
            b.OpenElement(63, "input"); b.AddAttribute(64, "type", "checkbox"); b.AddAttribute(65, "class", "avl-tk");
            b.AddAttribute(66, "checked", on);
            b.AddAttribute(67, "aria-label", (on ? "Take " : "Add ") + who + (on ? " off the list" : " to the list"));
            // Ticking only reports the id; the parent decides whether to add or remove it and
            // sends back a new Picked.
            b.AddAttribute(68, "onchange", EventCallback.Factory.Create(this, () => OnTick.InvokeAsync(w.Id)));
            b.CloseElement();
        }
        b.OpenElement(69, "button"); b.AddAttribute(70, "type", "button"); b.AddAttribute(71, "class", "avl-fr");
        b.AddAttribute(72, "data-on", On(on));
        b.AddAttribute(73, "aria-pressed", Ar(on));
        b.AddAttribute(74, "aria-label", who + (where is null ? "" : ", " + where) + ", " + w.Count + " shown, show only them");
        // Clicking the name narrows the view to that one person and clears any search.
        b.AddAttribute(75, "onclick", EventCallback.Factory.Create(this, () => OnlyAsync(w.Id)));
            b.OpenElement(76, "span"); b.AddContent(77, who); b.CloseElement();
            b.OpenElement(78, "span"); b.AddContent(79, w.Count); b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        {
            __builder.OpenElement(0, "input");
            __builder.AddAttribute(1, "class", "rsh-pq");
            __builder.AddAttribute(2, "type", "search");
            __builder.AddAttribute(3, "value", _q);
            // Each input event runs TypedAsync, and _q is written back as the box's value on
            // render.
            __builder.AddAttribute(4, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, TypedAsync));
            __builder.AddAttribute(5, "placeholder", "Find staff or a client");
            __builder.AddAttribute(6, "aria-label", "Find staff or a client");
            __builder.AddAttribute(7, "autocomplete", "off");
            __builder.AddAttribute(8, "spellcheck", "false");
            __builder.CloseElement();
        }
        if (TeamMenu is not null) { __builder.OpenElement(9, "div"); __builder.AddAttribute(10, "class", "avl-team"); __builder.AddContent(11, TeamMenu); __builder.CloseElement(); }
        if (!Searching)
        {
            __builder.OpenElement(12, "span"); __builder.AddAttribute(13, "class", "avl-rh avl-rhs");
            __builder.AddMarkupContent(14, "<span>Staff</span>"); __builder.OpenElement(15, "span"); __builder.AddContent(16, HeadLine); __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n    ");
        __builder.OpenElement(18, "button"); __builder.AddAttribute(19, "type", "button"); __builder.AddAttribute(20, "class", "avl-fr");
        // The all button is pressed exactly when nothing is picked.
        __builder.AddAttribute(21, "data-on", On(Picked.Count == 0));
        __builder.AddAttribute(22, "aria-pressed", Ar(Picked.Count == 0));
        __builder.AddAttribute(23, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnAll.InvokeAsync()));
            __builder.OpenElement(24, "b"); __builder.AddContent(25, AllLabel); __builder.CloseElement(); __builder.OpenElement(26, "span"); __builder.AddContent(27, AllCount); __builder.CloseElement();
        __builder.CloseElement();
        }

        __builder.OpenElement(28, "div"); __builder.AddAttribute(29, "class", "avl-who");
        __builder.AddAttribute(30, "role", "group"); __builder.AddAttribute(31, "aria-label", Searching ? "Found" : "Staff");
        // Rows from Listed carry no location label; the Outside rows below add one to their
        // aria-label.
        foreach (var w in Listed) __builder.AddContent(32, RowOf(w, null));
        if (Searching)
        {
            if (Outside.Count > 0)
            {
                __builder.OpenElement(33, "span"); __builder.AddAttribute(34, "class", "avl-rh"); __builder.AddAttribute(35, "aria-hidden", "true");
                __builder.AddContent(36, GridRules.OutsideHeading(TeamLabel, "Everyone you review", Listed.Count == 0));
                __builder.CloseElement();
                // Each outside row names the team it falls outside of, with a generic phrase when
                // TeamLabel is blank.
                foreach (var w in Outside) __builder.AddContent(37, RowOf(w, "outside " + (string.IsNullOrWhiteSpace(TeamLabel) ? "the team picked" : TeamLabel)));
            }

            // A client load failure takes the place of the client section and shows its message.
            if (_clientFailure is { } cerr)
            {
                __builder.OpenElement(38, "span"); __builder.AddAttribute(39, "class", "k avl-rn"); __builder.AddAttribute(40, "role", "status");
                __builder.AddContent(41, "Clients did not load. "); __builder.AddContent(42, cerr);
                __builder.CloseElement();
            }
            else if (_clients is { Count: > 0 } cs)
            {
                __builder.AddMarkupContent(43, "<span class=\"avl-rh\" aria-hidden=\"true\">Clients</span>");
                foreach (var c in cs)
                {
                    __builder.OpenElement(44, "span"); __builder.AddAttribute(45, "class", "avl-wr");
                    __builder.AddMarkupContent(46, "<span class=\"avl-tk\" aria-hidden=\"true\"></span>\r\n                    ");
                    __builder.OpenElement(47, "button"); __builder.AddAttribute(48, "type", "button"); __builder.AddAttribute(49, "class", "avl-fr");
                    __builder.AddAttribute(50, "aria-label", c.Name + ", client");
                    // Picking a client clears the search, then passes the client's id to the
                    // parent.
                    __builder.AddAttribute(51, "onclick", EventCallback.Factory.Create(this, () => PickClientAsync(c.Id)));
                    __builder.OpenElement(52, "span"); __builder.AddContent(53, c.Name); __builder.CloseElement();
                    __builder.AddMarkupContent(54, "<span>Client</span>");
                    __builder.CloseElement(); // button
                    __builder.CloseElement(); // row
                }
            }

            // "Nobody found" appears only after a client search has returned, and only when staff,
            // outside staff and clients are all empty.
            if (_clients is not null && Listed.Count == 0 && Outside.Count == 0 && _clients.Count == 0) __builder.AddMarkupContent(55, "<span class=\"k avl-rn\" role=\"status\">Nobody found</span>");
        }
        __builder.CloseElement();
        if (!Searching)
        {
            __builder.OpenElement(56, "span"); __builder.AddAttribute(57, "class", "k avl-rn avl-rnote");
            // The note depends on whether Staff is empty and always ends with a hint to search.
            __builder.AddContent(58, Staff.Count == 0 ? "Nobody here has a shift in this list." : "Staff with nothing here are not listed.");
            __builder.AddContent(59, " Search to find anyone.");
            __builder.CloseElement();
        }
    }

    private string _q = "";
}
