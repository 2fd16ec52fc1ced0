/*
 * Shows one Board meeting either as read-only minutes or as an editable draft form, and sends
 * saves, approvals and file uploads to the API client. Each parameter set looks the meeting up
 * again in Index; a change of MeetingId resets the per-meeting state and, for a new meeting the
 * viewer may change, opens a blank draft. Editing works on a private MeetingDraft built by
 * MeetingDraft.For, and SaveAsync turns that draft into a SaveGovMeetingRequest, reporting success
 * through OnSaved. A fingerprint of the draft taken when editing starts is compared with the live
 * draft in a callback given to the editor registry. Moving to another screen or record goes
 * through the callback parameters rather than being done here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GovTarget = Raldalio.Client.Governance.GovernanceCentreRules.GovTarget;

namespace EvtaRel.UI.Governance;

/// <summary>
/// A Board meeting's minutes: who sat down and who gave apology, every item a discussion was had
/// about, the decision and the actions that came out of it, and the conflicts – taken from the
/// interests register – with how each was dealt with. A later meeting confirms them, and nothing
/// edits them then.
/// </summary>
public partial class GovMeetingView : ComponentBase, IDisposable
{
    /// <summary>
    /// Every read in this component goes through Index: meetings, people, actions, interests and
    /// links. OnParametersSet fetches _meeting from it again on each parameter set, so a parent
    /// that hands over a refreshed Index after a save makes the saved data appear without any
    /// reload here.
    /// </summary>
    [Parameter, EditorRequired] public GovIndex Index { get; set; } = null!;

    // Empty shows the screen for recording new minutes.
    [Parameter] public int? MeetingId { get; set; }
    /// <summary>
    /// Raised by the head's back arrow, and by Cancel on a new meeting, which has no stored minutes
    /// to fall back to.
    /// </summary>
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>
    /// Raised with a meeting id to open a different meeting, from the confirmed banner or from the
    /// previous-minutes card.
    /// </summary>
    [Parameter] public EventCallback<int> OnShow { get; set; }
    /// <summary>Jump to a record this meeting's minutes point at.</summary>
    [Parameter] public EventCallback<GovTarget> OnTarget { get; set; }
    /// <summary>
    /// Raised with the saved meeting's id after SaveAsync succeeds, and with the draft's own id,
    /// not the approving meeting's, after ConfirmAsync succeeds.
    /// </summary>
    [Parameter] public EventCallback<int> OnSaved { get; set; }
    /// <summary>
    /// Raised with the shown meeting's id; the export button exists only when a stored meeting is
    /// being viewed, not while editing.
    /// </summary>
    [Parameter] public EventCallback<int> OnExport { get; set; }
    /// <summary>There is no later meeting to approve these minutes at, so record one.</summary>
    [Parameter] public EventCallback OnNew { get; set; }

    /// <summary>
    /// Its Closed value, or that type's default when no lifetime cascades, goes to Editors.Track
    /// together with the unsaved-changes callback.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// 20 × 1024 × 1024 = 20,971,520 bytes. UploadAsync uses it both for the size check and as the
    /// read-stream limit, and its message says "20 MB", so a change here means changing that text
    /// as well.
    /// </summary>
    private const long MaxFileBytes = 20L * 1024 * 1024;

    /// <summary>
    /// Null when MeetingId is empty or when Index has no meeting with that id; every render branch
    /// tests it before use.
    /// </summary>
    private GovMeetingDto? _meeting;
    /// <summary>
    /// The working copy being edited. Edit replaces it as a whole, and nothing is written back to
    /// _meeting until a save returns and the parent refreshes Index.
    /// </summary>
    private MeetingDraft _d = new();
    /// <summary>
    /// _shownId starts at -1 so that the first parameter set, whether null or any real id other
    /// than -1, differs from it and runs the reset in OnParametersSet. _editing chooses between the
    /// editor and the read-only view in BuildRenderTree.
    /// </summary>
    private int? _shownId = -1; private bool _editing;
    /// <summary>
    /// Guards SaveAsync and ConfirmAsync against a second click while a call is in flight, and
    /// disables their buttons.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// True while UploadAsync runs; it disables the file input and the Save draft button, so a save
    /// cannot go out without a file that is still being added.
    /// </summary>
    private bool _uploading;
    /// <summary>
    /// Second step of approval: false shows "Approve minutes", true shows Cancel and "Approve and
    /// lock".
    /// </summary>
    private bool _confirming;
    /// <summary>
    /// Error text for the user. Only the approval panel and the editor footer render it, so a
    /// message set while neither is on screen is not shown.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// Fingerprint of _d taken by Edit; the tracking callback compares the live draft against it to
    /// decide whether there are unsaved changes.
    /// </summary>
    private string _openedAs = "";
    /// <summary>
    /// Registration handle returned by Editors.Track, kept so that Dispose can release it.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// Registers once per component instance. The callback returns a name only while editing and
    /// only when the draft's fingerprint no longer matches the one taken when editing began;
    /// otherwise it returns null. For a new meeting the name carries no title or date, because
    /// _meeting is null.
    /// </summary>
    protected override void OnInitialized()
    {
        _tracked = Editors.Track(
            () => _editing && FormFingerprint.Of(_d) != _openedAs
                ? EditorRegistry.Name("Board minutes", _meeting is { } m ? GovIndex.Title(m) + ", " + GovIndex.Day(m.Date) : null)
                : null,
            Lifetime?.Closed ?? default);
    }
    /// <summary>
    /// Null-conditional, because _tracked is only set once OnInitialized has run.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// _meeting is refreshed on every parameter set, but the reset runs only when the id actually
    /// changes, so a refresh of the same meeting leaves an open draft, a pending approval and any
    /// message as they are. For example, moving from meeting 5 to a null id with CanBoardChange
    /// opens a blank draft; without that permission, only the head renders.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Index.Meeting takes the nullable id directly; a null or unknown id leaves _meeting null.
        _meeting = Index.Meeting(MeetingId);
        if (MeetingId != _shownId)
        {
            _shownId = MeetingId;
            _problem = null;
            _confirming = false;
            // Only a new meeting opens straight into the editor, and only for a viewer who may
            // change Board records. Existing drafts wait for "Edit draft".
            _editing = _meeting is null && Index.Viewer.CanBoardChange;
            if (_editing) Edit(MeetingDraft.For(Index, null));
        }
    }

    /// <summary>
    /// Sets the draft and takes its fingerprint in one step, so a freshly opened form counts as
    /// unchanged. A draft assigned without going through Edit would be compared against the
    /// fingerprint of an earlier draft.
    /// </summary>
    private void Edit(MeetingDraft d) { _d = d; _openedAs = EvtaRel.UI.Services.Editors.FormFingerprint.Of(d); }

    /// <summary>
    /// Counts all items and, separately, those with a DecisionRef, and picks singular or plural for
    /// each. For example, 3 items with one numbered decision give "day · 3 items · 1 decision ·
    /// Board only". A new meeting shows "Board only" alone.
    /// </summary>
    private string MetaLine => _meeting is { } m
        ? $"{GovIndex.Day(m.Date)} · {m.Items.Count} {(m.Items.Count == 1 ? "item" : "items")} · {m.Items.Count(i => i.DecisionRef != null)} {(m.Items.Count(i => i.DecisionRef != null) == 1 ? "decision" : "decisions")} · Board only"
        : "Board only";

    /// <summary>Only the Board can sit as its chair, so limit the picker to it while any position
    /// sits there. With none flagged, anyone can – a setup that tags no position stays usable.</summary>
    private IEnumerable<GovPersonDto> Chairs =>
        Index.Directors.Any() ? Index.Directors : Index.Current;

    // ──── Rendering ──────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literals spread in ranges across the helper methods. Blazor's diff
        // matches frames between renders by them, so new elements should take numbers not yet used
        // rather than renumber existing ones.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gvm");
        RenderHead(builder);
        // Confirmed and Draft are different statuses, so at most one of the banner and the
        // approval panel renders, and neither renders while editing.
        if (_meeting is { Status: GovMeetingStatus.Confirmed } done && !_editing) RenderConfirmed(builder, done);
        if (_meeting is { Status: GovMeetingStatus.Draft } draft && !_editing) RenderApproval(builder, draft);
        // With no stored meeting and no editing, for example a viewer without change rights on a
        // new-meeting id, nothing below the head renders.
        if (!_editing && _meeting is { } shown) RenderMinutes(builder, shown);
        else if (_editing) RenderEditor(builder);
        builder.CloseElement();
    }

    /// <summary>
    /// Title, status chip, summary line, record id and the head's action buttons. With no stored
    /// meeting, the title reads "New meeting" and the chip reads "Draft".
    /// </summary>
    private void RenderHead(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "gvm-head");

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "gvm-ib");
        builder.AddAttribute(7, "title", "Back to meetings");
        builder.AddAttribute(8, "aria-label", "Back to meetings");
        // ClickAsync wraps Back so the component re-renders after the parent's callback completes.
        builder.AddAttribute(9, "onclick", ClickAsync(Back));
        builder.AddMarkupContent(10, "←");
        builder.CloseElement();

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "gvm-titles");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "gvm-title-row");
        builder.OpenElement(16, "h2");
        builder.AddAttribute(17, "class", "gvm-title");
        // GovIndex.Title is only reached when _meeting is not null.
        builder.AddContent(18, _meeting is null ? "New meeting" : GovIndex.Title(_meeting));
        builder.CloseElement();
        builder.OpenComponent<DsChip>(20);
        // The chip shows the status enum's name as it stands; the tone is "neutral" only for
        // Confirmed and "warn" for every other case, including a new meeting.
        builder.AddComponentParameter(21, "Label", _meeting?.Status.ToString() ?? "Draft");
        builder.AddComponentParameter(22, "Tone", _meeting?.Status == GovMeetingStatus.Confirmed ? "neutral" : "warn");
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "gv-k");
        builder.AddContent(26, MetaLine);
        builder.CloseElement();
        builder.OpenComponent<DsRecordId>(28);
        builder.AddComponentParameter(29, "Kind", "Board meeting");
        // Null for a new meeting, which has no id until its first save.
        builder.AddComponentParameter(30, "Id", _meeting?.Id);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "gvm-acts");
        // The pattern variable meeting is captured by the lambda, so the export uses the id of the
        // meeting that was rendered, not whatever _meeting holds at click time.
        if (_meeting is { } meeting && !_editing)
        {
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "type", "button");
            builder.AddAttribute(36, "class", "gv-btn");
            builder.AddAttribute(37, "onclick", ClickAsync(() => OnExport.InvokeAsync(meeting.Id)));
            builder.AddContent(38, "Export board pack");
            builder.CloseElement();
        }
        // Confirmed minutes never get an edit button here; only Draft minutes, while viewing, for
        // a viewer with CanBoardChange.
        if (_meeting is { Status: GovMeetingStatus.Draft } && !_editing && Index.Viewer.CanBoardChange)
        {
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "type", "button");
            builder.AddAttribute(41, "class", "gv-btn");
            builder.AddAttribute(42, "data-t", "accent");
            // StartEdit is synchronous, so Click is used; it rebuilds the draft from the stored
            // meeting each time it runs.
            builder.AddAttribute(43, "onclick", Click(StartEdit));
            builder.AddContent(44, "Edit draft");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Banner for locked minutes. The approving meeting is found through ApprovedAtId; if Index
    /// lacks that meeting, the text falls back to "No longer editable." alone, but the button still
    /// appears as long as the id is set.
    /// </summary>
    private void RenderConfirmed(RenderTreeBuilder builder, GovMeetingDto done)
    {
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "gvm-lock");
        builder.OpenElement(47, "span");
        builder.AddAttribute(48, "class", "gvm-lockt");
        builder.AddMarkupContent(49, "<b class=\"gv-v\">Confirmed as a true and correct record</b>");
        builder.OpenElement(50, "span");
        builder.AddAttribute(51, "class", "gv-k");
        // Index.Meeting accepts the nullable ApprovedAtId, so a missing id gives null here instead
        // of an exception.
        var approvedAt = Index.Meeting(done.ApprovedAtId);
        builder.AddContent(52, approvedAt is { } h
            ? $"At the {GovIndex.Title(h)}, {GovIndex.Day(h.Date)}. No longer editable."
            : "No longer editable.");
        builder.CloseElement();
        builder.CloseElement();
        if (done.ApprovedAtId is int at)
        {
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "type", "button");
            builder.AddAttribute(55, "class", "gv-btn");
            // at is the pattern-bound copy of ApprovedAtId, so the lambda holds a plain int.
            builder.AddAttribute(56, "onclick", ClickAsync(() => Show(at)));
            builder.AddContent(57, "Open that meeting");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// ConfirmerOf picks the later meeting that would approve this draft; null means there is none
    /// yet. The panel then walks through three states: no confirmer (offer to record the next
    /// meeting), not confirming (Approve minutes), and confirming (Cancel or Approve and lock).
    /// </summary>
    private void RenderApproval(RenderTreeBuilder builder, GovMeetingDto draft)
    {
        var at = Index.ConfirmerOf(draft);
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "gvm-lock");
        builder.AddAttribute(60, "role", "group");
        builder.AddAttribute(61, "aria-label", "Approving these minutes");
        builder.OpenElement(62, "span");
        builder.AddAttribute(63, "class", "gvm-lockt");
        builder.OpenElement(64, "b");
        builder.AddAttribute(65, "class", "gv-v");
        // The heading text follows _confirming, so the same panel reads as a status line or as a
        // question.
        builder.AddContent(66, _confirming ? "Approve these minutes?" : "Draft minutes, not yet approved");
        builder.CloseElement();
        builder.OpenElement(68, "span");
        builder.AddAttribute(69, "class", "gv-k");
        // ApprovalLine also reads _confirming, so the explanatory line changes together with the
        // heading.
        builder.AddContent(70, ApprovalLine(at));
        builder.CloseElement();
        builder.CloseElement();

        // Viewers without CanBoardChange see the status text and any problem, but no buttons.
        if (Index.Viewer.CanBoardChange)
        {
            if (at is null)
            {
                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "type", "button");
                builder.AddAttribute(73, "class", "gv-btn");
                // Recording the next meeting is left to the parent through OnNew; this component
                // does not open a new draft by itself.
                builder.AddAttribute(74, "onclick", ClickAsync(() => OnNew.InvokeAsync()));
                builder.AddContent(75, "Record the next meeting");
                builder.CloseElement();
            }
            else if (!_confirming)
            {
                builder.OpenElement(76, "button");
                builder.AddAttribute(77, "type", "button");
                builder.AddAttribute(78, "class", "gv-btn");
                builder.AddAttribute(79, "data-t", "accent");
                // Only flips the flag; nothing is sent until "Approve and lock".
                builder.AddAttribute(80, "onclick", Click(() => _confirming = true));
                builder.AddContent(81, "Approve minutes");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(82, "button");
                builder.AddAttribute(83, "type", "button");
                builder.AddAttribute(84, "class", "gv-btn");
                builder.AddAttribute(85, "onclick", Click(() => _confirming = false));
                builder.AddContent(86, "Cancel");
                builder.CloseElement();
                builder.OpenElement(88, "button");
                builder.AddAttribute(89, "type", "button");
                builder.AddAttribute(90, "class", "gv-btn");
                builder.AddAttribute(91, "data-t", "fill");
                // Disabled while ConfirmAsync is in flight; ConfirmAsync also returns early on
                // _busy, in case a click arrives before the disabled state renders.
                builder.AddAttribute(92, "disabled", _busy);
                // at cannot be null in this branch, because the null case was handled first; both
                // meetings are captured for ConfirmAsync.
                builder.AddAttribute(93, "onclick", ClickAsync(() => ConfirmAsync(draft, at)));
                builder.AddContent(94, "Approve and lock");
                builder.CloseElement();
            }
        }
        // Rendered whether or not the viewer may change, so a failed confirm or file open stays
        // visible here.
        if (_problem is { } problem)
        {
            builder.OpenElement(95, "span");
            builder.AddAttribute(96, "class", "dbad");
            builder.AddAttribute(97, "role", "alert");
            builder.AddContent(98, problem);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Read-only minutes: items and general business in the main column; attendance, conflicts,
    /// previous minutes, matters arising and policies for approval in the aside.
    /// </summary>
    private void RenderMinutes(RenderTreeBuilder builder, GovMeetingDto c)
    {
        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "gvm-body");

        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "gvm-main");
        // An empty item list shows a placeholder card; the loop below then adds nothing.
        if (c.Items.Count == 0)
            builder.AddMarkupContent(103, "<div class=\"gvm-card\"><span class=\"gv-k\">No items recorded.</span></div>");
        foreach (var it in c.Items)
        {
            // Actions are looked up by item number, not carried on the item DTO.
            var actions = Index.ActionsOf(c, it.Number);
            builder.OpenElement(104, "article");
            builder.AddAttribute(105, "class", "gvm-card");
            builder.OpenComponent<DsCardHead>(106);
            builder.AddComponentParameter(107, "Title", it.Topic);
            builder.AddComponentParameter(108, "Level", 3);
            builder.AddComponentParameter(109, "WrapTitle", true);
            // The fragment captures it; a foreach variable is fresh on each pass, so each item's
            // lead shows its own number.
            builder.AddComponentParameter(110, "Lead", (RenderFragment)(lead =>
            {
                lead.OpenElement(111, "span");
                lead.AddAttribute(112, "class", "gvm-in");
                lead.AddContent(113, it.Number);
                lead.CloseElement();
            }));
            builder.CloseComponent();

            // Empty or null discussion omits the block entirely instead of showing an empty
            // heading.
            if (!string.IsNullOrEmpty(it.Discussion))
            {
                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "class", "gvm-blk");
                builder.AddMarkupContent(116, "<span class=\"gvm-sh\">Discussion</span>");
                builder.OpenElement(117, "p");
                builder.AddAttribute(118, "class", "gvm-p");
                builder.AddContent(119, it.Discussion);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The decision block depends on DecisionRef, not on the text, so decision text without
            // a reference does not show here.
            if (it.DecisionRef is { } decisionRef)
            {
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "gvm-blk");
                builder.AddMarkupContent(122, "<span class=\"gvm-sh\">Decision</span>");
                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "class", "gvm-dec");
                builder.OpenElement(125, "span");
                builder.AddAttribute(126, "class", "gvm-mono");
                builder.AddContent(127, decisionRef);
                builder.CloseElement();
                builder.OpenElement(128, "span");
                builder.AddAttribute(129, "class", "gvm-p");
                builder.AddContent(130, it.DecisionText);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Each action row is a RenderFragment from ActionRow, added at one sequence number
            // inside the loop.
            if (actions.Count > 0)
            {
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "gvm-blk");
                builder.AddMarkupContent(133, "<span class=\"gvm-sh\">Actions</span>");
                foreach (var a in actions) builder.AddContent(134, ActionRow(a));
                builder.CloseElement();
            }

            if (it.Links.Count > 0)
            {
                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "gvm-blk");
                builder.AddMarkupContent(137, "<span class=\"gvm-sh\">Records</span>");
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "gvm-chips");
                foreach (var link in it.Links)
                {
                    // LinkLabel returns a short label and a name for the chip; clicking goes
                    // through OpenLink, which jumps only for the registers it knows.
                    var (label, name) = Index.LinkLabel(link);
                    builder.OpenElement(140, "button");
                    builder.AddAttribute(141, "type", "button");
                    builder.AddAttribute(142, "class", "gvm-lchip");
                    builder.AddAttribute(143, "onclick", ClickAsync(() => OpenLink(link)));
                    builder.OpenElement(144, "b");
                    builder.AddContent(145, label);
                    builder.CloseElement();
                    builder.OpenElement(146, "span");
                    builder.AddContent(147, name);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Files of an item open through OpenFileAsync by id; nothing is fetched until a chip
            // is clicked.
            if (it.Files.Count > 0)
            {
                builder.OpenElement(148, "div");
                builder.AddAttribute(149, "class", "gvm-blk");
                builder.AddMarkupContent(150, "<span class=\"gvm-sh\">Confidential supporting information</span>");
                builder.OpenElement(151, "div");
                builder.AddAttribute(152, "class", "gvm-chips");
                foreach (var file in it.Files)
                {
                    // The file id is copied to a local before the lambda, so the handler holds the
                    // int rather than the DTO.
                    var id = file.Id;
                    builder.OpenElement(153, "button");
                    builder.AddAttribute(154, "type", "button");
                    builder.AddAttribute(155, "class", "gvm-lchip");
                    builder.AddAttribute(156, "onclick", ClickAsync(() => OpenFileAsync(id)));
                    builder.OpenElement(157, "span");
                    builder.AddContent(158, file.FileName);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // General business appears as its own card only when it has text.
        if (!string.IsNullOrEmpty(c.GeneralBusiness))
        {
            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "gvm-card");
            builder.AddMarkupContent(161, "<span class=\"gvm-sh\">General business</span>");
            builder.OpenElement(162, "p");
            builder.AddAttribute(163, "class", "gvm-p");
            builder.AddContent(164, c.GeneralBusiness);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Facts column; each fact uses Names or Index.Name, so an empty list shows "None".
        builder.OpenElement(166, "aside");
        builder.AddAttribute(167, "class", "gvm-aside");

        builder.OpenElement(168, "div");
        builder.AddAttribute(169, "class", "gvm-card");
        builder.OpenElement(170, "div");
        builder.AddAttribute(171, "class", "gvm-fact");
        builder.AddMarkupContent(172, "<span class=\"gv-k\">Chair</span>");
        builder.OpenElement(173, "span");
        builder.AddAttribute(174, "class", "gv-v");
        builder.AddContent(175, Index.Name(c.ChairId));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(177, "div");
        builder.AddAttribute(178, "class", "gvm-fact");
        builder.AddMarkupContent(179, "<span class=\"gv-k\">Present</span>");
        builder.OpenElement(180, "span");
        builder.AddAttribute(181, "class", "gv-v");
        builder.AddContent(182, Names(c.Present));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "gvm-fact");
        builder.AddMarkupContent(186, "<span class=\"gv-k\">Also attending</span>");
        builder.OpenElement(187, "span");
        builder.AddAttribute(188, "class", "gv-v");
        builder.AddContent(189, Names(c.Attending));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(191, "div");
        builder.AddAttribute(192, "class", "gvm-fact");
        builder.AddMarkupContent(193, "<span class=\"gv-k\">Apologies</span>");
        builder.OpenElement(194, "span");
        builder.AddAttribute(195, "class", "gv-v");
        // Blazor omits an attribute whose value is null, so data-none is present only when there
        // are no apologies, and styling can key off it.
        builder.AddAttribute(196, "data-none", c.Apologies.Count == 0 ? "1" : null);
        builder.AddContent(197, Names(c.Apologies));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(199, "div");
        builder.AddAttribute(200, "class", "gvm-card");
        builder.AddMarkupContent(201, "<span class=\"gvm-sh\">Conflicts declared</span>");
        // "None declared" when the list is empty; the loop then adds nothing.
        if (c.Conflicts.Count == 0)
            builder.AddMarkupContent(202, "<span class=\"gv-v\">None declared</span>");
        foreach (var conflict in c.Conflicts)
        {
            // The interest is looked up in the register; if it is missing, interest is null, a
            // null person id goes to Index.Name and the description renders empty.
            var interest = Index.Interest(conflict.InterestId);
            var iid = conflict.InterestId;
            builder.OpenElement(203, "button");
            builder.AddAttribute(204, "type", "button");
            builder.AddAttribute(205, "class", "gvm-arow gvm-arow1");
            // Each conflict jumps to the interest itself, by InterestId, not to the person.
            builder.AddAttribute(206, "onclick", ClickAsync(() => OnTarget.InvokeAsync(new GovTarget("interest", iid))));
            builder.OpenElement(207, "span");
            builder.AddAttribute(208, "class", "gvm-arowt");
            builder.OpenElement(209, "span");
            builder.AddAttribute(210, "class", "gv-v");
            builder.AddContent(211, Index.Name(interest?.PersonId));
            builder.AddMarkupContent(212, " · item ");
            builder.AddContent(213, conflict.ItemNumber);
            builder.CloseElement();
            builder.OpenElement(214, "span");
            builder.AddAttribute(215, "class", "gv-k");
            builder.AddContent(216, interest?.What);
            builder.CloseElement();
            builder.OpenElement(217, "span");
            builder.AddAttribute(218, "class", "gv-k");
            builder.AddContent(219, conflict.Managed);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Shown only when this meeting confirms another and Index still holds that meeting; an id
        // without a meeting in Index shows nothing.
        if (c.ConfirmsId is int confirmsId && Index.Meeting(confirmsId) is { } prev)
        {
            builder.OpenElement(220, "div");
            builder.AddAttribute(221, "class", "gvm-card");
            builder.AddMarkupContent(222, "<span class=\"gvm-sh\">Previous minutes</span>");
            builder.OpenElement(223, "button");
            builder.AddAttribute(224, "type", "button");
            builder.AddAttribute(225, "class", "gvm-arow gvm-arow1");
            builder.AddAttribute(226, "onclick", ClickAsync(() => Show(prev.Id)));
            builder.OpenElement(227, "span");
            builder.AddAttribute(228, "class", "gvm-arowt");
            builder.OpenElement(229, "span");
            builder.AddAttribute(230, "class", "gv-v");
            builder.AddContent(231, Index.MeetingName(prev.Id));
            builder.CloseElement();
            builder.AddMarkupContent(232, "<span class=\"gv-k\">Confirmed as a true and correct record</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(233, "div");
        builder.AddAttribute(234, "class", "gvm-card");
        builder.AddMarkupContent(235, "<span class=\"gvm-sh\">Matters arising</span>");
        // MattersArising decides which actions count as arising for this meeting; an empty result
        // shows "None open".
        var arising = Index.MattersArising(c);
        if (arising.Count == 0)
            builder.AddMarkupContent(236, "<span class=\"gv-v\">None open</span>");
        foreach (var a in arising) builder.AddContent(237, ActionRow(a));
        builder.CloseElement();

        // Null and empty are both treated as "no policies", so the card is omitted in either case.
        var forApproval = Index.ForApprovalAt(c.Id);
        if (forApproval != null && forApproval.Count > 0)
        {
            builder.OpenElement(238, "div");
            builder.AddAttribute(239, "class", "gvm-card");
            builder.AddMarkupContent(240, "<span class=\"gvm-sh\">Policies for approval</span>");
            foreach (var doc in forApproval)
            {
                var did = doc.Id;
                builder.OpenElement(241, "button");
                builder.AddAttribute(242, "type", "button");
                builder.AddAttribute(243, "class", "gvm-arow gvm-arow1");
                builder.AddAttribute(244, "onclick", ClickAsync(() => OnTarget.InvokeAsync(new GovTarget("document", did))));
                builder.OpenElement(245, "span");
                builder.AddAttribute(246, "class", "gvm-arowt");
                builder.OpenElement(247, "span");
                builder.AddAttribute(248, "class", "gv-v");
                builder.AddContent(249, doc.Title);
                builder.CloseElement();
                builder.OpenElement(251, "span");
                builder.AddAttribute(252, "class", "gv-k");
                builder.AddContent(253, "Draft of ");
                // VersionName takes the draft's number, and its result is lowercased to fit after
                // "Draft of".
                builder.AddContent(254, GovernanceRules.VersionName(doc.Draft.Number).ToLowerInvariant());
                builder.AddMarkupContent(255, " · open it to read the changes");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Editor form bound to _d. Items are numbered by their position in _d.Items, so removing one
    /// renumbers those after it on screen; conflicts keep the item number they were given and are
    /// not adjusted.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder)
    {
        builder.OpenElement(256, "div");
        builder.AddAttribute(257, "class", "gvm-body");

        builder.OpenElement(258, "div");
        builder.AddAttribute(259, "class", "gvm-main");
        for (var index = 0; index < _d.Items.Count; index++)
        {
            var it = _d.Items[index];
            // Display number only, one-based; items are saved in list order with no number of
            // their own.
            var number = index + 1;
            builder.OpenElement(260, "article");
            builder.AddAttribute(261, "class", "gvm-card");
            builder.AddAttribute(262, "aria-label", $"Item {number}");

            builder.OpenComponent<DsCardHead>(263);
            builder.AddComponentParameter(264, "Lead", (RenderFragment)(lead =>
            {
                lead.OpenElement(265, "span");
                lead.AddAttribute(266, "class", "gvm-in");
                lead.AddContent(267, number);
                lead.CloseElement();
            }));
            builder.AddComponentParameter(268, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenElement(269, "input");
                title.AddAttribute(270, "class", "gvm-inp gvm-topic");
                title.AddAttribute(271, "placeholder", "Item or topic");
                title.AddAttribute(272, "aria-label", $"Item {number}, topic");
                // Same value and onchange pairing that @bind uses; Bind writes the new text into
                // the item draft, and SetUpdatesAttributeName keeps the browser's value in step.
                title.AddAttribute(273, "value", BindConverter.FormatValue(it.Topic));
                title.AddAttribute(274, "onchange", Bind(v => it.Topic = v, it.Topic));
                title.SetUpdatesAttributeName("value");
                title.CloseElement();
            }));
            builder.AddComponentParameter(275, "Actions", (RenderFragment)(acts =>
            {
                acts.OpenElement(276, "button");
                acts.AddAttribute(277, "type", "button");
                acts.AddAttribute(278, "class", "gv-btn");
                acts.AddAttribute(279, "title", "Remove this item");
                // Removes by reference, so an item with the same topic as another is unaffected.
                acts.AddAttribute(280, "onclick", Click(() => _d.Items.Remove(it)));
                acts.AddContent(281, "Remove");
                acts.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(283, "label");
            builder.AddAttribute(284, "class", "gvm-ef gvm-blk");
            builder.AddMarkupContent(285, "<span>Discussion / key points</span>");
            builder.OpenElement(286, "textarea");
            builder.AddAttribute(287, "class", "gvm-inp gvm-ta");
            builder.AddAttribute(288, "aria-label", $"Item {number}, discussion");
            builder.AddAttribute(289, "value", BindConverter.FormatValue(it.Discussion));
            // Writes on change, not on every keystroke, so the draft and the fingerprint only move
            // when the field loses focus.
            builder.AddAttribute(290, "onchange", Bind(v => it.Discussion = v, it.Discussion));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<DsGrammar>(292);
            builder.AddComponentParameter(293, "Value", it.Discussion);
            builder.AddComponentParameter(294, "Label", $"Item {number}, discussion");
            builder.CloseComponent();

            builder.OpenElement(296, "label");
            builder.AddAttribute(297, "class", "gvm-ef gvm-blk");
            builder.OpenElement(298, "span");
            builder.AddContent(299, "Decision / resolution ");
            builder.OpenElement(300, "span");
            builder.AddAttribute(301, "class", "gv-k");
            // Decision numbers come from the save; until then the label says so.
            builder.AddContent(302, it.DecisionRef ?? "numbered when saved");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(304, "textarea");
            builder.AddAttribute(305, "class", "gvm-inp gvm-ta gvm-ta-s");
            builder.AddAttribute(306, "aria-label", $"Item {number}, decision");
            builder.AddAttribute(307, "value", BindConverter.FormatValue(it.Decision));
            builder.AddAttribute(308, "onchange", Bind(v => it.Decision = v, it.Decision));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<DsGrammar>(310);
            builder.AddComponentParameter(311, "Value", it.Decision);
            builder.AddComponentParameter(312, "Label", $"Item {number}, decision");
            builder.CloseComponent();

            builder.OpenElement(314, "div");
            builder.AddAttribute(315, "class", "gvm-blk");
            builder.AddMarkupContent(316, "<span class=\"gvm-sh\">Actions</span>");
            foreach (var act in it.Actions)
            {
                builder.OpenElement(317, "div");
                builder.AddAttribute(318, "class", "gvm-g3");
                builder.OpenElement(319, "input");
                builder.AddAttribute(320, "class", "gvm-inp");
                builder.AddAttribute(321, "aria-label", "Action");
                // Existing actions show their reference as the placeholder; new ones show
                // "Action".
                builder.AddAttribute(322, "placeholder", act.Ref ?? "Action");
                builder.AddAttribute(323, "value", BindConverter.FormatValue(act.What));
                builder.AddAttribute(324, "onchange", Bind(v => act.What = v, act.What));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.OpenComponent<GovOwnersPick>(326);
                builder.AddComponentParameter(327, "Index", Index);
                builder.AddComponentParameter(328, "Label", "Responsible");
                // The owner picker receives the action's OwnerIds list itself; SaveAsync reads
                // that list when building the request.
                builder.AddComponentParameter(329, "Ids", act.OwnerIds);
                builder.AddComponentParameter(330, "Compact", true);
                builder.AddComponentParameter(331, "SelectClass", "gvm-inp");
                builder.CloseComponent();
                builder.OpenElement(333, "span");
                builder.AddAttribute(334, "class", "gvm-row");
                builder.OpenComponent<DsDateField<string>>(335);
                builder.AddComponentParameter(336, "Class", "gvm-inp");
                builder.AddComponentParameter(337, "aria-label", "Due");
                builder.AddComponentParameter(338, "Value", Iso(act.Due));
                // Date parses the ISO text; anything it cannot read sets Due to null.
                builder.AddComponentParameter(339, "OnChange", Change(e => act.Due = Date(e)));
                builder.CloseComponent();
                // Only actions not yet saved, with a null Id, can be removed here; saved actions
                // have no remove button in this form.
                if (act.Id is null)
                {
                    builder.OpenElement(340, "button");
                    builder.AddAttribute(341, "type", "button");
                    builder.AddAttribute(342, "class", "gvm-x");
                    builder.AddAttribute(343, "aria-label", "Remove this action");
                    builder.AddAttribute(344, "title", "Remove");
                    builder.AddAttribute(345, "onclick", Click(() => it.Actions.Remove(act)));
                    builder.AddMarkupContent(346, "✕");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(347, "button");
            builder.AddAttribute(348, "type", "button");
            builder.AddAttribute(349, "class", "gvm-add");
            // New actions start empty with no id; their reference is assigned by the save.
            builder.AddAttribute(350, "onclick", Click(() => it.Actions.Add(new ActionDraft())));
            builder.AddContent(351, "+ Add an action");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(353, "div");
            builder.AddAttribute(354, "class", "gvm-blk");
            builder.AddMarkupContent(355, "<span class=\"gvm-sh\">Records</span>");
            builder.OpenElement(356, "div");
            builder.AddAttribute(357, "class", "gvm-chips");
            // Enumerates a copy of the links; the chip's handler removes from it.Links itself, and
            // the change shows on the next render.
            foreach (var link in it.Links.ToList())
            {
                var (label, name) = Index.LinkLabel(link);
                builder.OpenElement(358, "span");
                builder.AddAttribute(359, "class", "gvm-lchip gvm-lchip-e");
                builder.OpenElement(360, "b");
                builder.AddContent(361, label);
                builder.CloseElement();
                builder.OpenElement(362, "span");
                builder.AddContent(363, name);
                builder.CloseElement();
                builder.OpenElement(364, "button");
                builder.AddAttribute(365, "type", "button");
                builder.AddAttribute(366, "class", "gvm-x");
                builder.AddAttribute(367, "aria-label", "Unlink " + name);
                builder.AddAttribute(368, "onclick", Click(() => it.Links.Remove(link)));
                builder.AddMarkupContent(369, "✕");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(371, "select");
            builder.AddAttribute(372, "class", "gvm-inp gvm-linkpick");
            builder.AddAttribute(373, "aria-label", "Link a record");
            // The value stays "" so the select returns to its placeholder after each pick, ready
            // for the next link.
            builder.AddAttribute(374, "value", "");
            // AddLink parses the picked value and adds one link to this item.
            builder.AddAttribute(375, "onchange", Change(e => AddLink(it, e)));
            builder.OpenElement(376, "option");
            builder.AddAttribute(377, "value");
            builder.AddContent(378, "+ Link a risk, plan action, policy or requirement");
            builder.CloseElement();
            // Excludes records already linked to this item, matched by register and record id, so
            // the same record cannot be picked twice for one item.
            foreach (var option in Index.Linkable().Where(x => !it.Links.Any(l => l.Register == x.Item1.Register && l.RecordId == x.Item1.RecordId)))
            {
                builder.OpenElement(379, "option");
                // Value is the register's numeric value, a colon, then the record id; for example,
                // a register with value 2 and record 17 gives "2:17", which AddLink splits apart
                // again.
                builder.AddAttribute(380, "value", ((int)option.Item1.Register).ToString() + ":" + option.Item1.RecordId.ToString());
                builder.AddContent(381, option.Item2);
                builder.AddMarkupContent(382, " · ");
                builder.AddContent(383, option.Item3);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(385, "div");
            builder.AddAttribute(386, "class", "gvm-blk");
            builder.AddMarkupContent(387, "<span class=\"gvm-sh\">Confidential supporting information</span>");
            builder.OpenElement(388, "div");
            builder.AddAttribute(389, "class", "gvm-chips");
            // Enumerates a copy, as with the links; removing a chip only drops the file from the
            // draft item.
            foreach (var fl in it.Files.ToList())
            {
                builder.OpenElement(390, "span");
                builder.AddAttribute(391, "class", "gvm-lchip gvm-lchip-e");
                builder.OpenElement(392, "span");
                builder.AddContent(393, fl.FileName);
                builder.CloseElement();
                builder.OpenElement(394, "button");
                builder.AddAttribute(395, "type", "button");
                builder.AddAttribute(396, "class", "gvm-x");
                builder.AddAttribute(397, "aria-label", "Remove " + fl.FileName);
                builder.AddAttribute(398, "onclick", Click(() => it.Files.Remove(fl)));
                builder.AddMarkupContent(399, "✕");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(400, "label");
            builder.AddAttribute(401, "class", "gv-btn gv-choose");
            // The label text changes during an upload, and the input inside it is disabled.
            builder.AddContent(402, _uploading ? "Adding the file…" : "Attach a Board-only file");
            builder.OpenComponent<InputFile>(403);
            // The lambda passes this item's draft, so the uploaded file lands on the item whose
            // input was used.
            builder.AddComponentParameter(404, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, e => UploadAsync(e, it)));
            builder.AddComponentParameter(405, "disabled", _uploading);
            builder.AddComponentParameter(406, "aria-label", $"Attach a Board-only file to item {number}");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(407, "button");
        builder.AddAttribute(408, "type", "button");
        builder.AddAttribute(409, "class", "gv-btn gvm-additem");
        // New items start empty; their number is their new position at the end of the list.
        builder.AddAttribute(410, "onclick", Click(() => _d.Items.Add(new ItemDraft())));
        builder.AddContent(411, "+ Add discussion item");
        builder.CloseElement();

        builder.OpenElement(413, "div");
        builder.AddAttribute(414, "class", "gvm-card");
        builder.OpenElement(415, "label");
        builder.AddAttribute(416, "class", "gvm-ef");
        builder.AddMarkupContent(417, "<span>General business</span>");
        builder.OpenElement(418, "textarea");
        builder.AddAttribute(419, "class", "gvm-inp gvm-ta");
        // General business has no per-item structure; it is sent as one string.
        builder.AddAttribute(420, "value", BindConverter.FormatValue(_d.General));
        builder.AddAttribute(421, "onchange", Bind(v => _d.General = v, _d.General));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<DsGrammar>(422);
        builder.AddComponentParameter(423, "Value", _d.General);
        builder.AddComponentParameter(424, "Label", "General business");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(426, "aside");
        builder.AddAttribute(427, "class", "gvm-aside");

        builder.OpenElement(428, "div");
        builder.AddAttribute(429, "class", "gvm-card");

        builder.OpenElement(430, "label");
        builder.AddAttribute(431, "class", "gvm-ef");
        builder.AddMarkupContent(432, "<span>Meeting type</span>");
        builder.OpenElement(433, "select");
        builder.AddAttribute(434, "class", "gvm-inp");
        // Option values 1, 2 and 3 are compared against the enum's numeric value; the select shows
        // whichever option matches _d.Type.
        builder.AddAttribute(435, "value", (int)_d.Type);
        // A value that does not parse falls back to Quarterly; otherwise the number is cast
        // through byte to GovMeetingType.
        builder.AddAttribute(436, "onchange", Change(e =>
            _d.Type = int.TryParse(e.Value?.ToString(), out var type) ? (GovMeetingType)(byte)type : GovMeetingType.Quarterly));
        builder.OpenElement(437, "option");
        builder.AddAttribute(438, "value", "1");
        builder.AddContent(439, "Quarterly Board Meeting");
        builder.CloseElement();
        builder.OpenElement(440, "option");
        builder.AddAttribute(441, "value", "2");
        builder.AddContent(442, "Special Board Meeting");
        builder.CloseElement();
        builder.OpenElement(443, "option");
        builder.AddAttribute(444, "value", "3");
        builder.AddContent(445, "Annual Shareholders' Meeting");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(447, "label");
        builder.AddAttribute(448, "class", "gvm-ef");
        builder.AddMarkupContent(449, "<span>Date</span>");
        builder.OpenComponent<DsDateField<string>>(450);
        builder.AddComponentParameter(451, "Class", "gvm-inp");
        builder.AddComponentParameter(452, "Value", Iso(_d.Date));
        // SetDate goes through Date, so an empty or unreadable value leaves _d.Date null, and
        // SaveAsync then sends default(DateTime).
        builder.AddComponentParameter(453, "OnChange", Change(SetDate));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(455, "label");
        builder.AddAttribute(456, "class", "gvm-ef");
        builder.AddMarkupContent(457, "<span>Chair</span>");
        builder.OpenElement(458, "select");
        builder.AddAttribute(459, "class", "gvm-inp");
        // Formatted with the invariant culture so it matches the option values; no chair gives "",
        // which selects the "Pick the chair" option.
        builder.AddAttribute(460, "value", _d.ChairId?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "");
        builder.AddAttribute(461, "onchange", Change(e =>
            _d.ChairId = int.TryParse(e.Value?.ToString(), out var chair) ? chair : null));
        builder.OpenElement(462, "option");
        builder.AddAttribute(463, "value");
        builder.AddContent(464, "Pick the chair");
        builder.CloseElement();
        foreach (var person in Chairs)
        {
            builder.OpenElement(465, "option");
            builder.AddAttribute(466, "value", person.Id);
            builder.AddContent(467, person.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(469, "fieldset");
        builder.AddAttribute(470, "class", "gvm-ef gvm-fs");
        builder.AddMarkupContent(471, "<legend>Directors</legend>");
        // Each director gets a three-way select backed by _d.Present and _d.Apologies, through
        // AttendanceOf and SetAttendance.
        foreach (var director in Index.Directors)
        {
            var id = director.Id;
            builder.OpenElement(472, "span");
            builder.AddAttribute(473, "class", "gvm-att");
            builder.OpenElement(474, "span");
            builder.AddAttribute(475, "class", "gvm-att-n");
            builder.AddContent(476, director.Name);
            builder.CloseElement();
            builder.OpenElement(478, "select");
            builder.AddAttribute(479, "class", "gvm-inp gvm-att-s");
            builder.AddAttribute(480, "aria-label", director.Name + " at this meeting");
            // id is a local copied per director, so each select reads and writes its own
            // director's attendance.
            builder.AddAttribute(481, "value", AttendanceOf(id));
            builder.AddAttribute(482, "onchange", Change(e => SetAttendance(id, e)));
            builder.OpenElement(483, "option");
            builder.AddAttribute(484, "value", "present");
            builder.AddContent(485, "Present");
            builder.CloseElement();
            builder.OpenElement(486, "option");
            builder.AddAttribute(487, "value", "apology");
            builder.AddContent(488, "Apology");
            builder.CloseElement();
            builder.OpenElement(489, "option");
            builder.AddAttribute(490, "value");
            builder.AddContent(491, "Not recorded");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // With no directors, the fieldset shows a hint instead, and the chair list falls back to
        // everyone current through Chairs.
        if (!Index.Directors.Any())
            builder.AddMarkupContent(492, "<span class=\"dhint\">No position sits on the Board. Switch on Sits on the Board for the directors' position in Admin › Positions to record them here.</span>");
        builder.CloseElement();

        builder.OpenElement(494, "div");
        builder.AddAttribute(495, "class", "gvm-ef");
        builder.AddMarkupContent(496, "<span>Also attending</span>");
        builder.OpenElement(497, "div");
        builder.AddAttribute(498, "class", "gvm-chips");
        // Enumerates a copy of Attending, so a chip's remove handler changes the real list.
        foreach (var p in _d.Attending.ToList())
        {
            builder.OpenElement(499, "span");
            builder.AddAttribute(500, "class", "gvm-lchip gvm-lchip-e");
            builder.OpenElement(501, "span");
            builder.AddContent(502, Index.Name(p));
            builder.CloseElement();
            builder.OpenElement(503, "button");
            builder.AddAttribute(504, "type", "button");
            builder.AddAttribute(505, "class", "gvm-x");
            builder.AddAttribute(506, "aria-label", "Remove " + Index.Name(p));
            builder.AddAttribute(507, "onclick", Click(() => _d.Attending.Remove(p)));
            builder.AddMarkupContent(508, "✕");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(510, "select");
        builder.AddAttribute(511, "class", "gvm-inp");
        builder.AddAttribute(512, "aria-label", "Add someone attending");
        builder.AddAttribute(513, "value", "");
        builder.AddAttribute(514, "onchange", Change(AddAttending));
        builder.OpenElement(515, "option");
        builder.AddAttribute(516, "value");
        builder.AddContent(517, "+ Add someone");
        builder.CloseElement();
        // Offers only current people who are not directors and not already attending; directors
        // are handled by the fieldset above.
        foreach (var person in Index.Current.Where(p => !p.Director && !_d.Attending.Contains(p.Id)))
        {
            builder.OpenElement(518, "option");
            builder.AddAttribute(519, "value", person.Id);
            builder.AddContent(520, person.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(522, "div");
        builder.AddAttribute(523, "class", "gvm-card");
        builder.AddMarkupContent(524, "<span class=\"gvm-sh\">Conflicts declared</span>");
        // Each conflict row edits a ConflictDraft in place: interest, item and how it was managed.
        foreach (var cf in _d.Conflicts.ToList())
        {
            builder.OpenElement(525, "div");
            builder.AddAttribute(526, "class", "gvm-conf");

            builder.OpenElement(527, "select");
            builder.AddAttribute(528, "class", "gvm-inp");
            builder.AddAttribute(529, "aria-label", "Interest");
            // InterestId 0 stands for "none picked" and shows the placeholder option; such rows
            // are dropped by SaveAsync.
            builder.AddAttribute(530, "value", cf.InterestId == 0 ? "" : cf.InterestId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            builder.AddAttribute(531, "onchange", Change(e =>
                cf.InterestId = int.TryParse(e.Value?.ToString(), out var interestId) ? interestId : 0));
            builder.OpenElement(532, "option");
            builder.AddAttribute(533, "value");
            builder.AddContent(534, "Pick the interest");
            builder.CloseElement();
            // Only interests with no CeasedOn date can be picked.
            foreach (var interest in Index.Centre.Interests.Where(i => i.CeasedOn == null))
            {
                builder.OpenElement(535, "option");
                builder.AddAttribute(536, "value", interest.Id);
                builder.AddContent(537, Index.Name(interest.PersonId));
                builder.AddMarkupContent(538, " · ");
                builder.AddContent(539, interest.What);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(541, "select");
            builder.AddAttribute(542, "class", "gvm-inp");
            builder.AddAttribute(543, "aria-label", "Item");
            builder.AddAttribute(544, "value", cf.ItemNumber);
            builder.AddAttribute(545, "onchange", Change(e =>
                cf.ItemNumber = int.TryParse(e.Value?.ToString(), out var item) ? item : 1));
            // Offers items 1 to the item count, but always at least item 1, so a conflict can be
            // recorded before any item exists. Example: 3 items give Items 1, 2 and 3; none gives
            // Item 1 alone.
            for (var n = 1; n <= Math.Max(1, _d.Items.Count); n++)
            {
                builder.OpenElement(546, "option");
                builder.AddAttribute(547, "value", n);
                builder.AddContent(548, "Item ");
                builder.AddContent(549, n);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(551, "input");
            builder.AddAttribute(552, "class", "gvm-inp");
            builder.AddAttribute(553, "placeholder", "How it was managed");
            builder.AddAttribute(554, "aria-label", "How it was managed");
            builder.AddAttribute(555, "value", BindConverter.FormatValue(cf.Managed));
            builder.AddAttribute(556, "onchange", Bind(v => cf.Managed = v, cf.Managed));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(558, "button");
            builder.AddAttribute(559, "type", "button");
            builder.AddAttribute(560, "class", "gvm-add");
            builder.AddAttribute(561, "onclick", Click(() => _d.Conflicts.Remove(cf)));
            builder.AddContent(562, "Remove");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.OpenElement(563, "button");
        builder.AddAttribute(564, "type", "button");
        builder.AddAttribute(565, "class", "gvm-add");
        builder.AddAttribute(566, "onclick", Click(AddConflict));
        builder.AddContent(567, "+ Record a conflict from the interests register");
        builder.CloseElement();
        builder.CloseElement();

        // ConfirmableId is an earlier draft this meeting could confirm; the tick box sets Confirm,
        // and only a ticked box sends ConfirmMeetingId in SaveAsync.
        if (_d.ConfirmableId is int confirmable)
        {
            builder.OpenElement(568, "div");
            builder.AddAttribute(569, "class", "gvm-card");
            builder.AddMarkupContent(570, "<span class=\"gvm-sh\">Previous minutes</span>");
            builder.OpenElement(571, "label");
            builder.AddAttribute(572, "class", "gvm-confirm");
            builder.OpenElement(573, "input");
            builder.AddAttribute(574, "type", "checkbox");
            builder.AddAttribute(575, "checked", BindConverter.FormatValue(_d.Confirm));
            // CreateBinder with a bool setter turns the checkbox's change value into true or
            // false.
            builder.AddAttribute(576, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _d.Confirm = v, _d.Confirm));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.OpenElement(578, "span");
            builder.OpenElement(579, "span");
            builder.AddAttribute(580, "class", "gv-v");
            builder.AddContent(581, "Confirm ");
            builder.AddContent(582, Index.MeetingName(confirmable));
            builder.CloseElement();
            builder.AddMarkupContent(583, "<span class=\"gv-k\">Locked once this meeting is saved</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_meeting?.ConfirmsId is int confirmed)
        {
            builder.OpenElement(584, "div");
            builder.AddAttribute(585, "class", "gvm-card");
            builder.AddMarkupContent(586, "<span class=\"gvm-sh\">Previous minutes</span>");
            builder.OpenElement(587, "span");
            builder.AddAttribute(588, "class", "gv-v");
            builder.AddContent(589, Index.MeetingName(confirmed));
            builder.CloseElement();
            builder.AddMarkupContent(590, "<span class=\"gv-k\">Confirmed by this meeting</span>");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(592, "div");
        builder.AddAttribute(593, "class", "gvm-foot");
        if (_problem is { } problem)
        {
            builder.OpenElement(594, "span");
            builder.AddAttribute(595, "class", "dbad");
            builder.AddAttribute(596, "role", "alert");
            builder.AddContent(597, problem);
            builder.CloseElement();
        }
        // Static hint; the decision and action references are assigned by the save.
        builder.AddMarkupContent(598, "<span class=\"gv-k gvm-foot-l\">Decisions and actions are numbered when the draft is saved</span>");
        builder.OpenElement(599, "button");
        builder.AddAttribute(600, "type", "button");
        builder.AddAttribute(601, "class", "gv-btn");
        // CancelEdit leaves a new meeting by going back, since it has no stored minutes to show.
        builder.AddAttribute(602, "onclick", ClickAsync(CancelEdit));
        builder.AddContent(603, "Cancel");
        builder.CloseElement();
        builder.OpenElement(605, "button");
        builder.AddAttribute(606, "type", "button");
        builder.AddAttribute(607, "class", "gv-btn");
        builder.AddAttribute(608, "data-t", "fill");
        // Disabled while a save is in flight or a file is still uploading.
        builder.AddAttribute(609, "disabled", _busy || _uploading);
        builder.AddAttribute(610, "onclick", ClickAsync(SaveAsync));
        builder.AddContent(611, "Save draft");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Each factory call passes this as the receiver, so Blazor re-renders this component after the
    /// handler runs; the Async form re-renders after the returned task completes.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Action act) => EventCallback.Factory.Create<MouseEventArgs>(this, act);
    private EventCallback<MouseEventArgs> ClickAsync(Func<Task> act) => EventCallback.Factory.Create<MouseEventArgs>(this, act);
    private EventCallback<ChangeEventArgs> Change(Action<ChangeEventArgs> act) => EventCallback.Factory.Create<ChangeEventArgs>(this, act);
    /// <summary>
    /// CreateBinder with a string setter: the change value is passed to set, and value is the
    /// current text the binder is created with.
    /// </summary>
    private EventCallback<ChangeEventArgs> Bind(Action<string> set, string value) => EventCallback.Factory.CreateBinder(this, set, value);

    // ──── Approving the minutes ──────────────────────────────────────────────

    private string ApprovalLine(GovMeetingDto? at)
    {
        // No later meeting yet: the text tells the user to record one, which matches the "Record
        // the next meeting" button.
        if (at is null)
            return "Minutes are approved at the next meeting as a true and correct record. Record that meeting, then approve these minutes here or in its draft.";
        // The approving meeting is described by title and day.
        var when = "the " + GovIndex.Title(at) + ", " + GovIndex.Day(at.Date);
        // Wording follows the approval step: a statement that they will lock once approved, or the
        // confirm-time statement that they lock now.
        return _confirming
            ? "As a true and correct record, confirmed at " + when + ". They lock and can no longer be edited."
            : "To be approved at " + when + ", as a true and correct record. They lock once approved.";
    }

    /// <summary>Approve by recording a later meeting's minutes - the same act wherever it is started
    /// from.</summary>
    private async Task ConfirmAsync(GovMeetingDto draft, GovMeetingDto at)
    {
        // Second line of defence after the disabled button; a click that arrives before the
        // re-render is ignored.
        if (_busy) return;
        _busy = true;
        _problem = null;
        try
        {
            var r = await Api.ConfirmGovMinutesAsync(
                new GovConfirmMinutesRequest { MeetingId = draft.Id, AtMeetingId = at.Id });
            if (!r.Ok) { _problem = r.Problem; return; }
            _confirming = false;
            await OnSaved.InvokeAsync(draft.Id);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Turns ids into names joined by ", "; for example, two ids give "first name, second name" and
    /// an empty collection gives "None".
    /// </summary>
    private string Names(IReadOnlyCollection<int> ids) =>
        ids.Count == 0 ? "None" : string.Join(", ", ids.Select(i => Index.Name(i)));

    private Task Back() => OnBack.InvokeAsync();
    private Task Show(int id) => OnShow.InvokeAsync(id);

    // ──── Jumping out to a register ──────────────────────────────────────────

    private RenderFragment ActionRow(GovActionDto a) => row =>
    {
        row.OpenElement(612, "button");
        row.AddAttribute(613, "type", "button");
        row.AddAttribute(614, "class", "gvm-arow");
        row.AddAttribute(615, "onclick", ClickAsync(() => OnTarget.InvokeAsync(new GovTarget("action", a.Id))));
        row.OpenElement(616, "span");
        row.AddAttribute(617, "class", "gvm-mono");
        // The reference comes from the action's number through ActionRef.
        row.AddContent(618, GovernanceRules.ActionRef(a.Number));
        row.CloseElement();
        row.OpenElement(620, "span");
        row.AddAttribute(621, "class", "gvm-arowt");
        row.OpenElement(622, "span");
        row.AddAttribute(623, "class", "gv-v");
        row.AddContent(624, a.What);
        row.CloseElement();
        row.OpenElement(625, "span");
        row.AddAttribute(626, "class", "gv-k");
        row.AddContent(627, Index.Names(a.OwnerIds));
        row.AddMarkupContent(628, " · due ");
        row.AddContent(629, GovIndex.Day(a.Due));
        row.CloseElement();
        row.CloseElement();
        row.OpenElement(631, "span");
        row.AddAttribute(632, "class", "gvm-ast");
        row.AddAttribute(633, "data-tone", a.Status == GovActionStatus.Completed ? "ok" : Index.Overdue(a) ? "error" : null);
        row.AddContent(634, a.Status == GovActionStatus.Completed ? "Complete" : Index.Overdue(a) ? "Overdue" : "Open");
        row.CloseElement();
        row.CloseElement();
    };

    /// <summary>The narrative belongs in the register it came from. Everything else – a Board-only
    /// file above all, which is the whole reason it is Board-only – earns no jump at all.</summary>
    private Task OpenLink(GovLinkDto l) => l.Register switch
    {
        GovRegister.Risk => OnTarget.InvokeAsync(new GovTarget("risk", l.RecordId)),
        GovRegister.Compliance => OnTarget.InvokeAsync(new GovTarget("compliance", l.RecordId)),
        GovRegister.Document => OnTarget.InvokeAsync(new GovTarget("document", l.RecordId)),
        GovRegister.Finance => OnTarget.InvokeAsync(new GovTarget("finance", l.RecordId)),
        GovRegister.PlanAction => OnTarget.InvokeAsync(new GovTarget("plan", l.RecordId)),
        // The framework reads by the clause it is walked in, not one record.
        GovRegister.Requirement => OnTarget.InvokeAsync(new GovTarget("tab", 0)),
        _ => Task.CompletedTask,
    };

    /// <summary>
    /// Fetches a file's content by id, decodes the base64 and hands the bytes to the file opener
    /// with their name and type. A null result does nothing. Any exception, including bad base64,
    /// is shown as "That file could not be opened".
    /// </summary>
    private async Task OpenFileAsync(int id)
    {
        try
        {
            var c = await Api.GetGovernanceFileAsync(id);
            if (c != null) await Files.OpenAsync(c.FileName, c.ContentType, Convert.FromBase64String(c.Base64));
        }
        catch (Exception ex) { _problem = "That file could not be opened: " + ex.ToUserMessage(); }
    }

    // ──── Editing ────────────────────────────────────────────────────────────

    private void StartEdit()
    {
        if (_meeting is null) return;
        Edit(MeetingDraft.For(Index, _meeting));
        _editing = true;
        _problem = null;
    }

    /// <summary>
    /// For an existing meeting, Cancel just leaves edit mode; _d keeps the abandoned edits, but
    /// StartEdit replaces them on the next edit.
    /// </summary>
    private Task CancelEdit()
    {
        // A new meeting has nothing to fall back to, so Cancel leaves the screen.
        if (_meeting is null) return Back();
        _editing = false;
        _problem = null;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Present is checked first, so an id in both sets reads as "present"; SetAttendance keeps that
    /// case from arising.
    /// </summary>
    private string AttendanceOf(int id) => _d.Present.Contains(id) ? "present" : _d.Apologies.Contains(id) ? "apology" : "";

    /// <summary>
    /// Clears the id from both sets before adding it back, so a change moves a director rather than
    /// leaving them in both; any other value, including "", leaves them unrecorded.
    /// </summary>
    private void SetAttendance(int id, ChangeEventArgs e)
    {
        _d.Present.Remove(id);
        _d.Apologies.Remove(id);
        switch (e.Value?.ToString())
        {
            case "present": _d.Present.Add(id); break;
            case "apology": _d.Apologies.Add(id); break;
        }
    }

    /// <summary>
    /// Ignores values that do not parse, including the placeholder, and ids already attending.
    /// </summary>
    private void AddAttending(ChangeEventArgs e)
    {
        if (int.TryParse(e.Value?.ToString(), out var id) && !_d.Attending.Contains(id)) _d.Attending.Add(id);
    }

    // Each option's value is "register:record", so a pick adds one whole link.
    private void AddLink(ItemDraft it, ChangeEventArgs e)
    {
        // Example: "2:17" splits into "2" and "17", giving register (GovRegister)(byte)2 and
        // record 17. An empty value or one without exactly one colon adds nothing.
        var parts = (e.Value?.ToString() ?? "").Split(':');
        if (parts.Length == 2 && int.TryParse(parts[0], out var reg) && int.TryParse(parts[1], out var rid))
            it.Links.Add(new GovLinkDto { Register = (GovRegister)(byte)reg, RecordId = rid });
    }

    /// <summary>
    /// New conflicts start on item 1 with no interest picked; SaveAsync drops them unless an
    /// interest is chosen.
    /// </summary>
    private void AddConflict() => _d.Conflicts.Add(new ConflictDraft { ItemNumber = 1 });

    /// <summary>Attach a file that only the Board can open.</summary>
    private async Task UploadAsync(InputFileChangeEventArgs e, ItemDraft it)
    {
        _uploading = true;
        _problem = null;
        try
        {
            var file = e.File;
            // Rejects by the reported size before reading anything; OpenReadStream gets the same
            // limit.
            if (file.Size > MaxFileBytes)
            { _problem = file.Name + " is larger than 20 MB."; return; }
            // Read it all before asking, so a failed read changes nothing.
            using var buffer = new System.IO.MemoryStream();
            await using (var s = file.OpenReadStream(MaxFileBytes)) await s.CopyToAsync(buffer);
            // The whole buffer goes in one call; the leading true is passed as it stands.
            var r = await Api.UploadGovernanceFileAsync(true, file.Name, file.ContentType, buffer.ToArray());
            if (r.File is { } added) it.Files.Add(added);
            else _problem = r.Problem ?? file.Name + " was not added.";
        }
        catch (Exception ex)
        {
            // When the exception says the request may have reached the server, the message tells
            // the user to check the files before retrying, so a second copy is not added blindly.
            _problem = ex.MayHaveLanded()
                ? $"The file may have been added: {ex.ToClause()} Look at the files{ex.LookWhen()} before adding it again."
                : "The file was not added: " + ex.ToUserMessage();
        }
        finally { _uploading = false; }
    }

    /// <summary>
    /// Maps the draft onto a save request. An empty date is sent as default(DateTime). The confirm
    /// id is sent only when the box is ticked. Each action's first owner also fills OwnerId, or
    /// null when there is none. Conflicts with no interest are dropped. On success it leaves edit
    /// mode and records the returned id.
    /// </summary>
    private async Task SaveAsync()
    {
        // As in ConfirmAsync, a repeated click during a save is ignored.
        if (_busy) return;
        _busy = true;
        _problem = null;
        try
        {
            var r = await Api.SaveGovMeetingAsync(new SaveGovMeetingRequest
            {
                Id = _meeting?.Id,
                Type = _d.Type,
                Date = _d.Date ?? default,
                ChairId = _d.ChairId,
                Present = _d.Present.ToList(),
                Apologies = _d.Apologies.ToList(),
                Attending = _d.Attending.ToList(),
                GeneralBusiness = _d.General,
                ConfirmMeetingId = _d.Confirm ? _d.ConfirmableId : null,
                Items = _d.Items.Select(i => new SaveGovItem
                {
                    Id = i.Id, Topic = i.Topic, Discussion = i.Discussion, Decision = i.Decision,
                    Links = i.Links.ToList(), FileIds = i.Files.Select(f => f.Id).ToList(),
                    Actions = i.Actions.Select(a => new SaveGovItemAction
                    {
                        Id = a.Id,
                        What = a.What,
                        OwnerId = a.OwnerIds.Count > 0 ? a.OwnerIds[0] : (int?)null,
                        OwnerIds = a.OwnerIds.ToList(),
                        Due = a.Due,
                    }).ToList(),
                }).ToList(),
                Conflicts = _d.Conflicts.Where(c => c.InterestId > 0)
                    .Select(c => new GovConflictDto { InterestId = c.InterestId, ItemNumber = c.ItemNumber, Managed = c.Managed }).ToList(),
            });
            // A refused save keeps the form open with its edits and shows the problem.
            if (!r.Ok) { _problem = r.Problem; return; }
            _editing = false;
            // Set before OnSaved, so when the parent switches MeetingId to the saved id,
            // OnParametersSet sees no change and does not run its reset.
            _shownId = r.Id;
            // A missing id is reported as 0.
            await OnSaved.InvokeAsync(r.Id.GetValueOrDefault());
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Used by the meeting-date field; the action due dates call Date directly.
    /// </summary>
    private void SetDate(ChangeEventArgs e) => _d.Date = Date(e);

    // The date field speaks ISO.
    private static DateTime? Date(ChangeEventArgs e) =>
        DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : null;

    /// <summary>
    /// Inverse of Date: formats as "yyyy-MM-dd", and null stays null.
    /// </summary>
    private static string? Iso(DateTime? d) => d?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    // ──── Drafts ─────────────────────────────────────────────────────────────

    private sealed class ActionDraft
    {
        /// <summary>
        /// Id is null until the action has been saved; the editor lets only such actions be
        /// removed.
        /// </summary>
        public int? Id;
        /// <summary>
        /// Display-only reference used as the placeholder; SaveAsync does not send it.
        /// </summary>
        public string? Ref;
        public DateTime? Due;
        public string What = "";
        /// <summary>
        /// First entry becomes OwnerId in the save request; the full list is sent as OwnerIds.
        /// </summary>
        public List<int> OwnerIds = new();
    }

    private sealed class ItemDraft
    {
        /// <summary>
        /// Id is null for items added in this form.
        /// </summary>
        public int? Id;
        /// <summary>
        /// Display-only; shown beside the decision field and not sent by SaveAsync.
        /// </summary>
        public string? DecisionRef;
        public string Topic = "";
        public string Discussion = "";
        public string Decision = "";
        public List<ActionDraft> Actions = new();
        public List<GovLinkDto> Links = new();
        /// <summary>
        /// Uploaded or stored files; SaveAsync sends only their ids.
        /// </summary>
        public List<GovFileDto> Files = new();
    }

    private sealed class ConflictDraft
    {
        /// <summary>
        /// 0 means no interest picked yet.
        /// </summary>
        public int InterestId;
        /// <summary>
        /// One-based and not linked to an item object, so it keeps its value when items are
        /// reordered or removed.
        /// </summary>
        public int ItemNumber = 1;
        public string Managed = "";
    }

    private sealed class MeetingDraft
    {
        public DateTime? Date;
        public int? ChairId;
        /// <summary>
        /// An earlier draft this meeting may confirm; null when there is none or when the meeting
        /// already confirms one.
        /// </summary>
        public int? ConfirmableId;
        /// <summary>
        /// Whether the save should confirm ConfirmableId.
        /// </summary>
        public bool Confirm;
        public GovMeetingType Type = GovMeetingType.Quarterly;
        /// <summary>
        /// Present and Apologies are sets, so a director appears at most once in each.
        /// </summary>
        public HashSet<int> Present = new();
        public HashSet<int> Apologies = new();
        /// <summary>
        /// A list, kept free of duplicates by AddAttending rather than by its type.
        /// </summary>
        public List<int> Attending = new();
        public string General = "";
        public List<ItemDraft> Items = new();
        public List<ConflictDraft> Conflicts = new();

        /// <summary>
        /// Builds a draft for a new meeting from defaults, or copies a stored meeting into draft
        /// form. Lists and sets are rebuilt with ToList and ToHashSet, so edits to the draft do not
        /// change the meeting DTO's own collections.
        /// </summary>
        public static MeetingDraft For(GovIndex g, GovMeetingDto? m)
        {
            if (m is null)
            {
                // The draft before today becomes the one this meeting offers to confirm, and its
                // chair is carried over.
                var previous = g.DraftBefore(g.Today, null);
                return new MeetingDraft
                {
                    Date = g.Today,
                    ConfirmableId = previous?.Id,
                    Confirm = previous != null,
                    Present = g.Directors.Select(p => p.Id).ToHashSet(),
                    ChairId = previous?.ChairId,
                    Items = { new ItemDraft() },
                };
            }

            // Only a meeting that confirms nothing yet looks for an earlier draft, passing its own
            // id with its date; one that already confirms a meeting keeps that choice and offers
            // no other.
            var confirmable = m.ConfirmsId is null ? g.DraftBefore(m.Date, m.Id) : null;
            return new MeetingDraft
            {
                Type = m.Type,
                Date = m.Date,
                ChairId = m.ChairId,
                Present = m.Present.ToHashSet(),
                Apologies = m.Apologies.ToHashSet(),
                Attending = m.Attending.ToList(),
                General = m.GeneralBusiness ?? "",
                ConfirmableId = confirmable?.Id,
                Confirm = false,
                Items = m.Items.Select(i => new ItemDraft
                {
                    Id = i.Id,
                    Topic = i.Topic,
                    Discussion = i.Discussion ?? "",
                    Decision = i.DecisionText ?? "",
                    DecisionRef = i.DecisionRef,
                    Links = i.Links.ToList(),
                    Files = i.Files.ToList(),
                    Actions = g.ActionsOf(m, i.Number).Select(a => new ActionDraft
                    {
                        Id = a.Id,
                        Ref = GovernanceRules.ActionRef(a.Number),
                        What = a.What,
                        OwnerIds = a.OwnerIds.ToList(),
                        Due = a.Due,
                    }).ToList(),
                }).ToList(),
                Conflicts = m.Conflicts.Select(c => new ConflictDraft
                {
                    InterestId = c.InterestId,
                    ItemNumber = c.ItemNumber,
                    Managed = c.Managed,
                }).ToList(),
            };
        }
    }
}
