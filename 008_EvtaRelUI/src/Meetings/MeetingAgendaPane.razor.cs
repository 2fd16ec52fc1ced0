/*
 * Renders a meeting's agenda: a list of its items in order, followed by the viewer's own pending
 * proposals, beside a card that shows a propose form, the selected item, or an empty state. The
 * selected item is kept in _open and looked up again by Id each time parameters are set, so a new
 * Meeting keeps the same selection or falls back to the first item. An item's owner can edit it in
 * an OwnForm copy, which drives a live preview. An item that came from the viewer's approved
 * proposal can be withdrawn after a DsConfirm. Each successful save, proposal or withdrawal calls
 * the API and then raises OnChanged, so the parent must supply a new Meeting. Unsaved work is
 * reported to the injected EditorRegistry from OnInitialized until Dispose releases the tracking
 * handle.
 */
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Meetings;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Meetings;

public class MeetingAgendaPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Read on every render and in OnParametersSet, so it must be set before the first render.
    /// Replacing it with a new instance is what makes saved changes appear here.
    /// </summary>
    [Parameter, EditorRequired] public MeetingDetailDto Meeting { get; set; } = null!;
    /// <summary>
    /// Raised only after an API call succeeds. The component never reloads Meeting itself, so the
    /// parent is expected to respond by passing in a new Meeting.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>
    /// Compared against item owner ids and proposal user ids. A value of zero never marks an item
    /// as Yours or allows editing, but proposals are matched on equality alone.
    /// </summary>
    [Parameter] public int Me { get; set; }

    /// <summary>
    /// Optional cascading value. When it is absent, the editor tracking in OnInitialized gets
    /// CancellationToken.None.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] EditorRegistry Editors { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The item shown in the card. It is reset by OnParametersSet, Open and WithdrawAsync, and
    /// stays null only when there is nothing to select.
    /// </summary>
    MeetingItemDto? _open;
    /// <summary>
    /// Non-null exactly while the owner is editing _open. Its fields are changed in place by the
    /// input handlers and are sent only by SaveAsync.
    /// </summary>
    OwnForm? _form;
    /// <summary>
    /// When set, the propose form replaces the item card, even though _open keeps its value
    /// underneath.
    /// </summary>
    bool _proposing;
    /// <summary>
    /// True while a save or proposal call is awaited. It disables the primary buttons and tells the
    /// editor tracker to report nothing.
    /// </summary>
    bool _busy;
    string _title = string.Empty;
    bool _withSlide;
    string? _why;
    /// <summary>
    /// Names the field to highlight with data-bad. Only "title" is ever assigned, by either form's
    /// validation.
    /// </summary>
    string? _bad;
    /// <summary>
    /// One message slot shared by the propose form, the edit form and withdrawal failures. Each
    /// form shows it only while that form is on screen.
    /// </summary>
    string? _problem;
    int? _minutes;
    /// <summary>
    /// The proposal waiting for confirmation. Being non-null is what opens the DsConfirm at the end
    /// of the render.
    /// </summary>
    MeetingProposalDto? _withdrawing;
    /// <summary>
    /// The handle returned by Editors.Track, kept so that Dispose can release it.
    /// </summary>
    IDisposable? _tracked;

    private int _me => Me;
    /// <summary>
    /// Ordinal sorts the items, and Id breaks ties. For example, ordinals 2, 1, 1 with ids 5, 9, 3
    /// come out as ids 3, 9, 5. The list is rebuilt on every access, so each use sorts again.
    /// </summary>
    List<MeetingItemDto> Ordered => Meeting.Items.OrderBy(i => i.Ordinal).ThenBy(i => i.Id).ToList();

    /// <summary>
    /// Items without a planned time count as zero. For example, 10, none and 15 give 25, which the
    /// header shows as " · 25 min". A total of 0 adds nothing to the header.
    /// </summary>
    int TotalMinutes => Meeting.Items.Sum(i => i.PlannedMinutes ?? 0);

    /// <summary>
    /// Gates both "Change your item" and "Withdraw it". Outside the Open status, an owner instead
    /// sees the extra note beside the agenda line.
    /// </summary>
    bool MayEdit => Meeting.Status == Raldalio.Core.Enums.MeetingStatus.Open;

    /// <summary>
    /// Only the viewer's proposals in the New or NeedsInfo state. These are listed after the real
    /// items as plain rows that cannot be clicked.
    /// </summary>
    List<MeetingProposalDto> MyProposals =>
        Meeting.Proposals.Where(p => p.UserId == _me
            && (p.State is Raldalio.Core.Enums.MeetingProposalState.New or Raldalio.Core.Enums.MeetingProposalState.NeedsInfo)).ToList();

    /// <summary>
    /// Finds the viewer's approved proposal linked to this item by ItemId. Its presence is what
    /// offers withdrawal; item ownership alone does not.
    /// </summary>
    MeetingProposalDto? MyProposalFor(MeetingItemDto item)
        => Meeting.Proposals.FirstOrDefault(p => p.UserId == _me && p.ItemId == item.Id
            && p.State == Raldalio.Core.Enums.MeetingProposalState.Approved);

    /// <summary>
    /// Builds the tree by hand. The sequence numbers are fixed literals, so Blazor's diff can match
    /// frames between renders. Frames inside loops reuse the same numbers for each row, and any new
    /// frame needs a number not used elsewhere in this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-notespage");

        builder.OpenElement(2, "nav");
        builder.AddAttribute(3, "class", "mt-notes-list");
        builder.AddAttribute(4, "aria-label", "The agenda");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "mt-prog-list-h");
        builder.AddMarkupContent(7, "<b>Agenda</b>");
        builder.OpenElement(8, "span");
        // Zero items reads "0 items". Only exactly one item uses the singular.
        builder.AddContent(9, Ordered.Count == 1 ? "1 item" : $"{Ordered.Count} items");
        builder.AddContent(10, TotalMinutes > 0 ? $" · {TotalMinutes} min" : "");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n        ");
        builder.OpenElement(12, "ol");
        foreach (var (item, index) in Ordered.Select((it, i) => (it, i)))
        {
            // A row is highlighted only when it is the open item and the propose form is not
            // showing.
            var on = !_proposing && item.Id == _open?.Id;
            builder.OpenElement(13, "li");
            // A null value makes Blazor leave the attribute out entirely, so only the highlighted
            // row carries data-on and aria-current.
            builder.AddAttribute(14, "data-on", on ? "1" : null);
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "mt-prog-li");
            builder.AddAttribute(18, "aria-current", on ? "true" : null);
            // Each loop iteration has its own item variable, so each row's click opens its own
            // item. The event callback re-renders the component afterwards.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(item)));
            builder.OpenElement(20, "i");
            // The position is one-based and comes from the sorted order, not from Ordinal.
            // Ordinals 3, 7, 7 are shown as 1, 2, 3.
            builder.AddContent(21, index + 1);
            builder.CloseElement();
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "mt-dd-t");
            builder.OpenElement(24, "b");
            builder.AddContent(25, item.Title);
            builder.CloseElement();
            builder.OpenElement(26, "i");
            builder.AddContent(27, MeetingsCentreRules.ItemKindWord(item.Kind));
            builder.AddContent(28, item.OwnerName is { } owner ? " · " + owner : "");
            builder.AddContent(29, item.PlannedMinutes is { } minutes ? $" · {minutes} min" : "");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The same owner test is used again for the card's "mine" flag, so the Yours chip and
            // the edit rights always agree.
            if (item.OwnerUserId == _me && _me != 0)
            {
                builder.OpenComponent<DsChip>(30);
                builder.AddComponentParameter(31, "Label", "Yours");
                builder.AddComponentParameter(32, "Tone", "accent");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        // Rendered as a span rather than a button, so pending proposals can be seen but never
        // become _open.
        foreach (var proposal in MyProposals)
        {
            builder.OpenElement(33, "li");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "mt-prog-li");
            builder.AddMarkupContent(36, "<i>·</i>");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "mt-dd-t");
            builder.OpenElement(39, "b");
            builder.AddContent(40, proposal.Title);
            builder.CloseElement();
            builder.OpenElement(41, "i");
            builder.AddContent(42, MeetingsCentreRules.ProposalWord(proposal.State));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                    ");
            builder.OpenComponent<DsChip>(44);
            builder.AddComponentParameter(45, "Label", MeetingsCentreRules.ProposalWord(proposal.State));
            builder.AddComponentParameter(46, "Tone", MeetingsCentreRules.ProposalTone(proposal.State));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        // The footer appears only when proposals are turned on for the meeting. MayPropose chooses
        // between the closing-time sentence and the fixed closed text.
        if (Meeting.ProposalsOn)
        {
            builder.OpenElement(47, "p");
            builder.AddAttribute(48, "class", "mt-cap mt-agenda-foot");
            builder.AddContent(49, Meeting.MayPropose ? MeetingsCentreRules.ProposalsCloseSentence(Meeting) : "Proposals have closed.");
            builder.CloseElement();
        }
        builder.CloseElement();

        // Three cases in priority order: the propose form, then the selected item, then the empty
        // state. After OnParametersSet, the empty state shows only when the meeting has no items.
        if (_proposing)
        {
            builder.OpenElement(50, "section");
            builder.AddAttribute(51, "class", "mt-prog-card");
            builder.AddAttribute(52, "aria-label", "Propose an item");
            builder.AddMarkupContent(53, "<div class=\"mt-prog-head\"><span class=\"mt-prog-head-t\"><b>Propose an item</b><span>The host approves it and places it on the agenda, or says why not.</span></span></div>\r\n            ");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "mt-prog-body");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "mt-create");
            builder.AddAttribute(58, "data-alone", "1");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "mt-create-f");

            builder.OpenElement(61, "label");
            builder.AddAttribute(62, "class", "dfield");
            // Set by ProposeAsync when the title is blank. It stays until the next attempt or
            // StartProposing clears it.
            builder.AddAttribute(63, "data-bad", _bad == "title" ? "1" : null);
            builder.AddMarkupContent(64, "<span class=\"dlab\"><span>What to talk about</span></span>\r\n                            ");
            builder.OpenElement(65, "input");
            builder.AddAttribute(66, "maxlength", 120);
            builder.AddAttribute(67, "autocomplete", "off");
            builder.AddAttribute(68, "placeholder", "e.g. Night staff handover");
            builder.AddAttribute(69, "value", _title);
            // Updates _title on every keystroke. This also lets the editor tracker see a non-blank
            // title as unsaved work.
            builder.AddAttribute(70, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _title = e.Value?.ToString() ?? string.Empty));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n                        ");

            builder.OpenElement(72, "label");
            builder.AddAttribute(73, "class", "dfield");
            builder.AddMarkupContent(74, "<span class=\"dlab\"><span>Why it matters</span><span>For the host; optional</span></span>\r\n                            ");
            builder.OpenElement(75, "textarea");
            builder.AddAttribute(76, "rows", "4");
            builder.AddAttribute(77, "maxlength", 600);
            builder.AddAttribute(78, "value", _why);
            builder.AddAttribute(79, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _why = e.Value?.ToString()));
            builder.CloseElement();
            builder.AddMarkupContent(80, "\r\n                            ");
            builder.OpenComponent<DsGrammar>(81);
            builder.AddComponentParameter(82, "Value", _why);
            builder.AddComponentParameter(83, "Label", "Why it matters");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(84, "\r\n                        ");

            builder.OpenElement(85, "label");
            builder.AddAttribute(86, "class", "dfield");
            builder.AddMarkupContent(87, "<span class=\"dlab\"><span>Time it needs</span><span>Minutes</span></span>\r\n                            ");
            builder.OpenElement(88, "input");
            builder.AddAttribute(89, "type", "number");
            builder.AddAttribute(90, "min", "1");
            builder.AddAttribute(91, "max", 240);
            builder.AddAttribute(92, "value", _minutes);
            // An empty or non-numeric entry becomes null. For example, "" gives null and "45"
            // gives 45. The 1 to 240 bounds are attributes on the input, and the handler keeps any
            // integer that parses.
            builder.AddAttribute(93, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => _minutes = int.TryParse(e.Value?.ToString(), out var n) ? n : null));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(94, "\r\n                        ");

            builder.OpenComponent<DsInputCheckbox>(95);
            builder.AddComponentParameter(96, "Label", "I will make a slide for it");
            builder.AddComponentParameter(97, "Checked", _withSlide);
            builder.AddComponentParameter(98, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => _withSlide = v));
            builder.CloseComponent();
            builder.AddMarkupContent(99, "\r\n                        ");
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "dhint");
            // The hint follows the checkbox, explaining what WithSlide will mean once the proposal
            // is sent.
            builder.AddContent(102, _withSlide
                ? "Once it is approved the slide is yours to write here, until the room opens."
                : "Without a slide it is a topic: its title and points show on the screen with the agenda.");
            builder.CloseElement();

            if (_problem is { } problem)
            {
                builder.OpenComponent<DsStateInlineError>(103);
                builder.AddComponentParameter(104, "Title", "Not proposed");
                builder.AddComponentParameter(105, "Message", problem);
                builder.CloseComponent();
            }

            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "mt-agenda-acts");
            builder.OpenComponent<DsButtonControl>(108);
            builder.AddComponentParameter(109, "Label", "Cancel");
            // Cancel only leaves proposing mode. The card then falls back to whatever _open still
            // holds, and the typed fields stay until StartProposing resets them.
            builder.AddComponentParameter(110, "OnClick", EventCallback.Factory.Create(this, () => _proposing = false));
            builder.CloseComponent();
            builder.AddMarkupContent(111, "\r\n                            ");
            builder.OpenComponent<DsButtonPrimary>(112);
            builder.AddComponentParameter(113, "Label", "Propose it");
            // Busy and Disabled both follow _busy, so the button cannot be pressed again while
            // ProposeAsync is awaiting the API.
            builder.AddComponentParameter(114, "Busy", _busy);
            builder.AddComponentParameter(115, "Disabled", _busy);
            builder.AddComponentParameter(116, "OnClick", EventCallback.Factory.Create(this, ProposeAsync));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_open is { } open)
        {
            // The same owner rule as the list's Yours chip.
            var mine = open.OwnerUserId == _me && _me != 0;
            builder.OpenElement(117, "section");
            builder.AddAttribute(118, "class", "mt-prog-card");
            builder.AddAttribute(119, "aria-label", open.Title);
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "mt-prog-head");
            builder.OpenElement(122, "span");
            builder.AddAttribute(123, "class", "mt-prog-head-t");
            builder.OpenElement(124, "b");
            builder.AddContent(125, open.Title);
            builder.CloseElement();
            builder.AddMarkupContent(126, "\r\n                    ");
            builder.OpenElement(127, "span");
            builder.AddContent(128, MeetingsCentreRules.AgendaLine(open));
            // This note is added only for the owner, and only when editing is not allowed.
            builder.AddContent(129, mine && !MayEdit ? " · the room is open, so it is as it was" : "");
            builder.CloseElement();
            builder.CloseElement();
            // The link is hidden while the form is already open, so a second click cannot replace
            // the edits in progress.
            if (mine && MayEdit && _form == null)
            {
                builder.OpenElement(130, "button");
                builder.AddAttribute(131, "type", "button");
                builder.AddAttribute(132, "class", "ds-lnk");
                builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(open)));
                builder.AddContent(134, "Change your item");
                builder.CloseElement();
            }
            // Evaluated during the render. The click handler captures this proposal, not the item.
            var withdrawable = MyProposalFor(open);
            if (withdrawable != null && MayEdit)
            {
                builder.OpenElement(135, "button");
                builder.AddAttribute(136, "type", "button");
                builder.AddAttribute(137, "class", "ds-lnk");
                // Clicking only stores the proposal. The API call waits for the DsConfirm below to
                // report confirmation.
                builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _withdrawing = withdrawable));
                builder.AddContent(139, "Withdraw it");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(140, "\r\n            ");

            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "class", "mt-prog-body");
            // The edit form is shown when a draft exists. Otherwise a read-only view of the stored
            // item is shown.
            if (_form is { } f)
            {
                builder.OpenElement(143, "div");
                builder.AddAttribute(144, "class", "mt-create");
                builder.OpenElement(145, "div");
                builder.AddAttribute(146, "class", "mt-create-f");

                builder.OpenElement(147, "label");
                builder.AddAttribute(148, "class", "dfield");
                builder.AddAttribute(149, "data-bad", _bad == "title" ? "1" : null);
                builder.AddMarkupContent(150, "<span class=\"dlab\"><span>Title</span></span>\r\n                                ");
                builder.OpenElement(151, "input");
                builder.AddAttribute(152, "maxlength", "120");
                builder.AddAttribute(153, "autocomplete", "off");
                builder.AddAttribute(154, "value", f.Title);
                builder.AddAttribute(155, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Title = e.Value?.ToString() ?? string.Empty));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(156, "\r\n                            ");

                builder.OpenElement(157, "label");
                builder.AddAttribute(158, "class", "dfield");
                builder.OpenElement(159, "span");
                builder.AddAttribute(160, "class", "dlab");
                builder.OpenElement(161, "span");
                // f.Kind only chooses this label. The kind sent on save and used in the preview
                // always comes from the stored item.
                builder.AddContent(162, f.Kind == Raldalio.Core.Enums.MeetingItemKind.Topic ? "Points to talk about" : "The slide's words");
                builder.CloseElement();
                builder.AddMarkupContent(163, "<span>A line each</span>");
                builder.CloseElement();
                builder.AddMarkupContent(164, "\r\n                                ");
                builder.OpenElement(165, "textarea");
                builder.AddAttribute(166, "rows", "6");
                builder.AddAttribute(167, "maxlength", 2000);
                builder.AddAttribute(168, "value", f.Body);
                builder.AddAttribute(169, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Body = e.Value?.ToString()));
                builder.CloseElement();
                builder.AddMarkupContent(170, "\r\n                                ");
                builder.OpenComponent<DsGrammar>(171);
                builder.AddComponentParameter(172, "Value", f.Body);
                builder.AddComponentParameter(173, "Label", "Your item's words");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(174, "\r\n                            ");

                builder.OpenElement(175, "label");
                builder.AddAttribute(176, "class", "dfield");
                builder.AddMarkupContent(177, "<span class=\"dlab\"><span>Time it needs</span><span>Minutes</span></span>\r\n                                ");
                builder.OpenElement(178, "input");
                builder.AddAttribute(179, "type", "number");
                builder.AddAttribute(180, "min", "1");
                builder.AddAttribute(181, "max", 240);
                builder.AddAttribute(182, "value", f.PlannedMinutes);
                builder.AddAttribute(183, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => f.PlannedMinutes = int.TryParse(e.Value?.ToString(), out var n) ? n : null));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(184, "\r\n                            ");

                builder.OpenElement(185, "label");
                builder.AddAttribute(186, "class", "dfield");
                builder.AddMarkupContent(187, "<span class=\"dlab\"><span>Speaker notes</span><span>Only you and the host see these</span></span>\r\n                                ");
                builder.OpenElement(188, "textarea");
                builder.AddAttribute(189, "rows", "3");
                builder.AddAttribute(190, "maxlength", "2000");
                builder.AddAttribute(191, "value", f.Notes);
                builder.AddAttribute(192, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Notes = e.Value?.ToString()));
                builder.CloseElement();
                builder.AddMarkupContent(193, "\r\n                                ");
                builder.OpenComponent<DsGrammar>(194);
                builder.AddComponentParameter(195, "Value", f.Notes);
                builder.AddComponentParameter(196, "Label", "Your speaker notes");
                builder.CloseComponent();
                builder.CloseElement();

                // Shows failures from SaveAsync, and also from a withdrawal attempted while this
                // form is open.
                if (_problem is { } problem)
                {
                    builder.OpenComponent<DsStateInlineError>(197);
                    builder.AddComponentParameter(198, "Title", "Not saved");
                    builder.AddComponentParameter(199, "Message", problem);
                    builder.CloseComponent();
                }

                builder.OpenElement(200, "span");
                builder.AddAttribute(201, "class", "mt-agenda-acts");
                builder.OpenComponent<DsButtonControl>(202);
                builder.AddComponentParameter(203, "Label", "Cancel");
                // Dropping the draft throws away its edits without any call. The next Edit copies
                // the stored item afresh.
                builder.AddComponentParameter(204, "OnClick", EventCallback.Factory.Create(this, () => _form = null));
                builder.CloseComponent();
                builder.AddMarkupContent(205, "\r\n                                ");
                builder.OpenComponent<DsButtonPrimary>(206);
                builder.AddComponentParameter(207, "Label", "Save");
                builder.AddComponentParameter(208, "Busy", _busy);
                builder.AddComponentParameter(209, "Disabled", _busy);
                builder.AddComponentParameter(210, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(211, "\r\n                        ");

                builder.OpenElement(212, "div");
                builder.AddAttribute(213, "class", "mt-create-side");
                builder.OpenElement(214, "div");
                builder.AddAttribute(215, "class", "mt-prevbox");
                builder.OpenComponent<MeetingStage>(216);
                // Draft merges the form's title, body and minutes over the stored slide settings,
                // so the preview changes as the owner types.
                builder.AddComponentParameter(217, "State", MeetingSlidePreview.Of(Meeting, Draft(open, f), false));
                builder.AddComponentParameter(218, "Compact", true);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Item kinds that carry questions are not previewed. A line of text stands in for
                // the stage, and the questions stay with the host.
                if (MeetingRules.HasQuestions(open.Kind))
                {
                    builder.OpenElement(219, "p");
                    builder.AddAttribute(220, "class", "dhint");
                    builder.AddContent(221, MeetingsCentreRules.GameLine(open));
                    builder.AddContent(222, ". The questions are the host's, and come up on the day.");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(223, "div");
                    builder.AddAttribute(224, "class", "mt-prevbox");
                    builder.OpenComponent<MeetingStage>(225);
                    builder.AddComponentParameter(226, "State", MeetingSlidePreview.Of(Meeting, open, false));
                    builder.AddComponentParameter(227, "Compact", true);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                // Speaker notes appear only for the owner, and only when they contain more than
                // whitespace.
                if (mine && !string.IsNullOrWhiteSpace(open.Notes))
                {
                    builder.OpenElement(228, "div");
                    builder.AddAttribute(229, "class", "mt-notes");
                    builder.AddMarkupContent(230, "<b>Your speaker notes</b>");
                    builder.OpenElement(231, "p");
                    builder.AddContent(232, open.Notes);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(233, "section");
            builder.AddAttribute(234, "class", "mt-prog-card");
            builder.OpenElement(235, "div");
            builder.AddAttribute(236, "class", "mt-prog-body");
            builder.OpenComponent<DsStateEmpty>(237);
            builder.AddComponentParameter(238, "Text", "Nothing is on the agenda yet.");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(239, "\r\n\r\n");

        builder.OpenComponent<DsConfirm>(240);
        // The dialog is open whenever _withdrawing is set. With no proposal, the title
        // concatenates to "Withdraw ?", but the dialog is closed in that case.
        builder.AddComponentParameter(241, "Open", _withdrawing != null);
        builder.AddComponentParameter(242, "Title", "Withdraw " + _withdrawing?.Title + "?");
        builder.AddComponentParameter(243, "ConfirmLabel", "Withdraw it");
        builder.AddComponentParameter(244, "Danger", true);
        builder.AddComponentParameter(245, "Body", "It comes off the agenda, with its slide. You may propose it again while proposals are open.");
        // The confirm handler reads _withdrawing itself, so the dialog needs no argument.
        builder.AddComponentParameter(246, "OnConfirm", EventCallback.Factory.Create(this, WithdrawAsync));
        // Cancelling clears the pending proposal, which closes the dialog without a call.
        builder.AddComponentParameter(247, "OnCancel", EventCallback.Factory.Create(this, () => _withdrawing = null));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The function is checked in order. While busy it reports nothing. Otherwise a propose
        // form with a non-blank title reports the proposal, and an open edit form reports the
        // item. An empty propose form counts as no work.
        _tracked = Editors.Track(() => _busy ? null
            : _proposing && !string.IsNullOrWhiteSpace(_title) ? "An item you are proposing"
            : _form != null ? "Your item on a meeting's agenda" : null,
            Lifetime?.Closed ?? CancellationToken.None);
    }

    /// <summary>
    /// Releases the tracking handle. The null check covers disposal before OnInitialized has run.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// Keeps the selection across a new Meeting by matching Id, and falls back to the first sorted
    /// item when the old one is gone or _open was null. For example, after withdrawing item 9 from
    /// items 3, 9 and 5, the selection becomes item 3.
    /// </summary>
    protected override void OnParametersSet()
        => _open = Meeting.Items.FirstOrDefault(i => i.Id == _open?.Id) ?? Ordered.FirstOrDefault();

    /// <summary>
    /// Public so the parent can open the form. StateHasChanged is called directly because this is
    /// not running inside one of this component's event callbacks. Every propose field and any old
    /// error are cleared first, so an earlier attempt never shows up again.
    /// </summary>
    public void StartProposing()
    {
        _proposing = true;
        _form = null;
        _problem = null;
        _bad = null;
        _title = string.Empty;
        _why = null;
        _minutes = null;
        _withSlide = false;
        StateHasChanged();
    }

    /// <summary>
    /// Switching items discards any edit draft and error, so a draft never applies to a different
    /// item.
    /// </summary>
    void Open(MeetingItemDto item)
    {
        _proposing = false;
        _form = null;
        _problem = null;
        _open = item;
    }

    /// <summary>
    /// Copies the stored values into a separate OwnForm. Typing changes only this copy until
    /// SaveAsync succeeds.
    /// </summary>
    void Edit(MeetingItemDto item)
    {
        _form = new OwnForm
        {
            Kind = item.Kind,
            Title = item.Title,
            Body = item.Body,
            Notes = item.Notes,
            PlannedMinutes = item.PlannedMinutes,
        };
    }

    // The person's own draft, so the preview is what they would end up with if they saved it.
    static MeetingItemDto Draft(MeetingItemDto item, OwnForm f) => new()
    {
        Id = item.Id,
        Kind = item.Kind,
        Layout = item.Layout,
        LargeText = item.LargeText,
        Background = item.Background,
        Font = item.Font,
        Pattern = item.Pattern,
        Title = f.Title,
        Body = string.IsNullOrWhiteSpace(f.Body) ? null : f.Body.Trim(),
        Builds = item.Builds,
        Ordinal = item.Ordinal,
        OwnerUserId = item.OwnerUserId,
        OwnerName = item.OwnerName,
        PlannedMinutes = f.PlannedMinutes,
        Callout = item.Callout,
        PictureId = item.PictureId,
    };

    /// <summary>
    /// Reads _form and _open once at the start. A missing draft or item makes the click do nothing.
    /// </summary>
    async Task SaveAsync()
    {
        var f = _form;
        var item = _open;
        if (f == null || item == null)
            return;
        _bad = null;
        _problem = null;
        // A blank or whitespace title is rejected before any call, and the Title field is marked
        // as bad.
        if (string.IsNullOrWhiteSpace(f.Title))
        {
            _bad = "title";
            _problem = "Give your item a title.";
            return;
        }
        // The request takes title, body, notes and minutes from the form, and every slide, scoring
        // and ownership setting from the stored item, so those settings are sent back unchanged.
        // Blank text becomes null and other text is trimmed. For example, "  Intro  " is sent as
        // "Intro".
        var request = new SaveMeetingItemRequest
        {
            Kind = item.Kind,
            Title = f.Title.Trim(),
            Body = string.IsNullOrWhiteSpace(f.Body) ? null : f.Body.Trim(),
            Notes = string.IsNullOrWhiteSpace(f.Notes) ? null : f.Notes.Trim(),
            Builds = item.Builds,
            Layout = item.Layout, LargeText = item.LargeText, Background = item.Background, Font = item.Font, Pattern = item.Pattern,
            DefaultSeconds = item.DefaultSeconds, DefaultPoints = item.DefaultPoints, ScoresAfterEach = item.ScoresAfterEach,
            PlannedMinutes = f.PlannedMinutes,
            OwnerUserId = item.OwnerUserId,
            Callout = item.Callout,
            PictureId = item.PictureId,
        };
        // The finally block clears _busy whether the call succeeds or throws.
        _busy = true;
        try
        {
            await MeetingsProperApi.UpdateOwnMeetingItemAsync(Api, Meeting.Id, item.Id, request);
            // The draft is dropped only after the API call succeeds. If it throws, the form stays
            // open with the message from ToUserMessage.
            _form = null;
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Works like SaveAsync but reads the propose form's fields directly. A blank title stops it
    /// before any call.
    /// </summary>
    async Task ProposeAsync()
    {
        _bad = null;
        _problem = null;
        if (string.IsNullOrWhiteSpace(_title))
        {
            _bad = "title";
            _problem = "Say what you would like to talk about.";
            return;
        }
        _busy = true;
        try
        {
            // The reason is trimmed, or sent as null when blank. Minutes are sent exactly as
            // parsed, possibly null.
            await MeetingsProperApi.ProposeMeetingItemAsync(Api, Meeting.Id, new ProposeItemRequest
            {
                Title = _title.Trim(),
                Why = string.IsNullOrWhiteSpace(_why) ? null : _why.Trim(),
                WithSlide = _withSlide,
                PlannedMinutes = _minutes,
            });
            // Proposing mode ends only on success, so after a failure the form keeps the typed
            // values next to the error.
            _proposing = false;
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Clears _withdrawing before the await, so the dialog closes at once and cannot be confirmed
    /// twice for the same proposal.
    /// </summary>
    async Task WithdrawAsync()
    {
        var proposal = _withdrawing;
        if (proposal == null)
            return;
        _withdrawing = null;
        try
        {
            await MeetingsProperApi.WithdrawMeetingProposalAsync(Api, Meeting.Id, proposal.Id);
            // The withdrawn item may no longer be in the next Meeting. Clearing _open lets
            // OnParametersSet choose the first remaining item.
            _open = null;
            _form = null;
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    /// <summary>
    /// A plain mutable holder for one draft. Fields are assigned directly by the input handlers,
    /// and the object is discarded on cancel, on success or when another item is opened.
    /// </summary>
    sealed class OwnForm
    {
        /// <summary>
        /// Only the body label reads this kind. SaveAsync and Draft use the stored item's kind.
        /// </summary>
        public Raldalio.Core.Enums.MeetingItemKind Kind;
        public string Title = string.Empty;
        public string? Body;
        public string? Notes;
        public int? PlannedMinutes;
    }
}
