using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Mail;

/// <summary>
/// One concern of the compose page: who an email is for. Put names in and the names that match come back, with a choice beside
/// each, and what has been chosen for this email stays listed here with a way to take one off.
/// </summary>
public class MailPeoplePick : ComponentBase, IDisposable
{
    /// <summary>What has been chosen so far.</summary>
    [Parameter, EditorRequired] public List<MailPersonPickDto> Chosen { get; set; } = new();

    /// <summary>The people already on the thread: counted into the cap unless each person gets an email of their own.</summary>
    [Parameter] public int OnThread { get; set; } = 1;

    /// <summary>Raised with the new list whenever someone is chosen or taken off.</summary>
    [Parameter] public EventCallback<List<MailPersonPickDto>> ChosenChanged { get; set; }

    /// <summary>The thread being added to, passed on to the search.</summary>
    [Parameter] public int? ThreadId { get; set; }

    /// <summary>The compose page's placeholder and list label, passed down so the picker reads right whether it is writing to
    /// someone or adding to a thread.</summary>
    [Parameter] public string Placeholder { get; set; } = "Search people by name";

    /// <summary>
    /// Also labels the group of chips and the list of people found.
    /// </summary>
    [Parameter] public string Label { get; set; } = "To";

    /// <summary>What is said when nothing has been written and nobody can be found.</summary>
    [Parameter] public string NobodyNote { get; set; } = "You can write to staff who have Skywire: the staff you can see, and everyone in your branch.";

    /// <summary>Each person chosen gets an email of their own: the thread's people are not counted into the cap.</summary>
    [Parameter] public bool Each { get; set; }

    /// <summary>Nothing is listed until something is written in the box.</summary>
    [Parameter] public bool SearchFirst { get; set; }

    /// <summary>Lets the list of people found stand taller.</summary>
    [Parameter] public bool Tall { get; set; }

    /// <summary>Shows what has been chosen as chips: a group with anyone chosen in it as one chip, the rest on their own.</summary>
    [Parameter] public bool ShowChips { get; set; }

    /// <summary>
    /// Each group's Open flag is changed here in place, so whether a group is shown open lasts as
    /// long as the group object the parent holds.
    /// </summary>
    [Parameter] public List<MailToGroup>? Groups { get; set; }

    private string _term = "";
    private List<MailPersonPickDto>? _found;
    private string? _failure;

    private CancellationTokenSource? _cts;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The id of the search box.</summary>
    [Parameter] public string? SearchId { get; set; }

    /// <summary>The records the email is about: when there are any, only people who may read them are offered. Null or empty
    /// searches everyone the sender can write to.</summary>
    [Parameter] public IReadOnlyCollection<int>? ReadsFor { get; set; }

    /// <summary>Whether the cap on people per email has been reached.</summary>
    private bool Full => (Each ? Chosen.Count : OnThread + Chosen.Count) >= 1000;

    /// <summary>
    /// People are matched by UserId, so a copy of a chosen person from a fresh search still shows
    /// as chosen.
    /// </summary>
    private bool IsChosen(MailPersonPickDto p) => Chosen.Any(c => c.UserId == p.UserId);

    /// <summary>True while nothing has been asked for and SearchFirst is how the picker starts: the words that ask or say so
    /// stand down instead.</summary>
    private bool Idle => SearchFirst && _term.Trim().Length == 0;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ShowChips && Chosen.Count > 0)
        {
            // Only groups that have at least one chosen member get a chip. Groups left null counts
            // as having no groups.
            var groups = (Groups ?? new List<MailToGroup>()).Where(g => g.In(Chosen) > 0).ToList();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ml-to");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-label", Label);
            foreach (var group in groups)
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "ml-chip");
                builder.AddAttribute(6, "data-group", "1");
                builder.OpenElement(7, "span");
                builder.AddContent(8, MailWords.GroupChip(group.Name, group.In(Chosen)));
                builder.CloseElement();
                builder.AddMarkupContent(9, "\r\n                ");
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "type", "button");
                builder.AddAttribute(12, "class", "ml-chip-x");
                builder.AddAttribute(13, "aria-expanded", group.Open ? "true" : "false");
                builder.AddAttribute(14, "title", MailWords.GroupShowWho(group.Name, group.Open));
                builder.AddAttribute(15, "aria-label", MailWords.GroupShowWho(group.Name, group.Open));
                // Only flips the flag on the group object. The re-render that follows the event
                // shows or hides its members.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { group.Open = !group.Open; }));
                builder.AddMarkupContent(17, "▾");
                builder.CloseElement();
                builder.AddMarkupContent(18, "\r\n                ");
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "type", "button");
                builder.AddAttribute(21, "class", "ml-chip-x");
                builder.AddAttribute(22, "title", MailWords.Remove(group.Name));
                builder.AddAttribute(23, "aria-label", MailWords.Remove(group.Name));
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TakeOffGroupAsync(group)));
                builder.AddMarkupContent(25, "✕");
                builder.CloseElement();
                builder.CloseElement();
            }
            // The people who are not covered by a group chip get a chip of their own.
            foreach (var person in MailToGroup.OnTheirOwn(Chosen, groups))
            {
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "ml-chip");
                builder.OpenElement(28, "span");
                builder.AddContent(29, person.Name);
                builder.CloseElement();
                builder.AddMarkupContent(30, "\r\n                ");
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "type", "button");
                builder.AddAttribute(33, "class", "ml-chip-x");
                builder.AddAttribute(34, "title", MailWords.Remove(person.Name));
                builder.AddAttribute(35, "aria-label", MailWords.Remove(person.Name));
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TakeOffAsync(person)));
                builder.AddMarkupContent(37, "✕");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            foreach (var group in groups.Where(g => g.Open))
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "ml-pick");
                builder.AddAttribute(40, "role", "group");
                builder.AddAttribute(41, "aria-label", MailWords.GroupWho(group.Name));
                foreach (var person in group.People)
                {
                    var isIn = IsChosen(person);
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "ml-pick-r");
                    // Inverted from the search list: here data-on marks a member who is left out,
                    // and aria-pressed is "true" for the "Put back" state.
                    builder.AddAttribute(44, "data-on", isIn ? null : "1");
                    builder.OpenComponent<DsAvatar>(45);
                    builder.AddComponentParameter(46, "Name", person.Name);
                    builder.AddComponentParameter(47, "Size", 26);
                    builder.CloseComponent();
                    builder.AddMarkupContent(48, "\r\n                    ");
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "ml-pick-t");
                    builder.OpenElement(51, "span");
                    builder.AddAttribute(52, "class", "ml-pick-n");
                    builder.AddContent(53, person.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(54, "\r\n                        ");
                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "ml-pick-s");
                    // A left-out member reads "Nurse · left out", for example. An empty Position
                    // gives only "left out", because empty words are dropped before the join.
                    builder.AddContent(57, isIn
                        ? person.Position
                        : string.Join(" · ", new[] { person.Position, "left out" }.Where(w => !string.IsNullOrEmpty(w))));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(58, "\r\n                    ");
                    builder.OpenElement(59, "button");
                    builder.AddAttribute(60, "type", "button");
                    builder.AddAttribute(61, "class", "pctl");
                    builder.AddAttribute(62, "aria-pressed", isIn ? "false" : "true");
                    builder.AddAttribute(63, "aria-label", isIn ? MailWords.LeaveOutName(person.Name) : MailWords.PutBackName(person.Name));
                    builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(person)));
                    builder.AddContent(65, isIn ? "Leave out" : "Put back");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The members left out are counted from Chosen: a group of 5 with 3 chosen gives 2
                // left out and 3 in. A null result shows no hint.
                var leftOut = MailWords.GroupLeftOut(group.People.Count - group.In(Chosen), group.In(Chosen));
                if (leftOut is not null)
                {
                    builder.OpenElement(66, "span");
                    builder.AddAttribute(67, "class", "dhint");
                    builder.AddAttribute(68, "role", "status");
                    builder.AddContent(69, leftOut);
                    builder.CloseElement();
                }
            }
        }

        builder.OpenElement(70, "label");
        builder.AddAttribute(71, "class", "dsg-srch");
        builder.OpenElement(72, "span");
        builder.OpenComponent<DsStrokeIcon>(73);
        builder.AddComponentParameter(74, "Kind", "search");
        builder.AddComponentParameter(75, "Size", "13");
        builder.AddComponentParameter(76, "StrokeWidth", 1.6);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(77, "\r\n    ");
        builder.OpenElement(78, "input");
        builder.AddAttribute(79, "type", "search");
        builder.AddAttribute(80, "id", SearchId);
        builder.AddAttribute(81, "placeholder", Placeholder);
        builder.AddAttribute(82, "aria-label", Placeholder);
        builder.AddAttribute(83, "autocomplete", "off");
        builder.AddAttribute(84, "value", _term);
        // Runs on every keystroke. SearchAsync waits briefly and cancels, so only the last word
        // typed is searched.
        builder.AddAttribute(85, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SearchAsync));
        // Kept so the focus can go back to the box after someone is chosen.
        builder.AddElementReferenceCapture(86, element => box = element);
        builder.CloseElement();
        builder.CloseElement();

        // A failure replaces the list and the hints, and it is announced at once as an alert.
        if (_failure is { } failure)
        {
            builder.OpenElement(87, "span");
            builder.AddAttribute(88, "class", "dbad");
            builder.AddAttribute(89, "role", "alert");
            builder.AddContent(90, failure);
            builder.CloseElement();
        }
        else if (!Idle)
        {
            // Null means no answer has come yet. A failed search sets an empty list instead, so
            // this hint never stays up after an error.
            if (_found is null)
            {
                builder.OpenElement(91, "span");
                builder.AddAttribute(92, "class", "dhint");
                builder.AddAttribute(93, "role", "status");
                builder.AddContent(94, "Reading who you can write to…");
                builder.CloseElement();
            }
            else if (_found.Count == 0)
            {
                builder.OpenElement(95, "span");
                builder.AddAttribute(96, "class", "dhint");
                builder.AddAttribute(97, "role", "status");
                // An empty list with no words typed means there is nobody to write to at all, so
                // the general note is shown instead of "no match".
                builder.AddContent(98, _term.Trim().Length > 0 ? MailWords.NobodyMatches(_term) : NobodyNote);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(99, "div");
                builder.AddAttribute(100, "class", "ml-pick");
                builder.AddAttribute(101, "data-tall", Tall ? "1" : null);
                builder.AddAttribute(102, "role", "group");
                builder.AddAttribute(103, "aria-label", Label);
                foreach (var person in _found)
                {
                    var chosen = IsChosen(person);
                    builder.OpenElement(104, "div");
                    builder.AddAttribute(105, "class", "ml-pick-r");
                    builder.AddAttribute(106, "data-on", chosen ? "1" : null);
                    builder.OpenComponent<DsAvatar>(107);
                    builder.AddComponentParameter(108, "Name", person.Name);
                    builder.AddComponentParameter(109, "Size", 26);
                    builder.CloseComponent();
                    builder.AddMarkupContent(110, "\r\n                ");
                    builder.OpenElement(111, "span");
                    builder.AddAttribute(112, "class", "ml-pick-t");
                    builder.OpenElement(113, "span");
                    builder.AddAttribute(114, "class", "ml-pick-n");
                    builder.AddContent(115, person.Name);
                    builder.CloseElement();
                    var kind = MailWords.KindOf(person.Position, person.IsClient);
                    if (kind is not null)
                    {
                        builder.OpenElement(116, "span");
                        builder.AddAttribute(117, "class", "ml-pick-s");
                        builder.AddAttribute(118, "title", person.IsClient ? "A client in a team you lead. They read everything on a thread with them." : null);
                        builder.AddContent(119, kind);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(120, "\r\n                ");
                    builder.OpenElement(121, "button");
                    builder.AddAttribute(122, "type", "button");
                    builder.AddAttribute(123, "class", "pctl");
                    builder.AddAttribute(124, "aria-pressed", chosen ? "true" : "false");
                    builder.AddAttribute(125, "aria-label", MailWords.ChooseLabel(person.Name, chosen));
                    // Only people not yet chosen are disabled at the cap. Chosen people stay
                    // enabled so they can still be taken off.
                    builder.AddAttribute(126, "disabled", !chosen && Full);
                    builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(person)));
                    builder.AddContent(128, chosen ? "✓ Chosen" : "Choose");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        // Which room hint is shown follows the same counting rule as Full.
        var room = Each ? MailWords.RoomForEach(Chosen.Count) : MailWords.RoomFor(OnThread, Chosen.Count);
        if (room is not null)
        {
            builder.OpenElement(129, "span");
            builder.AddAttribute(130, "class", "dhint");
            builder.AddAttribute(131, "role", "status");
            builder.AddContent(132, room);
            builder.CloseElement();
        }
    }

    protected override Task OnInitializedAsync()
    {
        // With SearchFirst nothing is fetched until something is typed. Otherwise everyone
        // reachable is listed at once, using the empty term.
        if (SearchFirst) { return Task.CompletedTask; }
        _cts = new CancellationTokenSource();
        return FindAsync("", _cts.Token);
    }

    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }

    private async Task SearchAsync(ChangeEventArgs e)
    {
        _term = e.Value?.ToString() ?? "";
        // The earlier search is cancelled before the new term is used, so its answer cannot
        // overwrite this one.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        // With SearchFirst, an empty box lists nobody and asks for nothing.
        if (Idle) { _found = null; _failure = null; return; }
        try
        {
            // Waits 250 ms for typing to settle. A keystroke within that time cancels the wait and
            // the search never runs.
            await Task.Delay(250, token);
            await FindAsync(_term.Trim(), token);
        }
        catch (OperationCanceledException) { /* typed over: a later search came in */ }
    }

    private async Task FindAsync(string term, CancellationToken token)
    {
        try
        {
            // The readers of the records when there are any, otherwise everyone the sender can write to.
            var found = ReadsFor is { Count: > 0 }
                ? await Api.FindMailReadersAsync(term, ReadsFor)
                : await Api.FindMailPeopleAsync(term, ThreadId);
            // An answer that arrives after a newer search has started is dropped, both here and on
            // failure.
            if (token.IsCancellationRequested) { return; }
            _found = found;
            _failure = null;
        }
        catch (Exception ex)
        {
            if (token.IsCancellationRequested) { return; }
            // Set to empty, not null, so the page stops saying it is still reading.
            _found = new();
            _failure = "The search did not finish. " + ex.ToClause();
        }

        // Needed because this also runs outside an event handler, from initialisation and after
        // the debounce.
        StateHasChanged();
    }

    /// <summary>Chooses a person, or takes them off when already chosen. Choosing also clears the search.</summary>
    private async Task ToggleAsync(MailPersonPickDto person)
    {
        // Taking someone off is always allowed, even at the cap. Only adding is blocked when the
        // list is full.
        if (IsChosen(person)) { await TakeOffAsync(person); return; }
        if (Full) { return; }

        // A new list is handed up, and Chosen itself is never changed here. The parent owns the
        // list and sends it back down.
        await ChosenChanged.InvokeAsync([.. Chosen, person]);
        await ClearSearchAsync();
    }

    /// <summary>Choosing empties the box, because the word is the search's and the next word is somebody else's. The empty
    /// search runs again and the focus comes back to the box.</summary>
    private async Task ClearSearchAsync()
    {
        // Nothing was typed, so there is nothing to clear, no search is rerun and the focus is
        // left where it is.
        if (_term.Length == 0) { return; }
        _term = "";
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        // With SearchFirst, an empty box lists nobody.
        if (Idle) { _found = null; _failure = null; StateHasChanged(); }
        else { await FindAsync("", token); }
        // Runs after the list is refreshed, so the box is still rendered when the focus is placed.
        try { await box.FocusAsync(); }
        catch { /* nothing to put the focus on: the page reloaded under it */ }
    }

    private ElementReference box;

    /// <summary>Takes one person off the chosen list.</summary>
    private Task TakeOffAsync(MailPersonPickDto person) => ChosenChanged.InvokeAsync(
        Chosen.Where(c => c.UserId != person.UserId).ToList());

    /// <summary>Takes the whole group off in one step; without Groups nothing changes.</summary>
    private Task TakeOffGroupAsync(MailToGroup group) => Groups is { } all
        ? ChosenChanged.InvokeAsync(MailToGroup.Without(Chosen, all, group))
        : Task.CompletedTask;
}
