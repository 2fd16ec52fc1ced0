/*
 * Renders a personal reminder list as a hand-built render tree. It reads the items, the load
 * failure and the last-action line from the injected ReminderList, and sends each tick, snooze,
 * keep, undo, save and delete back through that list with the API client, keeping any returned
 * string as the failure to show. On initialisation it subscribes to the list's and the
 * preferences' Changed events, registers LoadAsync with a cascading freshness tracker and reports
 * unsaved form changes to the editor registry; Dispose undoes each of these. Editing fills a
 * private Draft shown in a drawer, unless EditsInSlideout is set, in which case each open is
 * forwarded to the list and a slide-out copy picks it up through TakeEditAsked. The form's link
 * picker waits briefly after typing, merges page, people and team results, and drops answers for
 * superseded terms by cancelling the previous token.
 */
using System.Globalization;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Manager;

/// <summary>
/// Your reminders, grouped by when they are due. Each one has a tick, its text, a due line, a Must be
/// done mark, a snooze clock and a pencil. A tick, snooze or keep can be taken back with Undo. Pencilling
/// a reminder opens it in the drawer, or hands it to the slide-out's own pane when that is where editing
/// happens.
/// </summary>
public class Reminders : ComponentBase, IDisposable
{
    /// <summary>
    /// The form's working copy, and null while no form is open. It drives the drawer's Open flag
    /// and the unsaved-change check, and while it is set TakeEditAsked will not open another form.
    /// </summary>
    private Draft? _edit;
    /// <summary>
    /// Failure text from the last save or delete, shown inside the drawer. It is cleared each time
    /// a form opens, so an old failure never greets a fresh form.
    /// </summary>
    private string? _editFailure;
    /// <summary>
    /// Failure from the last list action run through Run. While it is set it replaces the list's
    /// last-action line and hides Undo. Each run overwrites it, so a later success clears it.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// True while a save, delete or list action is awaited. It disables the tick, Keep, Set a date,
    /// Done, Undo and Delete buttons and the drawer's save, so a second click cannot start an
    /// overlapping call.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Id of the reminder whose snooze menu is open. Only one id is held, so opening the clock on
    /// another row closes the first menu.
    /// </summary>
    private int? _snoozeFor;
    /// <summary>
    /// Words typed in the list search box. They are applied only while Searchable holds, so a query
    /// left over after the list shrinks below six is kept but ignored.
    /// </summary>
    private string? _query;
    /// <summary>
    /// Set while a link search waits for its pause and remote answers, so an empty result list
    /// reads Searching rather than Nothing matches.
    /// </summary>
    private bool _searching;
    /// <summary>
    /// Token for the newest link search. Each keystroke cancels the one before it, and CloseEdit
    /// and Dispose cancel it too, so only the latest term's answer can land.
    /// </summary>
    private CancellationTokenSource? _searchCts;
    /// <summary>
    /// Teams fetched by the first search that gets past the pause, then reused by later searches.
    /// TeamsAsync turns a failed fetch into an empty list, and that empty list is kept here too, so
    /// teams are not fetched again after a failure.
    /// </summary>
    private List<TeamListDto>? _teams;
    /// <summary>
    /// Handle from the freshness tracker. It is told when a load lands and is disposed with the
    /// component.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Text in the form's link search box, which is separate from the list search in _query.
    /// </summary>
    private string _q = string.Empty;
    /// <summary>
    /// Options under the link search box. They start as the first six pages and are replaced on
    /// each search.
    /// </summary>
    private List<ReminderLink> _results = [];

    [Inject] SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] PersonalPreferences Prefs { get; set; } = null!;
    [Inject] NavigationManager Nav { get; set; } = null!;
    /// <summary>
    /// Shared reminder store that owns the items, the load failure, the last undoable action and
    /// the edit asks. Its Changed event is what repaints this component when another component acts
    /// on the list.
    /// </summary>
    [Inject] ReminderList List { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// When set, the head shows a close button, and InSlideout treats this component as sitting in
    /// a slide-out.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Opens your reminders in a new window. Where it is set, the head gets a pop-out button.</summary>
    [Parameter] public EventCallback OnPopOut { get; set; }

    /// <summary>Open straight on a blank reminder, for the Add button in its drawer.</summary>
    [Parameter] public bool StartNew { get; set; }

    /// <summary>
    /// Editing is handed to the reminder list, for the slide-out's own pane to open, so this component
    /// hosts no drawer of its own.
    /// </summary>
    [Parameter] public bool EditsInSlideout { get; set; }

    /// <summary>
    /// Worked out only from whether a close callback was supplied. It decides whether the drawer is
    /// windowed, whether a closed drawer is rendered at all, and whether edit asks from the list
    /// are taken.
    /// </summary>
    private bool InSlideout => OnClose.HasDelegate;

    /// <summary>Whether the List opens a reminder in a drawer of its own.</summary>
    private bool HostsDrawer => !EditsInSlideout;

    /// <summary>Search by words turns on once the list is long enough for a glance to miss one, six reminders in.</summary>
    private bool Searchable => List.Items is { Count: >= 6 };

    /// <summary>
    /// Used both as the heading's id and as the section's aria-labelledby, so it has to be unique
    /// on the page for the label to resolve.
    /// </summary>
    [Parameter] public string TitleId { get; set; } = "rm-title";

    /// <summary>
    /// When a tracker cascades in, LoadAsync is registered with it so it can call for a reload.
    /// Without one, this component loads the list only during initialisation.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Builds the head, the optional search box, the grouped rows, the status line and the drawer
    /// by hand. Sequence numbers are fixed per call site rather than per item, and each row is
    /// keyed by reminder id with SetKey so the diff matches rows across renders when the order
    /// changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "rm");
        builder.AddAttribute(2, "aria-labelledby", TitleId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "rmh");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "rmhx");
        builder.OpenElement(7, "h2");
        builder.AddAttribute(8, "class", "rmht");
        builder.AddAttribute(9, "id", TitleId);
        builder.AddContent(10, "Your reminders");
        builder.CloseElement();
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "rmhs");
        // The count sub-line stays empty until items have loaded.
        builder.AddContent(14, List.Items is { } counted ? ReminderWords.Sub(counted.Count) : "");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "rmadd");
        builder.AddAttribute(19, "title", "Write a new reminder");
        // Disabled only while items is null, that is before any load succeeds. A loaded but empty
        // list still allows New.
        builder.AddAttribute(20, "disabled", List.Items == null);
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
        builder.AddContent(22, "New");
        builder.CloseElement();
        // The pop-out button appears only when a host supplied the callback.
        if (OnPopOut.HasDelegate)
        {
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "dhead-x rm-pop");
            builder.AddAttribute(26, "title", "Open your reminders in a new window");
            builder.AddAttribute(27, "aria-label", "Open your reminders in a new window");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPopOut));
            builder.OpenComponent<DsStrokeIcon>(29);
            builder.AddComponentParameter(30, "Kind", "popout");
            builder.AddComponentParameter(31, "Size", "14");
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (OnClose.HasDelegate)
        {
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "class", "dhead-x rm-close");
            builder.AddAttribute(35, "title", "Close (Esc)");
            builder.AddAttribute(36, "aria-label", "Close");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            builder.AddMarkupContent(38, "✕");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The search box appears only from six reminders up, matching the point at which the query
        // starts filtering.
        if (Searchable)
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "rmq");
            builder.OpenElement(41, "input");
            builder.AddAttribute(42, "type", "search");
            builder.AddAttribute(43, "class", "ds-input");
            builder.AddAttribute(44, "placeholder", "Search your reminders");
            builder.AddAttribute(45, "aria-label", "Search your reminders");
            builder.AddAttribute(46, "value", _query);
            // Typing only stores the query. The re-render that follows the event callback does the
            // filtering, with no delay and no server call.
            builder.AddAttribute(47, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs ev) => { _query = ev.Value?.ToString(); }));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "rmb");
        // The load error shows only when there are no items at all. If items survive from an
        // earlier load, a later failure falls to the next branch and leaves them on screen.
        if (List.Items == null && List.Failure is { } loadFailure)
        {
            builder.OpenComponent<DsStateInlineError>(50);
            builder.AddComponentParameter(51, "Title", "Your reminders did not load");
            builder.AddComponentParameter(52, "Message", loadFailure);
            builder.CloseComponent();
        }
        else if (List.Items is { } items)
        {
            // One clock reading serves the whole render, so grouping, each row's due text, the
            // stale check and the snooze choices all agree on what now is.
            var now = NzClock.Now;
            var staleDays = Prefs.ReminderStaleDays;
            // Below six items any leftover query is ignored and all items are shown. The same
            // shown list feeds the grouping and the nothing-matches check further down.
            IReadOnlyList<PersonalReminderDto> shown = Searchable ? ReminderWords.Matching(items, _query) : items;
            foreach (var group in ReminderWords.Groups(shown, now.Date, staleDays))
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "rmg");
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "rmgh");
                // A null value leaves the attribute out, so only late groups carry the tone.
                builder.AddAttribute(57, "data-tone", group.Late ? "late" : null);
                builder.OpenElement(58, "span");
                builder.AddContent(59, group.Label);
                builder.CloseElement();
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "rmgn");
                builder.AddContent(62, group.Items.Count);
                builder.CloseElement();
                builder.CloseElement();

                foreach (var r in group.Items)
                {
                    var when = ReminderWords.When(r, now, staleDays);
                    var stale = ReminderWords.IsStale(r, now.Date, staleDays);
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "rmr");
                    builder.AddAttribute(65, "data-must", r.MustDo ? "1" : null);
                    // Keying by id keeps each row's element and open snooze menu attached to the
                    // same reminder when a tick or snooze moves rows between groups.
                    builder.SetKey(r.Id);

                    builder.OpenElement(66, "button");
                    builder.AddAttribute(67, "type", "button");
                    builder.AddAttribute(68, "class", "rmc");
                    builder.AddAttribute(69, "title", ReminderWords.DoneTitle(r));
                    builder.AddAttribute(70, "aria-label", ReminderWords.DoneTitle(r) + ": " + r.Text);
                    builder.AddAttribute(71, "disabled", _busy);
                    // Each closure captures its own r from the foreach, so a click acts on the
                    // reminder its row was drawn for.
                    builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoneAsync(r)));
                    builder.AddMarkupContent(73, "✓");
                    builder.CloseElement();

                    builder.OpenElement(75, "span");
                    builder.AddAttribute(76, "class", "rmx");
                    builder.OpenElement(77, "span");
                    builder.AddAttribute(78, "class", "rmt");
                    builder.AddContent(79, r.Text);
                    builder.CloseElement();
                    builder.OpenElement(81, "span");
                    builder.AddAttribute(82, "class", "rmm");
                    builder.OpenElement(83, "span");
                    builder.AddAttribute(84, "class", "rmw");
                    builder.AddAttribute(85, "data-tone", when.Tone);
                    builder.AddContent(86, when.Text);
                    builder.CloseElement();
                    if (r.MustDo)
                    {
                        builder.OpenElement(87, "span");
                        builder.AddAttribute(88, "class", "rmmust");
                        builder.AddContent(89, "Must be done on the day");
                        builder.CloseElement();
                    }
                    // The repeat word is shown only when the rules say this due date and repeat
                    // setting actually recur.
                    if (ReminderRules.Repeats(r.DueDate, r.Repeat))
                    {
                        builder.OpenElement(90, "span");
                        builder.AddContent(91, ReminderWords.RepeatWord(r.Repeat, r.RepeatMonths));
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // A stale reminder gets three ways out: keep it, which asks again after the
                    // preference's number of days; give it a date through the form; or mark it
                    // done.
                    if (stale)
                    {
                        builder.OpenElement(92, "span");
                        builder.AddAttribute(93, "class", "rmask");
                        builder.AddAttribute(94, "role", "group");
                        builder.AddAttribute(95, "aria-label", "Still need this: " + r.Text);
                        builder.OpenElement(96, "button");
                        builder.AddAttribute(97, "type", "button");
                        builder.AddAttribute(98, "class", "rmundo");
                        // The title shows the current preference. With a stale-days setting of 14
                        // it reads: Keep it. Asks again in 14 days.
                        builder.AddAttribute(99, "title", $"Keep it. Asks again in {staleDays} days.");
                        builder.AddAttribute(100, "disabled", _busy);
                        builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KeepAsync(r)));
                        builder.AddContent(102, "Keep");
                        builder.CloseElement();
                        builder.OpenElement(104, "button");
                        builder.AddAttribute(105, "type", "button");
                        builder.AddAttribute(106, "class", "rmundo");
                        builder.AddAttribute(107, "title", "Give it a date, today to start with");
                        builder.AddAttribute(108, "disabled", _busy);
                        builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenSetDate(r)));
                        builder.AddContent(110, "Set a date");
                        builder.CloseElement();
                        builder.OpenElement(112, "button");
                        builder.AddAttribute(113, "type", "button");
                        builder.AddAttribute(114, "class", "rmundo");
                        builder.AddAttribute(115, "title", ReminderWords.DoneTitle(r));
                        builder.AddAttribute(116, "disabled", _busy);
                        builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoneAsync(r)));
                        builder.AddContent(118, "Done");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // Only a non-empty route draws the link button. Its label comes from LinkText,
                    // while the title uses the raw LinkLabel.
                    if (r.LinkRoute is { Length: > 0 } route)
                    {
                        builder.OpenElement(119, "button");
                        builder.AddAttribute(120, "type", "button");
                        builder.AddAttribute(121, "class", "rml");
                        builder.AddAttribute(122, "title", "Open " + r.LinkLabel);
                        builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(route)));
                        builder.AddContent(124, ReminderWords.LinkText(r));
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(126, "span");
                    builder.AddAttribute(127, "class", "rma");
                    builder.OpenElement(128, "button");
                    builder.AddAttribute(129, "type", "button");
                    builder.AddAttribute(130, "class", "rmi");
                    builder.AddAttribute(131, "title", "Snooze");
                    builder.AddAttribute(132, "aria-label", "Snooze: " + r.Text);
                    builder.AddAttribute(133, "aria-expanded", _snoozeFor == r.Id ? "true" : "false");
                    // Clicking the clock on the row whose menu is open closes it; clicking it on
                    // any other row moves the menu there.
                    builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _snoozeFor = _snoozeFor == r.Id ? null : r.Id; }));
                    builder.OpenComponent<DsStrokeIcon>(135);
                    builder.AddComponentParameter(136, "Kind", "clock");
                    builder.AddComponentParameter(137, "Size", "15px");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.OpenElement(139, "button");
                    builder.AddAttribute(140, "type", "button");
                    builder.AddAttribute(141, "class", "rmi");
                    builder.AddAttribute(142, "title", "Edit this reminder");
                    builder.AddAttribute(143, "aria-label", "Edit: " + r.Text);
                    builder.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(r)));
                    builder.OpenComponent<DsStrokeIcon>(145);
                    builder.AddComponentParameter(146, "Kind", "pencil");
                    builder.AddComponentParameter(147, "Size", "15px");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();

                    // The menu is drawn inside the row, under its actions, and only for the one id
                    // held in _snoozeFor.
                    if (_snoozeFor == r.Id)
                    {
                        builder.OpenElement(148, "div");
                        builder.AddAttribute(149, "class", "rmsn");
                        builder.AddAttribute(150, "role", "menu");
                        builder.AddAttribute(151, "aria-label", "Snooze until");
                        foreach (var choice in ReminderWords.SnoozeChoices(now))
                        {
                            builder.OpenElement(152, "button");
                            builder.AddAttribute(153, "type", "button");
                            builder.AddAttribute(154, "class", "rmso");
                            builder.AddAttribute(155, "role", "menuitem");
                            // Each choice carries its own date and time, which SnoozeAsync passes
                            // straight to the list.
                            builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SnoozeAsync(r, choice)));
                            builder.OpenElement(157, "span");
                            builder.AddContent(158, choice.Label);
                            builder.CloseElement();
                            builder.OpenElement(159, "span");
                            builder.AddAttribute(160, "class", "rmsnd");
                            builder.AddContent(161, choice.When);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // Two empty states. An empty list takes priority; the nothing-matches text shows only
            // when items exist but the search filtered all of them out.
            if (items.Count == 0)
            {
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "rme");
                builder.AddContent(164, "Nothing on your list.");
                builder.CloseElement();
            }
            else if (shown.Count == 0)
            {
                builder.OpenElement(165, "div");
                builder.AddAttribute(166, "class", "rme");
                builder.AddContent(167, "Nothing on your list has those words.");
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // A failure from the last action wins over the text of the list's last undoable action,
        // and the whole line is left out when neither exists.
        var statusLine = _failure ?? List.Last?.Item1;
        if (statusLine != null)
        {
            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "rmf");
            builder.OpenElement(170, "span");
            builder.AddAttribute(171, "role", "status");
            builder.AddContent(172, statusLine);
            builder.CloseElement();
            // Undo shows only beside the last action's own text, never beside a failure.
            if (_failure == null && List.Last != null)
            {
                builder.OpenElement(173, "button");
                builder.AddAttribute(174, "type", "button");
                builder.AddAttribute(175, "class", "rmundo");
                builder.AddAttribute(176, "disabled", _busy);
                builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
                builder.AddContent(178, "Undo");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // Nothing is rendered here when editing is handed to the slide-out. Outside a slide-out
        // the drawer stays in the tree closed; inside one it is added only while a form is open.
        if (HostsDrawer && (!InSlideout || _edit != null))
        {
            builder.OpenComponent<DsDrawer>(179);
            builder.AddComponentParameter(180, "Open", _edit != null);
            builder.AddComponentParameter(181, "OnClose", EventCallback.Factory.Create(this, CloseEdit));
            // A draft with no id is a new reminder, so the title and the Delete button both key
            // off the id.
            builder.AddComponentParameter(182, "Title", _edit?.Id == null ? "New reminder" : "Edit reminder");
            builder.AddComponentParameter(183, "Class", "rm-dwrap");
            // Inside a slide-out the drawer is drawn windowed.
            builder.AddComponentParameter(184, "Windowed", InSlideout);
            builder.AddComponentParameter(185, "SaveLabel", "Save");
            // Save needs some non-blank text and no call in flight, which SaveAsync checks again
            // before sending.
            builder.AddComponentParameter(186, "CanSave", !string.IsNullOrWhiteSpace(_edit?.Text) && !_busy);
            builder.AddComponentParameter(187, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
            builder.AddComponentParameter(188, "Failure", _editFailure);
            builder.AddComponentParameter(189, "HeadExtra", (RenderFragment)(head =>
            {
                head.OpenComponent<DsRecordId>(190);
                head.AddComponentParameter(191, "Kind", "Reminder");
                // The record id is null for a new reminder.
                head.AddComponentParameter(192, "Id", (object?)_edit?.Id);
                head.CloseComponent();
            }));
            builder.AddComponentParameter(193, "Body", (RenderFragment)BuildDrawerBody);
            // Delete is offered only for a saved reminder. The gap span is drawn either way.
            builder.AddComponentParameter(334, "FootLeft", (RenderFragment)(foot =>
            {
                if (_edit?.Id != null)
                {
                    foot.OpenElement(335, "button");
                    foot.AddAttribute(336, "type", "button");
                    foot.AddAttribute(337, "class", "rmdel");
                    foot.AddAttribute(338, "disabled", _busy);
                    foot.AddAttribute(339, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
                    foot.AddContent(340, "Delete");
                    foot.CloseElement();
                }
                foot.AddMarkupContent(341, "<span class=\"rm-gap\"></span>");
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>The reminder form inside the drawer: text, due date and time, repeat, must-do and what it opens.</summary>
    private void BuildDrawerBody(RenderTreeBuilder body)
    {
        // Without a draft the body draws nothing.
        if (_edit is not { } e) return;

        body.OpenElement(194, "div");
        body.AddAttribute(195, "class", "rm-dbody");

        body.OpenElement(196, "label");
        body.AddAttribute(197, "class", "rmfl");
        body.AddMarkupContent(198, "<span class=\"rmlab\">Reminder</span>");
        body.OpenElement(199, "textarea");
        body.AddAttribute(200, "class", "rmin");
        body.AddAttribute(201, "rows", "3");
        body.AddAttribute(202, "placeholder", "What do you need to do?");
        body.AddAttribute(203, "maxlength", 500);
        // The value is formatted for binding, and SetUpdatesAttributeName tells the renderer the
        // browser changes this value itself, so the typed text is not overwritten on re-render.
        body.AddAttribute(204, "value", BindConverter.FormatValue(e.Text));
        body.AddAttribute(205, "oninput", EventCallback.Factory.CreateBinder(this, value => e.Text = value!, e.Text));
        body.SetUpdatesAttributeName("value");
        body.CloseElement();
        body.CloseElement();

        body.OpenComponent<DsGrammar>(207);
        body.AddComponentParameter(208, "Value", e.Text);
        body.AddComponentParameter(209, "Label", "Reminder");
        body.CloseComponent();

        // The already-on-your-list hint shows only for a new reminder, and only once the list has
        // loaded and AlreadyHave finds at least one alike item.
        if (e.Id == null && List.Items is { } listed && ReminderWords.AlreadyHave(listed, e.Text) is { Count: > 0 } alike)
        {
            body.OpenElement(210, "div");
            body.AddAttribute(211, "class", "rmlike");
            body.AddAttribute(212, "role", "status");
            body.AddMarkupContent(213, "<span class=\"rmlab\">Already on your list</span>");
            foreach (var existing in alike)
            {
                body.OpenElement(214, "span");
                body.AddAttribute(215, "class", "rmlike-t");
                body.AddContent(216, existing.Text);
                body.CloseElement();
            }
            body.CloseElement();
        }

        body.OpenElement(217, "div");
        body.AddAttribute(218, "class", "rmfl");
        body.AddAttribute(219, "role", "group");
        body.AddAttribute(220, "aria-labelledby", "rm-due");
        body.AddMarkupContent(221, "<span class=\"rmlab\" id=\"rm-due\">Due</span>");
        body.OpenElement(222, "div");
        body.AddAttribute(223, "class", "ds-chips");
        body.AddAttribute(224, "data-cols", "3");
        // The shortcut chips are built from today's date. A chip shows as pressed when IsPicked
        // matches both the draft's date and its by flag.
        foreach (var pick in ReminderWords.DuePicks(NzClock.Today))
        {
            body.OpenElement(225, "button");
            body.AddAttribute(226, "type", "button");
            body.AddAttribute(227, "class", "ds-chip");
            body.AddAttribute(228, "aria-pressed", pick.IsPicked(e.Date, e.By) ? "true" : "false");
            body.AddAttribute(229, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickDate(pick)));
            body.AddContent(230, pick.Label);
            body.CloseElement();
        }
        body.CloseElement();
        // The exact date and time fields appear only once a date is set, since a time without a
        // day is never kept.
        if (e.Date is { } picked)
        {
            body.OpenElement(231, "div");
            body.AddAttribute(232, "class", "rmdt");
            body.OpenComponent<DsDateField<string>>(233);
            body.AddComponentParameter(234, "Class", "rmin");
            body.AddComponentParameter(235, "aria-label", "Date");
            // The yyyy-MM-dd form is the format HTML date inputs exchange.
            body.AddComponentParameter(236, "Value", picked.ToString("yyyy-MM-dd"));
            body.AddComponentParameter(237, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnDate));
            body.CloseComponent();
            body.OpenElement(239, "input");
            body.AddAttribute(240, "type", "time");
            body.AddAttribute(241, "class", "rmin");
            body.AddAttribute(242, "aria-label", "Time");
            body.AddAttribute(243, "value", e.Time);
            body.AddAttribute(244, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTime));
            body.CloseElement();
            body.CloseElement();
        }
        body.CloseElement();

        // Repeat choices need a due date, and RepeatChoices is given that date to word them.
        if (e.Date is { } due)
        {
            body.OpenElement(245, "div");
            body.AddAttribute(246, "class", "rmfl");
            body.AddAttribute(247, "role", "group");
            body.AddAttribute(248, "aria-labelledby", "rm-rep");
            body.AddMarkupContent(249, "<span class=\"rmlab\" id=\"rm-rep\">Repeats</span>");
            body.OpenElement(250, "div");
            body.AddAttribute(251, "class", "ds-chips");
            foreach (var (rep, word) in ReminderWords.RepeatChoices(due))
            {
                body.OpenElement(252, "button");
                body.AddAttribute(253, "type", "button");
                body.AddAttribute(254, "class", "ds-chip");
                body.AddAttribute(255, "aria-pressed", e.Repeat == rep ? "true" : "false");
                // The lambda sets the repeat on the draft captured as e. The re-render after the
                // click updates the pressed chip and shows or hides the months picker.
                body.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { e.Repeat = rep; }));
                body.AddContent(257, word);
                body.CloseElement();
            }
            body.CloseElement();
            // The months picker appears only for the every-few-months repeat.
            if (e.Repeat == ReminderRepeat.EveryNMonths)
            {
                body.OpenElement(258, "select");
                body.AddAttribute(259, "class", "rmin");
                body.AddAttribute(260, "aria-label", "How many months between");
                // Both the select's value and each option's selected flag are set, so the current
                // count shows as chosen on first paint.
                body.AddAttribute(261, "value", e.EveryMonths);
                body.AddAttribute(262, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEveryMonths));
                foreach (var (months, monthsWord) in ReminderWords.EveryMonthsChoices())
                {
                    body.OpenElement(263, "option");
                    body.AddAttribute(264, "value", months);
                    body.AddAttribute(265, "selected", months == e.EveryMonths);
                    body.AddContent(266, monthsWord);
                    body.CloseElement();
                }
                body.CloseElement();
            }
            body.CloseElement();
        }

        body.OpenElement(267, "div");
        body.AddAttribute(268, "class", "rmfl");
        body.OpenComponent<DsInputCheckbox>(269);
        body.AddComponentParameter(270, "Id", "rm-must");
        body.AddComponentParameter(271, "Label", "Must be done on the day");
        body.AddComponentParameter(272, "Checked", e.MustDo);
        body.AddComponentParameter(273, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool v) => { e.MustDo = v; }));
        body.CloseComponent();
        body.CloseElement();

        body.OpenElement(275, "div");
        body.AddAttribute(276, "class", "rmfl");
        body.AddMarkupContent(277, "<span class=\"rmlab\">Opens</span>");
        // With a link chosen, the form shows it with a Remove button; otherwise it shows the
        // search box and its results.
        if (e.Link is { } link)
        {
            body.OpenElement(278, "div");
            body.AddAttribute(279, "class", "rmsel");
            body.OpenElement(280, "span");
            body.AddAttribute(281, "class", "rmselx");
            body.OpenElement(282, "span");
            body.AddAttribute(283, "class", "rmselt");
            body.AddContent(284, link.Label);
            body.CloseElement();
            body.OpenElement(285, "span");
            body.AddAttribute(286, "class", "rmsels");
            body.AddContent(287, link.Kind);
            body.CloseElement();
            body.CloseElement();
            body.OpenElement(289, "button");
            body.AddAttribute(290, "type", "button");
            body.AddAttribute(291, "class", "rmundo");
            // Removing the link brings the search box back with its current text and results.
            body.AddAttribute(292, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { e.Link = null; }));
            body.AddContent(293, "Remove");
            body.CloseElement();
            body.CloseElement();

            // Profile tab chips appear only for link kinds that have tabs. The plain Profile chip
            // stands for no tab.
            if (ReminderWords.ProfileTabs(link.Kind) is { Count: > 0 } tabs)
            {
                var tab = ReminderWords.LinkTab(link);
                body.OpenElement(294, "div");
                body.AddAttribute(295, "class", "ds-chips");
                body.AddAttribute(296, "role", "group");
                body.AddAttribute(297, "aria-label", "Which part of their profile it opens");
                body.OpenElement(298, "button");
                body.AddAttribute(299, "type", "button");
                body.AddAttribute(300, "class", "ds-chip");
                body.AddAttribute(301, "aria-pressed", tab == null ? "true" : "false");
                // WithTab with null drops any tab from the link; the chips below set a specific
                // one.
                body.AddAttribute(302, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { e.Link = ReminderWords.WithTab(link, null); }));
                body.AddContent(303, "Profile");
                body.CloseElement();
                foreach (var (tabId, tabLabel) in tabs)
                {
                    body.OpenElement(304, "button");
                    body.AddAttribute(305, "type", "button");
                    body.AddAttribute(306, "class", "ds-chip");
                    body.AddAttribute(307, "aria-pressed", tab == tabId ? "true" : "false");
                    body.AddAttribute(308, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { e.Link = ReminderWords.WithTab(link, tabId); }));
                    body.AddContent(309, tabLabel);
                    body.CloseElement();
                }
                body.CloseElement();
            }
        }
        else
        {
            body.OpenElement(310, "input");
            body.AddAttribute(311, "class", "rmin");
            body.AddAttribute(312, "placeholder", "Search a page, client, staff member or team");
            body.AddAttribute(313, "aria-label", "Search a page, client, staff member or team");
            body.AddAttribute(314, "value", _q);
            body.AddAttribute(315, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearch));
            body.CloseElement();
            body.OpenElement(317, "div");
            body.AddAttribute(318, "class", "rmres");
            body.AddAttribute(319, "role", "listbox");
            body.AddAttribute(320, "aria-label", "What it opens");
            foreach (var option in _results)
            {
                body.OpenElement(321, "button");
                body.AddAttribute(322, "type", "button");
                body.AddAttribute(323, "class", "rmresr");
                body.AddAttribute(324, "role", "option");
                // Choosing a result sets the link and clears the search text.
                body.AddAttribute(325, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { e.Link = option; _q = string.Empty; }));
                body.OpenElement(326, "span");
                body.AddContent(327, option.Label);
                body.CloseElement();
                body.OpenElement(328, "span");
                body.AddAttribute(329, "class", "rmsels");
                body.AddContent(330, option.Kind);
                body.CloseElement();
                body.CloseElement();
            }
            // An empty result list reads Searching while a remote search is pending, and Nothing
            // matches once it has settled.
            if (_results.Count == 0)
            {
                body.OpenElement(331, "span");
                body.AddAttribute(332, "class", "rmresn");
                body.AddContent(333, _searching ? "Searching" : "Nothing matches.");
                body.CloseElement();
            }
            body.CloseElement();
        }
        body.CloseElement();

        body.CloseElement();
    }

    /// <summary>
    /// The order matters here. Subscribing comes first so changes during the load repaint; the load
    /// runs before StartNew so the duplicate hint has items to read; and the edit ask is read last,
    /// once any StartNew form is in place.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        List.Changed += OnChanged;
        Prefs.Changed += OnChanged;
        // The ??= registers with the tracker only once, even if initialisation runs again.
        _freshnessSource ??= Freshness?.Register(LoadAsync);
        await LoadAsync();
        // StartNew opens a blank form only if nothing else has opened one already. In slide-out
        // mode it asks the list to open one instead.
        if (StartNew && _edit == null) OpenNew();

        // An edit may have been asked for before this pane mounted.
        TakeEditAsked();
    }

    /// <summary>
    /// Reads the list, and tells the freshness tracker once it has landed. A read that fails is not
    /// reported as loaded.
    /// </summary>
    private async Task LoadAsync()
    {
        // The list records its own failure, and LoadAsync reads it back rather than catching
        // anything here.
        await List.LoadAsync(Api);
        // The tracker hears of a load only when it succeeded, so a failed read is not marked
        // fresh.
        if (List.Failure == null) _freshnessSource?.Loaded();
    }

    /// <summary>
    /// Drops the subscriptions to the List and the preferences, so a change after this component is gone
    /// does not set off a repaint on a component that no longer exists.
    /// </summary>
    public void Dispose()
    {
        List.Changed -= OnChanged;
        Prefs.Changed -= OnChanged;
        // Cancelling stops a pending link search at its pause or before it writes results.
        _searchCts?.Cancel();
        _freshnessSource?.Dispose();
        // Disposing the tracking handle stops this form from being reported as holding unsaved
        // changes.
        _tracked?.Dispose();
    }

    [Inject] EditorRegistry Editors { get; set; } = null!;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>Reports an open reminder form with unsaved changes to the editor registry.</summary>
    private IDisposable? _tracked;
    /// <summary>
    /// Fingerprint of the form at the moment it opened. The form counts as unsaved only while the
    /// current fingerprint differs from it.
    /// </summary>
    private string _editOpenedAs = "";

    /// <summary>
    /// Runs before OnInitializedAsync. The registry's callback names this form as Reminder only
    /// while a draft is open and changed. The callback is tied to the window lifetime's closed
    /// value, or the default value when no lifetime cascades.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(() =>
        _edit != null && EditTyping() != _editOpenedAs ? "Reminder" : null, Lifetime?.Closed ?? default);

    /// <summary>
    /// Only the fields a user can edit go into the fingerprint; the id and AddedAt are left out and
    /// the link is reduced to its route. Typing a letter and then deleting it gives the opening
    /// fingerprint again, so the form is not reported as unsaved.
    /// </summary>
    private string EditTyping() => _edit is { } r
        ? FormFingerprint.Of(new { r.Text, r.Date, r.By, r.Time, r.Repeat, r.EveryMonths, Route = r.Link?.Route, r.Urgent, r.MustDo })
        : "";

    /// <summary>
    /// A change may fire from anywhere, so it goes back on the renderer, and picks up an edit asked for
    /// elsewhere on the way.
    /// </summary>
    private void OnChanged() => InvokeAsync(() => { TakeEditAsked(); StateHasChanged(); });

    /// <summary>
    /// Opens the form for a reminder the List was asked to edit, each ask taken once. An ask with no
    /// reminder opens a blank one. Only a pane in a slide-out takes these.
    /// </summary>
    private void TakeEditAsked()
    {
        // EditAsked changes with each ask, and _editSeen holds the last value handled, so an
        // unchanged value means there is nothing new to take.
        if (!InSlideout || List.EditAsked == _editSeen) return;
        _editSeen = List.EditAsked;
        // An ask that arrives while a form is already open is marked seen and dropped, so it does
        // not open later.
        if (_edit != null) return;
        if (List.AskedToEdit is not { } asked) { OpenNew(); return; }
        // A set-date ask opens the form with today put on; any other ask opens it as stored.
        if (List.AskedSetDate) OpenSetDate(asked);
        else OpenEdit(asked);
    }

    /// <summary>
    /// Last EditAsked value handled. It starts at 0.
    /// </summary>
    private int _editSeen;

    /// <summary>Runs a list action, keeping its failure, if any, for the status line.</summary>
    private async Task Run(Func<Task<string?>> act)
    {
        // The flag is set before the call and cleared after it, and the re-render after the click
        // shows the buttons disabled while the call runs.
        _busy = true;
        // Each run replaces the stored failure, so a success clears one left by an earlier action.
        _failure = await act();
        _busy = false;
    }

    private Task DoneAsync(PersonalReminderDto r) => Run(() => List.DoneAsync(Api, r));
    private Task SnoozeAsync(PersonalReminderDto r, SnoozeChoice c)
    {
        // The menu is closed before the call, so it is gone even if the snooze fails.
        _snoozeFor = null;
        return Run(() => List.SnoozeAsync(Api, r, c.Date, c.Time));
    }
    private Task UndoAsync() => Run(() => List.UndoAsync(Api));

    /// <summary>
    /// The current stale-days preference decides how long a kept reminder waits before it is asked
    /// about again.
    /// </summary>
    private Task KeepAsync(PersonalReminderDto r) => Run(() => List.KeepAsync(Api, r, Prefs.ReminderStaleDays));

    /// <summary>
    /// An old reminder's way back: the form with today put on it, so there is one way for a date to be
    /// set rather than a second one here. The repeat is left as it is.
    /// </summary>
    private void OpenSetDate(PersonalReminderDto r)
    {
        // In slide-out editing, the true flag asks the list for the set-date form rather than a
        // plain edit.
        if (EditsInSlideout) { List.OpenEdit(r, true); return; }
        OpenEdit(r);
        // OpenEdit can return without a draft, so the date is set only when a form actually
        // opened.
        if (_edit == null) return;
        _edit.Date = NzClock.Today;
        _edit.By = false;
        // The fingerprint is taken again after today is put on, so the date set here does not
        // count as an unsaved change; only what the user changes next does.
        _editOpenedAs = EditTyping();
    }

    private void OpenNew()
    {
        // When editing is handed to the slide-out, the list is asked for a blank form, and none of
        // the local state below is touched.
        if (EditsInSlideout) { List.OpenNew(); return; }
        _snoozeFor = null;
        _editFailure = null;
        // A new reminder starts due today, with the draft's other defaults: Never repeat unless
        // the enum default says otherwise, and one month between runs.
        _edit = new Draft { Date = NzClock.Today };
        _editOpenedAs = EditTyping();
        ShowPages();
    }

    private void OpenEdit(PersonalReminderDto r)
    {
        if (EditsInSlideout) { List.OpenEdit(r, false); return; }
        _snoozeFor = null;
        _editFailure = null;
        // The draft copies the stored reminder. A link with no label falls back to its route, and
        // one with no kind to Page; the month count falls back to 1 when the rules give none.
        _edit = new Draft
        {
            Id = r.Id, AddedAt = r.AddedAt, Text = r.Text, Date = r.DueDate, By = r.DueBy, Time = r.DueTime,
            Repeat = r.Repeat,
            EveryMonths = ReminderRules.EveryMonths(r.Repeat, r.RepeatMonths) ?? 1,
            Link = r.LinkRoute is { Length: > 0 } route ? new ReminderLink(r.LinkLabel ?? route, r.LinkKind ?? "Page", route) : null,
            Urgent = r.Urgent,
            MustDo = r.MustDo
        };
        _editOpenedAs = EditTyping();
        // Each opened form starts its link search on the first pages rather than on results left
        // from another reminder.
        ShowPages();
    }

    /// <summary>
    /// Goes without saving, and cancels any link search still running, so its answer never paints.
    /// </summary>
    private void CloseEdit()
    {
        // Clearing the draft closes the drawer and makes the registry callback report nothing
        // unsaved.
        _edit = null;
        _searchCts?.Cancel();
    }

    /// <summary>Puts the reminder on one of the date shortcut chips.</summary>
    private void PickDate(DuePick pick)
    {
        // The chip's date and by flag are taken together, so a chip meaning by Friday sets both.
        if (_edit == null) return;
        _edit.Date = pick.Date;
        _edit.By = pick.By;
        if (pick.Date == null)
        {
            // A reminder with no day has no clock and repeats on nothing, so clearing the date takes both
            // away rather than saving a repeat rule the server would have to refuse.
            _edit.Time = null;
            _edit.Repeat = ReminderRepeat.Never;
        }
    }

    /// <summary>Takes the months between runs from the picker; anything outside one to twelve is ignored.</summary>
    private void OnEveryMonths(ChangeEventArgs ev)
    {
        // The value arrives as text. For example, 3 sets three months, while 0, 13 or anything
        // that does not parse leaves the count unchanged.
        if (_edit != null && int.TryParse(ev.Value?.ToString(), out var months) && months is >= 1 and <= 12) _edit.EveryMonths = months;
    }

    /// <summary>Picking a date sets it and takes the "by" off. It does not move the time.</summary>
    private void OnDate(ChangeEventArgs ev)
    {
        if (_edit == null) return;
        // A value that does not parse, such as a cleared field, leaves both the date and the by
        // flag as they were. Only the date part of a parsed value is kept.
        if (DateTime.TryParse(ev.Value?.ToString(), out var d)) { _edit.Date = d.Date; _edit.By = false; }
    }

    /// <summary>The native time input speaks 24 hour, which is the only shape this store keeps it in.</summary>
    private void OnTime(ChangeEventArgs ev)
    {
        if (_edit == null) return;
        // For example, 14:30 stays 14:30 and 9:05 becomes 09:05. A cleared input fails to parse
        // and removes the time.
        _edit.Time = TimeSpan.TryParse(ev.Value?.ToString(), CultureInfo.InvariantCulture, out var t)
            ? t.ToString(@"hh\:mm", CultureInfo.InvariantCulture) : null;
    }

    /// <summary>
    /// Adds or updates. A save that fails stays on the form with its failure, one that works closes it.
    /// </summary>
    private async Task SaveAsync()
    {
        // The draft is read once, and the call that follows works on that object even if the form
        // is replaced meanwhile.
        var r = _edit;
        if (r == null || string.IsNullOrWhiteSpace(r.Text)) return;
        _busy = true;
        // The request is normalised: without a date, DueBy is false, the time is dropped, the
        // repeat is Never and no month count is sent. For example, a draft with no date and a
        // monthly repeat is saved with no repeat. The month count is sent only for the
        // every-few-months repeat. AddedAt is always sent as null.
        var request = new AddPersonalReminderRequest
        {
            Text = r.Text,
            AddedAt = null,
            DueDate = r.Date,
            DueBy = r.Date != null && r.By,
            DueTime = r.Date == null ? null : r.Time,
            Repeat = r.Date == null ? ReminderRepeat.Never : r.Repeat,
            RepeatMonths = r.Date != null && r.Repeat == ReminderRepeat.EveryNMonths ? r.EveryMonths : null,
            LinkRoute = r.Link?.Route,
            LinkLabel = r.Link?.Label,
            LinkKind = r.Link?.Kind,
            Urgent = r.Urgent,
            MustDo = r.MustDo
        };
        // The save-status entry is disposed when the method returns, after it has been marked as
        // succeeded or failed.
        using var status = SaveStatus.Begin("Reminder");
        // A null id adds a new reminder; an id updates that one. A null return means the save
        // worked.
        _editFailure = await List.SaveAsync(Api, r.Id, request);
        _busy = false;
        // The status report and the drawer's failure come from the same string.
        if (_editFailure == null) await status.SucceededAsync(); else await status.FailedAsync(_editFailure);
        // Only a successful save closes the form; a failure keeps the draft and its text in place.
        if (_editFailure == null) CloseEdit();
    }

    private async Task DeleteAsync()
    {
        // Delete needs a saved id that is still present in the loaded items. Otherwise it returns
        // without a call or a message.
        if (_edit is not { Id: { } id } || List.Items?.FirstOrDefault(r => r.Id == id) is not { } stored)
            return;
        _busy = true;
        // The stored item, not the draft, is handed to the list, so any unsaved edits in the form
        // play no part in the delete.
        _editFailure = await List.DeleteAsync(Api, stored);
        _busy = false;
        if (_editFailure == null) CloseEdit();
    }

    /// <summary>Shows the app's pages straight away, before anything is typed.</summary>
    private void ShowPages()
    {
        // Resets the link search to the first six pages, ready before anything is typed.
        _q = string.Empty;
        _results = ReminderWords.Pages.Take(6).ToList();
    }

    /// <summary>
    /// Finds a page, a client, a staff member or a team. Matching pages show at once; after a short pause
    /// for typing, up to six people and three active teams are added, eight results at most. The team
    /// list is fetched once and read after that, and an answer for an older term is thrown away.
    /// </summary>
    private async Task OnSearch(ChangeEventArgs ev)
    {
        // Each keystroke lands here and starts a fresh search, cancelling the one before it.
        _q = ev.Value?.ToString() ?? string.Empty;
        _searchCts?.Cancel();
        var term = _q.Trim();
        // Clearing the term goes back to the first pages without waiting, and leaves no search
        // pending.
        if (term.Length == 0) { ShowPages(); return; }

        var cts = _searchCts = new CancellationTokenSource();
        // Page matching is a case-insensitive substring test, shown right away with at most six.
        var pages = ReminderWords.Pages.Where(p => p.Label.Contains(term, StringComparison.OrdinalIgnoreCase)).ToList();
        _results = pages.Take(6).ToList();

        _searching = true;
        try
        {
            // The pause absorbs fast typing; cancelling during it throws TaskCanceledException,
            // which ends this search quietly.
            await Task.Delay(250, cts.Token);
            // The user lookup is not given the token, so the check after the awaits decides
            // whether this answer is still wanted.
            var people = await Api.GetUsersAsync(search: term, page: 1, pageSize: 6);
            _teams ??= await TeamsAsync();
            // A newer keystroke has cancelled this search, so its answer is thrown away and the
            // newer search's results stay.
            if (cts.IsCancellationRequested) return;

            // Results are all matching pages, then people the user can open, then up to three
            // active teams whose names contain the term. Clients and guardians link as Client, and
            // everyone else as Staff.
            _results = pages.Concat(
                    people.Items.Where(p => p.CanOpen).Select(p => new ReminderLink(p.FullName, IsClient(p.UserType) ? "Client" : "Staff", $"/people/{p.Id}")))
                .Concat(_teams.Where(t => t.IsActive && t.Name.Contains(term, StringComparison.OrdinalIgnoreCase))
                    .Take(3).Select(t => new ReminderLink(t.Name, "Team", $"/teams?team={t.Id}")))
                .ToList();
            // The merged list is capped at eight in order. For example, five pages, six people and
            // three teams make fourteen, and the first eight are the five pages and three people,
            // with no teams.
            _results = _results.Take(8).ToList();
        }
        catch (TaskCanceledException) { }   // every keystroke asks, and the last asked is not this one
        catch (Exception) { }               // the pages found so far stay
        finally { if (!cts.IsCancellationRequested) _searching = false; }
    }

    /// <summary>
    /// A failed team fetch gives an empty list, so the people results still show.
    /// </summary>
    private async Task<List<TeamListDto>> TeamsAsync()
    {
        try { return await Api.GetTeamsAsync(); } catch { return []; }
    }

    /// <summary>Clients and their guardians are linked as clients; everyone else as staff.</summary>
    private static bool IsClient(UserType type) => type is UserType.Client or UserType.ClientGuardian;

    /// <summary>
    /// Mutable copy of a reminder while its form is open. The id and AddedAt are fixed at opening,
    /// and everything else follows the form's controls.
    /// </summary>
    private sealed class Draft
    {
        public int? Id { get; init; }            // null, a new reminder, else the one carried
        /// <summary>
        /// Copied from the stored reminder but not sent, since the request sets AddedAt to null.
        /// </summary>
        public DateTime AddedAt { get; init; }
        public string Text { get; set; } = string.Empty;
        public DateTime? Date { get; set; }      // null, no due date at all
        public bool By { get; set; }             // by the date rather than on it
        public string? Time { get; set; }        // HH:mm, needs a date
        /// <summary>
        /// Sent as Never whenever there is no date, whatever it holds here.
        /// </summary>
        public ReminderRepeat Repeat { get; set; }
        public int EveryMonths { get; set; } = 1;   // the months between runs, while it repeats every few months
        /// <summary>
        /// The chosen page, person or team. Its route also stands for it in the unsaved-change
        /// fingerprint.
        /// </summary>
        public ReminderLink? Link { get; set; }
        /// <summary>
        /// Copied from the stored reminder and sent back unchanged; no control in this form sets
        /// it.
        /// </summary>
        public bool Urgent { get; set; }
        public bool MustDo { get; set; }   // must be done on the day
    }
}
