/*
 * Renders and edits a meeting's minutes: each agenda item in order with its discussion and
 * decision, the actions raised against it, earlier open actions under the matters-arising item,
 * and a catch-all block for actions tied to no current item. Whether anything is editable turns on
 * Meeting.MayMinute; readers only see the text that exists. Each change goes to the server through
 * MeetingsProperApi, and the outcome is shown through _said or _problem. Edits to actions and
 * sending then raise OnChanged so the parent can supply a fresh Meeting, while a minutes save
 * updates the item DTO in place. The editor registry is registered on initialisation and released
 * in Dispose.
 */
using System.Threading;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The minutes of a meeting: what was discussed and decided for each agenda item, the actions that came out of it,
/// and what is still open from the meetings before. Those who may minute the meeting write them; everyone else reads them.
/// </summary>
public class MeetingMinutesPane : ComponentBase, IDisposable
{
    /// <summary>
    /// The whole pane is drawn from this DTO. Minutes saves write into its items directly, while
    /// every other change waits for the parent to pass a new one after OnChanged.
    /// </summary>
    [Parameter, EditorRequired] public MeetingDetailDto Meeting { get; set; } = default!;

    /// <summary>
    /// Raised after an action is added, removed, marked done or carried, and after the minutes are
    /// sent. It is not raised after a discussion or decision is saved.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Its Closed token, when present, bounds how long the editor tracking set up in OnInitialized
    /// stays registered. Without it, CancellationToken.None is passed.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The agenda items whose minutes were opened by hand, so that a blank one still offers the form.</summary>
    private readonly HashSet<int> _opened = new();

    /// <summary>The new due date picked for each action carried over from an earlier meeting.</summary>
    private readonly Dictionary<int, DateTime?> _carry = new();

    /// <summary>
    /// Text of the action being typed in the one open add-action form. It is reset each time a form
    /// is opened.
    /// </summary>
    private string _what = string.Empty;
    /// <summary>
    /// User ids chosen for the action being added. Each chip click adds the id or removes it again,
    /// and opening a form clears the set.
    /// </summary>
    private readonly HashSet<int> _who = new();

    /// <summary>
    /// True while an action is being added or the minutes are being sent. It makes the primary
    /// buttons show as busy and stops the tracked editor from counting as unsaved.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Drives the Open parameter of the send confirmation. The header button sets it, and
    /// cancelling or confirming clears it.
    /// </summary>
    private bool _sending;
    /// <summary>
    /// Ensures the read mark is requested at most once for the life of this component, however
    /// often parameters are set.
    /// </summary>
    private bool _marked;
    /// <summary>
    /// Message from the last failed step, or from a failed validation when adding an action. Every
    /// handler clears it first.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// Last success message, shown as a status line. A later success replaces it, and nothing here
    /// clears it.
    /// </summary>
    private string? _said;
    /// <summary>
    /// Key of the item whose add-action form is open: the item id, or 0 for the block of other
    /// actions. Null means no form is open.
    /// </summary>
    private int? _addingOn;
    /// <summary>
    /// Due date for the action being added. Opening a form sets it to two weeks from today.
    /// </summary>
    private DateTime? _due;
    /// <summary>
    /// Handle returned by Editors.Track, disposed with the component.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>What is said of who gets these, since they go to everyone invited.</summary>
    private string SendWords
    {
        // Wording changes with the counts. For example, 3 invitees and 2 actions give "They go to
        // everyone invited, 3 people, and each of the 2 actions reaches its people's To do list. A
        // correction afterwards is kept, and recorded." With no actions, the action clause is left
        // out.
        get
        {
            // Exactly one invitee reads as "1 person"; any other count, zero included, is
            // pluralised with N0 grouping.
            var people = Meeting.Invitees.Count == 1 ? "1 person" : $"{Meeting.Invitees.Count:N0} people";
            var actions = Meeting.Actions.Count switch
            {
                0 => "",
                1 => ", and the action reaches its people's To do list",
                var n => $", and each of the {n:N0} actions reaches its people's To do list"
            };
            return $"They go to everyone invited, {people}{actions}. A correction afterwards is kept, and recorded.";
        }
    }

    /// <summary>
    /// Sorted by Ordinal, with Id breaking ties so the order stays fixed when two items share an
    /// ordinal. The number shown beside each item is its position in this list, not its Ordinal.
    /// </summary>
    private List<MeetingItemDto> Ordered
        => Meeting.Items.OrderBy(i => i.Ordinal).ThenBy(i => i.Id).ToList();

    /// <summary>
    /// The registry gets a check that returns a label only while a form is open, not busy, and
    /// holds non-blank action text. Otherwise it returns null, so an empty or submitting form does
    /// not count as unsaved work.
    /// </summary>
    protected override void OnInitialized()
        => _tracked = Editors.Track(() => !_busy && _addingOn is not null && !string.IsNullOrWhiteSpace(_what)
            ? "An action in a meeting's minutes" : null, Lifetime?.Closed ?? CancellationToken.None);

    /// <summary>
    /// Releases the tracking registration. Before OnInitialized has run, the handle is null and
    /// nothing happens.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>Sent or not, and when: the one line that answers a chair asking who has them.</summary>
    private string HeadLine => Meeting.MinutesSentAt is { } at
        ? $"Sent {at:ddd d MMM yyyy} by {Meeting.MinutesSentByName}"
        : !Meeting.MayMinute ? "Not sent yet"
        : Meeting.Status != MeetingStatus.Past
            ? "Write them as the meeting goes; they are sent once it has ended"
            : "Not sent yet: check them, then send them";

    /// <summary>
    /// The invitees plus the host, so the host can always be given an action. Grouping by UserId
    /// keeps the first entry, so an invitee's own entry wins over the appended host entry. The list
    /// is then sorted by name.
    /// </summary>
    private IEnumerable<MeetingRunnerDto> People
        => Meeting.Invitees.Append(new MeetingRunnerDto { UserId = Meeting.HostUserId, Name = Meeting.HostName })
                  .GroupBy(p => p.UserId).Select(g => g.First()).OrderBy(p => p.Name);

    /// <summary>
    /// Sequence numbers are fixed per source position, and the same numbers repeat on every loop
    /// pass. Blazor's diff depends on them staying constant, so a new element needs its own unused
    /// number rather than a renumbering of the rest.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-min");
        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "mt-prog-card");
        builder.AddAttribute(4, "aria-label", "The minutes");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "mt-prog-head");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "mt-prog-head-t");
        builder.AddMarkupContent(9, "<b>Minutes</b> ");
        builder.OpenElement(10, "span");
        builder.AddContent(11, HeadLine);
        builder.CloseElement();
        builder.CloseElement();
        // Only a writer sees the send button, and only until the minutes are sent. Clicking it
        // opens the confirmation rather than sending.
        if (Meeting.MayMinute && Meeting.MinutesSentAt is null)
        {
            var ended = Meeting.Status == MeetingStatus.Past;
            builder.OpenComponent<DsButtonPrimary>(12);
            builder.AddComponentParameter(13, "Label", "Send the minutes");
            builder.AddComponentParameter(14, "Busy", _busy);
            // Stays disabled until the meeting status is Past, with a title explaining why. It is
            // also disabled during any busy operation.
            builder.AddComponentParameter(15, "Disabled", _busy || !ended);
            builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, () => { _sending = true; }));
            builder.AddComponentParameter(17, "Title", ended ? null : "The minutes are sent once the meeting has ended");
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "mt-prog-body");
        // The error and the status line can both show: _problem is cleared at the start of each
        // handler, but _said stays from the last success.
        if (_problem is { } problem)
        {
            builder.OpenComponent<DsStateInlineError>(21);
            builder.AddComponentParameter(22, "Title", "That did not work");
            builder.AddComponentParameter(23, "Message", problem);
            builder.CloseComponent();
        }
        if (_said is { } said)
        {
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "mt-action");
            builder.AddAttribute(26, "role", "status");
            builder.AddContent(27, said);
            builder.CloseElement();
        }

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "mt-min-who");
        builder.OpenElement(30, "span");
        builder.AddMarkupContent(31, "<b>Host</b> ");
        builder.AddContent(32, Meeting.HostName);
        builder.CloseElement();
        builder.AddMarkupContent(33, " ");
        builder.OpenElement(34, "span");
        builder.AddMarkupContent(35, "<b>Minutes</b> ");
        builder.AddContent(36, Meeting.MinuteTakerName);
        builder.CloseElement();
        builder.AddMarkupContent(37, " ");
        builder.OpenElement(38, "span");
        builder.AddMarkupContent(39, "<b>Apologies</b> ");
        // Apology names are joined in list order; an empty list shows "None".
        builder.AddContent(40, Meeting.Apologies.Count == 0 ? "None" : string.Join(", ", Meeting.Apologies.Select(a => a.Name)));
        builder.CloseElement();
        builder.CloseElement();

        foreach (var (it, index) in Ordered.Select((it, i) => (it, i)))
        {
            // A writer gets the two text areas when the item kind opens by default, when text
            // already exists, or after "Add minutes" was clicked. For example, a blank item of a
            // kind that is closed by default shows only the link until it is added to _opened.
            // Readers never get the form.
            var open = Meeting.MayMinute && (MeetingProperRules.MinutesOpenByDefault(it.Kind)
                || it.Discussion != null || it.Decision != null || _opened.Contains(it.Id));

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "mt-min-item");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "mt-min-ih");
            builder.OpenElement(45, "b");
            builder.AddContent(46, index + 1);
            builder.AddContent(47, ". ");
            builder.AddContent(48, it.Title);
            builder.CloseElement();
            builder.AddMarkupContent(49, " ");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "mt-cap");
            builder.AddContent(52, MeetingsCentreRules.AgendaLine(it));
            builder.CloseElement();
            if (Meeting.MayMinute && !open)
            {
                builder.OpenElement(53, "button");
                builder.AddAttribute(54, "type", "button");
                builder.AddAttribute(55, "class", "ds-lnk");
                // Only adds the id to _opened. The rerender after the event then opens the form,
                // and the entry lasts for the life of the component.
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _opened.Add(it.Id); }));
                builder.AddContent(57, "Add minutes");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Earlier meetings' actions are listed only under a matters-arising item. With more
            // than one such item, the list repeats under each of them.
            if (it.Kind == MeetingItemKind.MattersArising)
            {
                if (Meeting.Arising.Count == 0)
                    builder.AddMarkupContent(58, "<p class=\"mt-cap\">Nothing was still open from the meetings before.</p>");

                foreach (var a in Meeting.Arising)
                {
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "mt-min-act");
                    builder.OpenElement(61, "b");
                    builder.AddAttribute(62, "class", "mt-mono");
                    builder.AddContent(63, a.Ref);
                    builder.CloseElement();
                    builder.AddMarkupContent(64, " ");
                    builder.OpenElement(65, "span");
                    builder.AddAttribute(66, "class", "mt-dd-t");
                    builder.OpenElement(67, "b");
                    builder.AddContent(68, a.What);
                    builder.CloseElement();
                    builder.OpenElement(69, "i");
                    builder.AddContent(70, string.Join(", ", a.People.Select(p => p.Name)));
                    builder.AddMarkupContent(71, " · from ");
                    builder.AddContent(72, a.MeetingTitle);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(73, " ");
                    builder.OpenComponent<DsChip>(74);
                    builder.AddComponentParameter(75, "Label", ArisingWord(a));
                    builder.AddComponentParameter(76, "Tone", ArisingTone(a));
                    builder.CloseComponent();
                    // Done and Carry are offered only for an open action that has not already been
                    // carried into this meeting. An action carried here, or one already done,
                    // shows just its chip.
                    if (Meeting.MayMinute && a.State == MeetingActionState.Open && a.CarriedInMeetingId != Meeting.Id)
                    {
                        builder.OpenElement(77, "span");
                        builder.AddAttribute(78, "class", "mt-row-acts");
                        builder.OpenElement(79, "button");
                        builder.AddAttribute(80, "type", "button");
                        builder.AddAttribute(81, "class", "ds-lnk");
                        builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ArisingAsync(a, true, null)));
                        builder.AddContent(83, "Done");
                        builder.CloseElement();
                        builder.AddMarkupContent(84, " ");
                        builder.OpenComponent<DsDateField<DateTime?>>(85);
                        builder.AddComponentParameter(86, "aria-label", "New due date for " + a.Ref);
                        // The picked date is held per action id in _carry until the page is gone,
                        // so it survives the rerenders that each change causes.
                        builder.AddComponentParameter(87, "Value", _carry.GetValueOrDefault(a.Id));
                        builder.AddComponentParameter(88, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { _carry[a.Id] = v; }));
                        builder.CloseComponent();
                        builder.AddMarkupContent(89, " ");
                        builder.OpenElement(90, "button");
                        builder.AddAttribute(91, "type", "button");
                        builder.AddAttribute(92, "class", "ds-lnk");
                        // Carry stays disabled until a new due date has been picked for that
                        // action, so newDue is only null when Done is pressed.
                        builder.AddAttribute(93, "disabled", !_carry.GetValueOrDefault(a.Id).HasValue);
                        builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ArisingAsync(a, false, _carry.GetValueOrDefault(a.Id))));
                        builder.AddContent(95, "Carry it");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }

            // Writers get editable fields, and readers get read-only paragraphs only for the parts
            // that have text. An item with neither shows readers just its heading and actions.
            if (open)
            {
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "mt-two");
                builder.OpenElement(98, "label");
                builder.AddAttribute(99, "class", "dfield");
                builder.AddMarkupContent(100, "<span class=\"dlab\"><span>Discussed</span></span> ");
                builder.OpenElement(101, "textarea");
                builder.AddAttribute(102, "rows", "3");
                builder.AddAttribute(103, "maxlength", 2000);
                builder.AddAttribute(104, "value", it.Discussion);
                // Saves on change, not on each keystroke. The other field's value is taken from
                // the item DTO, which SaveMinutesAsync updates after each save, so editing one
                // field does not undo the other.
                builder.AddAttribute(105, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SaveMinutesAsync(it, e.Value?.ToString(), it.Decision)));
                builder.CloseElement();
                builder.AddMarkupContent(106, " ");
                builder.OpenComponent<DsGrammar>(107);
                builder.AddComponentParameter(108, "Value", it.Discussion);
                builder.AddComponentParameter(109, "Label", "What was discussed");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(110, " ");
                builder.OpenElement(111, "label");
                builder.AddAttribute(112, "class", "dfield");
                builder.AddMarkupContent(113, "<span class=\"dlab\"><span>Decided</span></span> ");
                builder.OpenElement(114, "textarea");
                builder.AddAttribute(115, "rows", "3");
                builder.AddAttribute(116, "maxlength", 2000);
                builder.AddAttribute(117, "value", it.Decision);
                builder.AddAttribute(118, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SaveMinutesAsync(it, it.Discussion, e.Value?.ToString())));
                builder.CloseElement();
                builder.AddMarkupContent(119, " ");
                builder.OpenComponent<DsGrammar>(120);
                builder.AddComponentParameter(121, "Value", it.Decision);
                builder.AddComponentParameter(122, "Label", "What was decided");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!Meeting.MayMinute && (it.Discussion != null || it.Decision != null))
            {
                if (it.Discussion is { } discussion)
                {
                    builder.OpenElement(123, "div");
                    builder.AddAttribute(124, "class", "mt-notes");
                    builder.AddMarkupContent(125, "<b>Discussed</b>");
                    builder.OpenElement(126, "p");
                    builder.AddContent(127, discussion);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (it.Decision is { } decision)
                {
                    builder.OpenElement(128, "div");
                    builder.AddAttribute(129, "class", "mt-notes");
                    builder.AddMarkupContent(130, "<b>Decided</b>");
                    builder.OpenElement(131, "p");
                    builder.AddContent(132, decision);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // Actions are matched to items by ItemId and drawn by ActionRow. A writer also gets an
            // add-action form or link under each item.
            foreach (var action in Meeting.Actions.Where(a => a.ItemId == it.Id))
                builder.AddContent(133, ActionRow(action));

            if (Meeting.MayMinute)
                builder.AddContent(134, AddAction(it.Id));

            builder.CloseElement();
        }

        // Actions against no item, or against one that is no longer on the agenda.
        var loose = Meeting.Actions.Where(a => a.ItemId is null || Meeting.Items.All(i => i.Id != a.ItemId)).ToList();
        // Readers see this block only when such actions exist; writers always see it, for adding
        // an action tied to no item.
        if (loose.Count > 0 || Meeting.MayMinute)
        {
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "mt-min-item");
            builder.AddMarkupContent(137, "<div class=\"mt-min-ih\"><b>Other actions</b><span class=\"mt-cap\">Not on one item</span></div>");
            foreach (var action in loose)
                builder.AddContent(138, ActionRow(action));
            if (Meeting.MayMinute)
                builder.AddContent(139, AddAction(null));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Sits outside the pane's divs and is always rendered, with Open shown or hidden by
        // _sending. Confirming goes to SendAsync, and its body repeats SendWords.
        builder.OpenComponent<DsConfirm>(141);
        builder.AddComponentParameter(142, "Open", _sending);
        builder.AddComponentParameter(143, "Title", "Send the minutes?");
        builder.AddComponentParameter(144, "ConfirmLabel", "Send them");
        builder.AddComponentParameter(145, "OnConfirm", EventCallback.Factory.Create(this, SendAsync));
        builder.AddComponentParameter(146, "OnCancel", EventCallback.Factory.Create(this, () => { _sending = false; }));
        builder.AddComponentParameter(147, "Body", SendWords);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on every parameter set, but the _marked flag limits the request to the first time a
    /// reader sees sent minutes. Writers and unsent minutes never trigger it.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The first time sent minutes are opened by someone who does not write them, they are marked as read.
        if (!_marked && !Meeting.MayMinute && Meeting.MinutesSentAt is not null)
        {
            _marked = true;
            // The flag is set before the call, so a failed call is not retried. Any exception is
            // dropped so the pane still renders.
            try { await MeetingsProperApi.MarkMeetingMinutesReadAsync(Api, Meeting.Id); } catch { }
        }
    }

    /// <summary>
    /// Done wins over carried. An open action carried to another meeting reads, for example,
    /// "Carried to 3 Mar", and any other open action "Due 3 Mar".
    /// </summary>
    private static string ArisingWord(MeetingActionDto a) => a.State == MeetingActionState.Done ? "Done"
        : a.CarriedInMeetingId is not null ? $"Carried to {a.DueOn:d MMM}" : $"Due {a.DueOn:d MMM}";

    /// <summary>
    /// Done is good, overdue as judged against today is bad, and anything else is neutral.
    /// </summary>
    private static string ArisingTone(MeetingActionDto a) => a.State == MeetingActionState.Done ? "good"
        : MeetingProperRules.Overdue(a.State, a.DueOn, DateTime.Today) ? "bad" : "neutral";

    /// <summary>
    /// One action line: reference, text, assignees, and a due chip from the shared centre rules.
    /// Writers also get a Remove link.
    /// </summary>
    private RenderFragment ActionRow(MeetingActionDto a) => builder =>
    {
        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "mt-min-act");
        builder.OpenElement(150, "b");
        builder.AddAttribute(151, "class", "mt-mono");
        builder.AddContent(152, a.Ref);
        builder.CloseElement();
        builder.AddMarkupContent(153, " ");
        builder.OpenElement(154, "span");
        builder.AddAttribute(155, "class", "mt-dd-t");
        builder.OpenElement(156, "b");
        builder.AddContent(157, a.What);
        builder.CloseElement();
        builder.OpenElement(158, "i");
        builder.AddContent(159, string.Join(", ", a.People.Select(p => p.Name)));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(160, " ");
        builder.OpenComponent<DsChip>(161);
        builder.AddComponentParameter(162, "Label", MeetingsCentreRules.ActionDue(a, DateTime.Today));
        builder.AddComponentParameter(163, "Tone", MeetingsCentreRules.ActionTone(a, DateTime.Today));
        builder.CloseComponent();
        if (Meeting.MayMinute)
        {
            builder.OpenElement(164, "span");
            builder.AddAttribute(165, "class", "mt-row-acts");
            builder.OpenElement(166, "button");
            builder.AddAttribute(167, "type", "button");
            builder.AddAttribute(168, "class", "ds-lnk");
            // Removal happens at once, with no confirmation step.
            builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveActionAsync(a)));
            builder.AddContent(170, "Remove");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>One action put straight in the minutes, against the item it came from or against none.</summary>
    private RenderFragment AddAction(int? itemId) => builder =>
    {
        builder.OpenElement(171, "div");
        builder.AddAttribute(172, "class", "mt-min-add");
        // A null item id is keyed as 0 so the other-actions block can be told apart from no form
        // open.
        if (_addingOn == (itemId ?? 0))
        {
            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "mt-min-addform");

            builder.OpenElement(175, "label");
            builder.AddAttribute(176, "class", "dfield");
            builder.AddMarkupContent(177, "<span class=\"dlab\"><span>The action</span></span> ");
            builder.OpenElement(178, "input");
            builder.AddAttribute(179, "maxlength", 400);
            builder.AddAttribute(180, "autocomplete", "off");
            builder.AddAttribute(181, "placeholder", "e.g. Send the new handover sheet to every house");
            builder.AddAttribute(182, "value", _what);
            // Updated on each keystroke so the unsaved-work check in OnInitialized sees the
            // current text.
            builder.AddAttribute(183, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _what = e.Value?.ToString() ?? string.Empty; }));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(184, " ");

            builder.OpenElement(185, "label");
            builder.AddAttribute(186, "class", "dfield");
            builder.AddMarkupContent(187, "<span class=\"dlab\"><span>Due</span></span> ");
            builder.OpenComponent<DsDateField<DateTime?>>(188);
            builder.AddComponentParameter(189, "aria-label", "Due");
            builder.AddComponentParameter(190, "Value", _due);
            builder.AddComponentParameter(191, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { _due = v; }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(192, " ");

            builder.OpenElement(193, "div");
            builder.AddAttribute(194, "class", "dfield");
            builder.AddMarkupContent(195, "<span class=\"dlab\"><span>Who</span><span>One or more</span></span> ");
            builder.OpenElement(196, "div");
            builder.AddAttribute(197, "class", "dchips");
            foreach (var p in People)
            {
                // The local copy means each click closure captures its own person.
                var pp = p;
                var on = _who.Contains(pp.UserId);
                builder.OpenElement(198, "button");
                builder.AddAttribute(199, "type", "button");
                builder.AddAttribute(200, "class", "dchip");
                builder.AddAttribute(201, "aria-pressed", on ? "true" : "false");
                builder.AddAttribute(202, "data-on", on ? "1" : "0");
                // Remove returns false when the id was absent, and only then is it added, which
                // toggles the chip.
                builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { if (!_who.Remove(pp.UserId)) _who.Add(pp.UserId); }));
                builder.AddContent(204, pp.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(205, " ");

            builder.OpenElement(206, "span");
            builder.AddAttribute(207, "class", "mt-agenda-acts");
            builder.OpenComponent<DsButtonControl>(208);
            builder.AddComponentParameter(209, "Label", "Cancel");
            // Closes the form but keeps the typed values; opening any form again resets them.
            builder.AddComponentParameter(210, "OnClick", EventCallback.Factory.Create(this, () => { _addingOn = null; }));
            builder.CloseComponent();
            builder.AddMarkupContent(211, " ");
            builder.OpenComponent<DsButtonPrimary>(212);
            builder.AddComponentParameter(213, "Label", "Add the action");
            builder.AddComponentParameter(214, "Busy", _busy);
            builder.AddComponentParameter(215, "Disabled", _busy);
            // The item id is passed as given, null included, so the request ties the action to the
            // item or to none.
            builder.AddComponentParameter(216, "OnClick", EventCallback.Factory.Create(this, () => AddActionAsync(itemId)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(217, "button");
            builder.AddAttribute(218, "type", "button");
            builder.AddAttribute(219, "class", "ds-lnk");
            builder.AddAttribute(220, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Opening resets the text and the chosen people, and sets a due date two weeks
                // from today, so a new form never carries over an earlier draft.
                _addingOn = itemId ?? 0;
                _what = string.Empty;
                _due = DateTime.Today.AddDays(14);
                _who.Clear();
            }));
            builder.AddContent(221, "Add an action");
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Trims both texts through tdt, sends them, then writes the same values into the item so the
    /// shown text and the other field's next save match the server. Neither _busy nor OnChanged is
    /// involved, so a minutes save does not trigger a reload from the parent.
    /// </summary>
    private async Task SaveMinutesAsync(MeetingItemDto item, string? discussion, string? decision)
    {
        _problem = null;
        try
        {
            // Both fields are always sent together; a field left blank is sent as null.
            await MeetingsProperApi.SaveMeetingMinutesAsync(Api, Meeting.Id, item.Id, tdt(discussion), tdt(decision));
            // What is now on the sheet, so that what is shown here does not read as unsaved.
            item.Discussion = tdt(discussion);
            item.Decision = tdt(decision);
            // After sending, a save is reported as a correction, in line with SendWords' note that
            // corrections are recorded.
            _said = Meeting.MinutesSentAt is null ? $"Saved: {item.Title}." : $"Corrected: {item.Title}. The change is recorded.";
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    // A typed line that is blank is kept as no line at all.
    internal static string? tdt(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Validation stops at the first failure, in this order: text, due date, people. No request is
    /// made until all three pass. On success the form closes, its reference is announced, and the
    /// parent is told to reload.
    /// </summary>
    private async Task AddActionAsync(int? itemId)
    {
        _problem = null;
        if (string.IsNullOrWhiteSpace(_what)) { _problem = "Say what the action is."; return; }
        if (_due is not { } due) { _problem = "Give the action a due date."; return; }
        if (_who.Count == 0) { _problem = "Choose who the action is for."; return; }

        // Set only after validation, so a rejected form never shows as busy.
        _busy = true;
        try
        {
            var made = await MeetingsProperApi.AddMeetingActionAsync(Api, Meeting.Id,
                new SaveMeetingActionRequest { ItemId = itemId, What = _what.Trim(), DueOn = due, UserIds = _who.ToList() });
            _addingOn = null;
            _said = $"{made.Ref} added.";
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// On failure the row stays and the message shows; on success the parent is asked to reload so
    /// the row disappears.
    /// </summary>
    private async Task RemoveActionAsync(MeetingActionDto a)
    {
        _problem = null;
        try
        {
            await MeetingsProperApi.DeleteMeetingActionAsync(Api, Meeting.Id, a.Id);
            _said = $"{a.Ref} removed.";
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    /// <summary>
    /// One call covers both buttons. Done passes true with no date, and Carry passes false with the
    /// picked date. The message reports which happened, for example "A-12 carried to Tue 3 Mar."
    /// </summary>
    private async Task ArisingAsync(MeetingActionDto a, bool done, DateTime? newDue)
    {
        _problem = null;
        try
        {
            await MeetingsProperApi.MeetingArisingAsync(Api, Meeting.Id, a.Id, done, newDue);
            _said = done ? $"{a.Ref} is done." : $"{a.Ref} carried to {newDue:ddd d MMM}.";
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Closes the confirmation before the request starts, so it cannot be confirmed twice. _busy
    /// disables the header button until the request ends.
    /// </summary>
    private async Task SendAsync()
    {
        _sending = false;
        _busy = true;
        _problem = null;
        try
        {
            await MeetingsProperApi.SendMeetingMinutesAsync(Api, Meeting.Id);
            _said = "The minutes were sent.";
            // The parent's new Meeting will carry MinutesSentAt, which removes the send button and
            // changes the headline.
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }
}
