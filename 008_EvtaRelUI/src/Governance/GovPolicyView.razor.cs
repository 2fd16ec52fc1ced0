/*
 * Shows one governance policy in one of four modes, Read, Check, Edit and Compare, and runs the
 * writes that change it. OnParametersSetAsync looks the document up in Index by DocumentId and,
 * when the id differs from the last one shown, resets all per-policy state; it may then open the
 * draft straight into Check or Edit. In Read mode, LoadTextAsync fetches the chosen version's text
 * through Api and caches it under a version key. BuildRenderTree draws the head, an error band,
 * the step path and the current mode's body, then an export component and three confirm dialogs
 * whose open state lives in fields. Each write is guarded by _busy, raises OnChanged so the page
 * can reload the register, then reads _doc again from Index, so it only sees the change if Index
 * has been refreshed by the time OnChanged completes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core;
using Raldalio.Core.Governance;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Raldalio.Client.Governance.GovernanceCentreRules;

namespace EvtaRel.UI.Governance;

/// <summary>
/// One policy, read, written, checked or compared, opened from Governance. Its approved versions are read here, a draft is written or an imported one
/// checked against its file, and the policy is archived, restored or deleted.
/// </summary>
public class GovPolicyView : ComponentBase
{
    /// <summary>
    /// The document found in Index for DocumentId, read again after every parameter set and every
    /// write. While it is null, BuildRenderTree draws nothing and most handlers return early.
    /// </summary>
    private GovDocumentDto? _doc;
    private Mode _mode = Mode.Read;
    // The policy version the Read view shows. Null shows the default one: the one in force, else one taken back that has text.
    private int? _versionId;
    /// <summary>
    /// Text of the version the Read view shows. It is null when the chosen version has no text, and
    /// also before the first fetch has finished.
    /// </summary>
    private GovPolicyTextDto? _text;
    /// <summary>
    /// Key of the version whose text is held in _text, built as "id@number". LoadTextAsync skips
    /// the fetch when the key matches, so code that must force a refetch clears this field.
    /// </summary>
    private string? _textKey;
    /// <summary>
    /// Captured from the rendered editor. It can still point at an editor built for an earlier
    /// draft, which is why Path and GoToStep compare its Draft with _draft by reference before
    /// trusting it.
    /// </summary>
    private GovPolicyEditor? _editor;
    /// <summary>
    /// Captured from the rendered check component. LeaveAsync uses it to save the check before the
    /// view is left.
    /// </summary>
    private GovPolicyCheck? _check;
    /// <summary>
    /// Captured from the export component that is always rendered. ExportShown and ExportDraft open
    /// their sheet through it.
    /// </summary>
    private GovPolicyExport? _export;
    /// <summary>
    /// The draft fetched for Check, Edit or Compare. It is cleared whenever the view returns to
    /// Read, and it is null in Compare when the policy has no draft.
    /// </summary>
    private GovPolicyDraftDto? _draft;
    // The policy the view was last set up for; a different one starts it over.
    private int _shownId = -1;
    /// <summary>
    /// Message shown in the alert band. The Dismiss button clears it, and so does the start of most
    /// actions.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// True while a write is running. Buttons render disabled, and a second write returns early
    /// instead of running alongside the first.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// True while LoadTextAsync waits for text. It drives aria-busy and the loading state when
    /// there is no text yet.
    /// </summary>
    private bool _loadingText;
    /// <summary>
    /// Makes OnParametersSetAsync call Logo at most once. ExportLogoAsync asks again if the first
    /// call gave null.
    /// </summary>
    private bool _logoAsked;
    /// <summary>
    /// Version the take-back dialog is about. A non-null value is what opens the dialog.
    /// </summary>
    private GovVersionDto? _takeBack;
    /// <summary>
    /// Reason typed into the take-back dialog. Confirm stays disabled until it is non-blank after
    /// trimming.
    /// </summary>
    private string _takeBackReason = "";
    /// <summary>
    /// Opens the archive dialog.
    /// </summary>
    private bool _archiveAsk;
    /// <summary>
    /// Opens the delete dialog. It is set both from the head and from the archived band.
    /// </summary>
    private bool _deleteAsk;
    /// <summary>
    /// Reason typed into the archive dialog. It must be non-blank after trimming before Archive can
    /// be confirmed.
    /// </summary>
    private string _archiveReason = "";
    /// <summary>
    /// Policy chosen in the archive dialog's "Replaced by" list. Zero means not replaced, and
    /// ArchiveAsync sends it as null in that case.
    /// </summary>
    private int _replacedById;
    // The step the open editor starts at, taken from Start. Null opens it the ordinary way.
    private string? _start;

    /// <summary>The governance register the policies are kept in; what this page reads.</summary>
    [Parameter, EditorRequired] public GovIndex Index { get; set; } = null!;

    /// <summary>The policy shown.</summary>
    [Parameter] public int DocumentId { get; set; }

    /// <summary>True to open an imported policy's unchecked draft at its check even where a version is live.</summary>
    [Parameter] public bool Check { get; set; }

    /// <summary>The step an ordinary draft opens at in the editor; when set, the draft opens straight away. Null leaves the policy to be read.</summary>
    [Parameter] public string? Start { get; set; }

    /// <summary>Raised by Back.</summary>
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>Opens another governance item, such as a meeting the policy was discussed at.</summary>
    [Parameter] public EventCallback<GovTarget> OnTarget { get; set; }
    /// <summary>Raised when the governance register changed, so the page reloads it.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>Asks the page to edit the policy's details. Writing the policy still happens in this view.</summary>
    [Parameter] public EventCallback<int> OnEdit { get; set; }
    /// <summary>Opens where the policy's file is imported.</summary>
    [Parameter] public EventCallback<int> OnImport { get; set; }
    /// <summary>Fetches the organisation's logo, shown on the policy and on its exported sheet; returns null where the organisation has none.</summary>
    [Parameter] public Func<Task<GovPolicyLogoDto?>>? Logo { get; set; }

    // The organisation's logo, fetched once; null where the organisation has none.
    private GovPolicyLogoDto? _logo;

    /// <summary>
    /// Opens a governance file's bytes, decoded from the base64 the API returns, under its file
    /// name and content type.
    /// </summary>
    [Inject] private IFileOpener Files { get; set; } = null!;
    /// <summary>
    /// Client for every read and write this view makes: texts, drafts, files, take-back, archive,
    /// restore and delete.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Which body the view draws. Check and Edit only render their component while _draft is set.
    /// Compare also works with no draft, and Read is the fallback for every other case.
    /// </summary>
    private enum Mode
    {
        Read,
        Check,
        Edit,
        Compare,
    }

    /// <summary>
    /// Runs on every parameter set, so all the work here has to be cheap to repeat; the text fetch
    /// is skipped when its cache key still matches.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The logo is fetched once, before the document lookup. If this call returns null, the
        // first export tries again.
        if (!_logoAsked && Logo is not null)
        {
            _logoAsked = true;
            _logo = await Logo();
        }
        // The document is looked up again on every parameter set because the page may have
        // reloaded Index since the last render.
        _doc = Index.Document(DocumentId);
        if (_doc is not { } d) return;
        // A new DocumentId starts the view over. Mode, the chosen version, the text cache, the
        // draft, the problem and the editor's start step all return to their defaults.
        if (DocumentId != _shownId)
        {
            _shownId = DocumentId;
            _mode = Mode.Read;
            _versionId = null;
            _text = null;
            _textKey = null;
            _draft = null;
            _problem = null;
            _start = null;
            // Drafts are only opened automatically for viewers who can change the register and
            // only while the policy is not archived.
            var canWork = Index.Viewer.CanChange && !GovIndex.IsArchived(d);
            // An imported draft opens straight into its check when the page asks for it with
            // Check, or when no version is in force. For example, a newly imported policy with
            // nothing live goes straight to checking. The import case is tried before Start.
            if (d.Draft is { IsImport: true } && canWork && (Check || Index.InForce(d) is null))
            {
                await OpenDraftAsync(Mode.Check);
                return;
            }
            // Start only applies to a written draft and only on the first showing of this policy.
            // It is kept in _start so the editor opens at that step.
            if (Start is not null && d.Draft is { IsImport: false } && canWork)
            {
                _start = Start;
                await OpenDraftAsync(Mode.Edit);
                return;
            }
        }
        // If the draft vanished or the policy was archived while checking or editing, for example
        // after another user's change, the view falls back to Read.
        if ((_mode is Mode.Check or Mode.Edit) && (d.Draft is null || GovIndex.IsArchived(d)))
        {
            _mode = Mode.Read;
            _draft = null;
        }
        // Only Read needs text. LoadTextAsync returns at once if the right version's text is
        // already held.
        if (_mode == Mode.Read) await LoadTextAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed literals for each call site so Blazor can match elements between
    /// renders. Button and Fact open a region so their inner numbers can start at zero.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_doc is not { } d) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gvm gvp");
        RenderHead(builder, d);
        // The error band appears in every mode, above the body, until it is dismissed or the next
        // action clears it.
        if (_problem is { } problem)
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "gvp-band");
            builder.AddAttribute(76, "data-tone", "error");
            builder.AddAttribute(77, "role", "alert");
            builder.OpenElement(78, "span");
            builder.AddAttribute(79, "class", "gvp-band-t");
            builder.OpenElement(80, "b");
            builder.AddContent(81, problem);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, " ");
            Button(builder, 83, "Dismiss", Click(() => { _problem = null; }));
            builder.CloseElement();
        }
        // Path returns null when no step bar applies, such as for an archived policy, in Compare,
        // or for a live policy with no draft.
        if (Path(d) is { } path)
        {
            builder.OpenComponent<GovPolicySteps>(88);
            builder.AddComponentParameter(89, "Steps", path.Steps);
            builder.AddComponentParameter(90, "Now", path.Now);
            // Clicking a step passes its key to GoToStep, which only acts when the editor shown
            // belongs to the current draft.
            builder.AddComponentParameter(91, "OnPick", EventCallback.Factory.Create<string>(this, GoToStep));
            builder.CloseComponent();
        }
        // Check and Edit need a fetched draft. If the mode is set but _draft is null, the chain
        // falls through to the Read body.
        if (_mode == Mode.Check && _draft is { } checking)
        {
            builder.OpenComponent<GovPolicyCheck>(92);
            builder.AddComponentParameter(93, "Index", Index);
            builder.AddComponentParameter(94, "Document", d);
            builder.AddComponentParameter(95, "Draft", checking);
            // When the check closes, ClosedAsync returns the view to Read and reloads the
            // document.
            builder.AddComponentParameter(96, "OnClosed", EventCallback.Factory.Create(this, ClosedAsync));
            builder.AddComponentParameter(97, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
            builder.AddComponentReferenceCapture(98, value => _check = (GovPolicyCheck)value);
            builder.CloseComponent();
        }
        else if (_mode == Mode.Edit && _draft is { } editing)
        {
            builder.OpenComponent<GovPolicyEditor>(99);
            builder.AddComponentParameter(100, "Index", Index);
            builder.AddComponentParameter(101, "Document", d);
            builder.AddComponentParameter(102, "Draft", editing);
            builder.AddComponentParameter(103, "OnClosed", EventCallback.Factory.Create(this, ClosedAsync));
            builder.AddComponentParameter(104, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
            // The editor passes its current blocks, which may be unsaved, so ExportDraft can print
            // the draft as it stands.
            builder.AddComponentParameter(105, "OnExport", EventCallback.Factory.Create<IReadOnlyList<PolicyBlock>>(this, ExportDraft));
            // Lets the editor ask for the draft to be fetched again. ReloadDraftAsync only
            // replaces it while in Edit.
            builder.AddComponentParameter(106, "OnReload", EventCallback.Factory.Create(this, ReloadDraftAsync));
            builder.AddComponentParameter(107, "Start", _start);
            // A step change in the editor re-renders this view so the step bar can pick up the
            // editor's AtStep.
            builder.AddComponentParameter(108, "OnStep", EventCallback.Factory.Create(this, StateHasChanged));
            builder.AddComponentReferenceCapture(109, value => _editor = (GovPolicyEditor)value);
            builder.CloseComponent();
        }
        else if (_mode == Mode.Compare)
        {
            builder.OpenComponent<GovPolicyCompare>(110);
            builder.AddComponentParameter(111, "Index", Index);
            builder.AddComponentParameter(112, "Document", d);
            // Compare receives null here when the policy has no draft, which OpenDraftAsync allows
            // for Compare only.
            builder.AddComponentParameter(113, "Draft", _draft);
            builder.CloseComponent();
        }
        else
        {
            // Read is the default branch, so any mode whose needs are not met draws the policy
            // text instead.
            builder.AddContent(114, ReadBody(d));
        }
        builder.CloseElement();
        builder.AddMarkupContent(115, " ");
        // The export component is rendered in every mode, outside the main div, so a reference to
        // it exists whenever an export is asked for.
        builder.OpenComponent<GovPolicyExport>(116);
        builder.AddComponentReferenceCapture(117, value => _export = (GovPolicyExport)value);
        builder.CloseComponent();
        builder.AddMarkupContent(118, " ");
        // The three confirm dialogs are always in the tree; their Open parameters come from
        // _takeBack, _archiveAsk and _deleteAsk.
        RenderConfirms(builder, d);
    }

    /// <summary>
    /// Draws the back button, the title with its state chip, the mode line and the record id. In
    /// Read mode it also draws the action buttons.
    /// </summary>
    private void RenderHead(RenderTreeBuilder builder, GovDocumentDto d)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "gvm-head");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "gvm-ib");
        // The label depends on the mode: in Read, Back leaves the policy; in the other modes it
        // returns to the policy.
        builder.AddAttribute(7, "title", BackLabel);
        builder.AddAttribute(8, "aria-label", BackLabel);
        builder.AddAttribute(9, "onclick", Click(BackAsync));
        builder.AddMarkupContent(10, "←");
        builder.CloseElement();
        builder.AddMarkupContent(11, " ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "gvm-titles");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "gvm-title-row");
        builder.OpenElement(16, "h2");
        builder.AddAttribute(17, "class", "gvm-title");
        builder.AddContent(18, d.Title);
        builder.CloseElement();
        builder.AddMarkupContent(19, " ");
        builder.OpenComponent<DsChip>(20);
        builder.AddComponentParameter(21, "Label", Tag(d));
        builder.AddComponentParameter(22, "Tone", TagTone(d));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(23, " ");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "gv-k");
        builder.AddContent(26, ModeLine(d));
        builder.CloseElement();
        builder.AddMarkupContent(27, " ");
        builder.OpenComponent<DsRecordId>(28);
        builder.AddComponentParameter(29, "Kind", "Policy");
        builder.AddComponentParameter(30, "Id", d.Id);
        builder.CloseComponent();
        builder.CloseElement();
        // Action buttons are only offered in Read. The other modes have their own controls inside
        // the check, the editor or the compare view.
        if (_mode == Mode.Read)
        {
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "gvm-acts");
            // A changeable, unarchived policy of a kind that can be archived gets exactly one of
            // Delete or Archive. CanDelete decides which one.
            if (Index.Viewer.CanChange && !GovIndex.IsArchived(d) && GovernanceRules.CanArchive(d.Kind))
            {
                if (GovIndex.CanDelete(d)) Button(builder, 33, "Delete", Click(() => { _deleteAsk = true; }), _busy);
                else Button(builder, 39, "Archive", Click(OpenArchive), _busy);
            }
            // Export needs loaded text, so it stays hidden while the text is loading or when the
            // shown version is only a file.
            if (_text is not null) Button(builder, 45, "Export", Click(ExportShown));
            // OpenDraftAsync with Compare skips the fetch when there is no draft and compares only
            // the approved versions.
            if (CanCompare(d)) Button(builder, 50, "Compare versions", Click(() => OpenDraftAsync(Mode.Compare)));
            // The draft buttons follow an order. An imported draft offers its check, but only to
            // viewers who can change the register. Otherwise a written draft is offered to open.
            // With no draft, a new one can be written when the policy passes IsText or has no
            // versions yet.
            if (!GovIndex.IsArchived(d))
            {
                if (d.Draft is { IsImport: true } && Index.Viewer.CanChange)
                    Button(builder, 55, "Check the import", Click(() => OpenDraftAsync(Mode.Check)), tone: "accent");
                else if (d.Draft is { IsImport: false })
                    Button(builder, 61, "Open the draft", Click(() => OpenDraftAsync(Mode.Edit)), tone: "accent");
                else if (d.Draft is null && Index.Viewer.CanChange && (GovIndex.IsText(d) || d.Versions.Count == 0))
                    Button(builder, 67, d.Versions.Count == 0 ? "Write it here" : "Write a new version", Click(StartDraftAsync), _busy, "accent");
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderConfirms(RenderTreeBuilder builder, GovDocumentDto d)
    {
        builder.OpenComponent<DsConfirm>(119);
        builder.AddComponentParameter(120, "Open", _takeBack is not null);
        // The title is built on every render, even while the dialog is closed. With no version
        // chosen the number used is zero.
        builder.AddComponentParameter(121, "Title", "Mark " + GovernanceRules.VersionName(_takeBack?.Number ?? 0).ToLowerInvariant() + " as not approved yet?");
        builder.AddComponentParameter(122, "ConfirmLabel", "Not approved yet");
        builder.AddComponentParameter(123, "Danger", true);
        // Confirm stays disabled during a write and until a non-blank reason is typed.
        builder.AddComponentParameter(124, "ConfirmDisabled", _busy || _takeBackReason.Trim().Length == 0);
        // The body tells what happens next. LiveAfter gives the version that would be in force
        // without this one, and the line also uses the draft number and the forms that ask for
        // acknowledgement.
        builder.AddComponentParameter(125, "Body", _takeBack is { } back
            ? GovernanceRules.TakeBackLine(back.Number, LiveAfter(d, back)?.Number, d.Draft?.Number, d.AcknowledgedOn)
            : "");
        builder.AddComponentParameter(126, "OnConfirm", EventCallback.Factory.Create(this, TakeBackAsync));
        builder.AddComponentParameter(127, "OnCancel", EventCallback.Factory.Create(this, () => { _takeBack = null; }));
        // Child content carries the reason field and a grammar check of the reason, so the typed
        // text lives in this component's state.
        builder.AddAttribute(128, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(129, "label");
            content.AddAttribute(130, "class", "gvm-ef");
            content.AddMarkupContent(131, "<span>Why it was not approved</span> ");
            content.OpenElement(132, "textarea");
            content.AddAttribute(133, "class", "gvm-inp gvm-ta gvm-ta-s");
            content.AddAttribute(134, "maxlength", 1000);
            content.AddAttribute(135, "value", _takeBackReason);
            content.AddAttribute(136, "placeholder", "Such as a work in progress imported by mistake");
            // Updated on each keystroke so the Confirm button's disabled state follows the text as
            // it is typed.
            content.AddAttribute(137, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _takeBackReason = e.Value?.ToString() ?? string.Empty; }));
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(138, " ");
            content.OpenComponent<DsGrammar>(139);
            content.AddComponentParameter(140, "Value", _takeBackReason);
            content.AddComponentParameter(141, "Label", "Why it was not approved");
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(142, " ");

        builder.OpenComponent<DsConfirm>(143);
        builder.AddComponentParameter(144, "Open", _archiveAsk);
        builder.AddComponentParameter(145, "Title", "Archive " + d.Title + "?");
        builder.AddComponentParameter(146, "ConfirmLabel", "Archive it");
        builder.AddComponentParameter(147, "Danger", true);
        builder.AddComponentParameter(148, "ConfirmDisabled", _busy || _archiveReason.Trim().Length == 0);
        // The opening words come from the policy's readers and its board-only flag. The rest of
        // the sentence states what archiving keeps.
        builder.AddComponentParameter(149, "Body", PolicyAudienceRules.Word(d.Readers, d.BoardOnly)
            + " stop seeing it in Policies today, on the PC, the phone and the terminal. Nothing is deleted: its versions, and the record of who acknowledged them, are kept in Governance, and it can be restored.");
        builder.AddComponentParameter(150, "OnConfirm", EventCallback.Factory.Create(this, ArchiveAsync));
        builder.AddComponentParameter(151, "OnCancel", EventCallback.Factory.Create(this, () => { _archiveAsk = false; }));
        builder.AddAttribute(152, "ChildContent", (RenderFragment)(content =>
        {
            // Counts the forms that ask people to acknowledge this policy. The warning only
            // appears when at least one form does, and the wording is singular or plural to match
            // the count.
            var forms = d.AcknowledgedOn.Count;
            if (forms > 0)
            {
                content.OpenElement(153, "div");
                content.AddAttribute(154, "class", "gvp-band");
                content.AddAttribute(155, "data-tone", "warn");
                content.AddAttribute(156, "role", "status");
                content.OpenElement(157, "span");
                content.AddAttribute(158, "class", "gvp-band-t");
                content.OpenElement(159, "b");
                content.AddContent(160, forms == 1 ? "1 form asks people to acknowledge it" : $"{forms} forms ask people to acknowledge it");
                content.CloseElement();
                content.AddMarkupContent(161, " ");
                content.OpenElement(162, "span");
                content.AddAttribute(163, "class", "gv-k");
                content.AddContent(164, string.Join(" and ", d.AcknowledgedOn));
                content.AddContent(165, ". ");
                // The sentence follows the replacement chosen below. With none chosen, the forms'
                // tick is left with no policy; with one chosen, its title is named from Index.
                content.AddContent(166, _replacedById == 0
                    ? "From today the tick on " + (forms == 1 ? "it" : "them") + " has no policy behind it, until it is replaced below or taken off the form's design."
                    : $"From today {(forms == 1 ? "it asks" : "they ask")} for {Index.Document(_replacedById)?.Title} instead.");
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }
            content.OpenElement(167, "label");
            content.AddAttribute(168, "class", "gvm-ef");
            content.AddMarkupContent(169, "<span>Why it is archived</span> ");
            content.OpenElement(170, "textarea");
            content.AddAttribute(171, "class", "gvm-inp gvm-ta gvm-ta-s");
            content.AddAttribute(172, "maxlength", 1000);
            content.AddAttribute(173, "value", _archiveReason);
            content.AddAttribute(174, "placeholder", "Such as replaced by another policy, or no longer needed");
            content.AddAttribute(175, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _archiveReason = e.Value?.ToString() ?? string.Empty; }));
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(176, " ");
            content.OpenComponent<DsGrammar>(177);
            content.AddComponentParameter(178, "Value", _archiveReason);
            content.AddComponentParameter(179, "Label", "Why it is archived");
            content.CloseComponent();
            content.AddMarkupContent(180, " ");
            content.OpenElement(181, "label");
            content.AddAttribute(182, "class", "gvm-ef");
            content.AddMarkupContent(183, "<span>Replaced by (optional)</span> ");
            content.OpenElement(184, "select");
            content.AddAttribute(185, "class", "gvm-inp");
            // A bound select: the binder turns the chosen option's value into an int and stores it
            // in _replacedById. "Not replaced" carries 0.
            content.AddAttribute(186, "value", BindConverter.FormatValue(_replacedById));
            content.AddAttribute(187, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => { _replacedById = value; }, _replacedById));
            content.SetUpdatesAttributeName("value");
            content.OpenElement(188, "option");
            content.AddAttribute(189, "value", "0");
            content.AddContent(190, "Not replaced");
            content.CloseElement();
            // The replacements offered are whatever Index.Replacements gives for this policy. Each
            // option's value is that policy's id.
            foreach (var other in Index.Replacements(d))
            {
                content.OpenElement(191, "option");
                content.AddAttribute(192, "value", other.Id);
                content.AddContent(193, other.Title);
                content.CloseElement();
            }
            content.CloseElement();
            content.CloseElement();
            // A note about old links appears only after a replacement is picked.
            if (_replacedById != 0)
            {
                content.OpenElement(194, "span");
                content.AddAttribute(195, "class", "gv-k");
                content.AddContent(196, "Anyone following an old link to this policy reads ");
                content.AddContent(197, Index.Document(_replacedById)?.Title);
                content.AddContent(198, ".");
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(199, " ");

        // The delete dialog has no reason field. Confirm is only held back while another write is
        // running.
        builder.OpenComponent<DsConfirm>(200);
        builder.AddComponentParameter(201, "Open", _deleteAsk);
        builder.AddComponentParameter(202, "Title", "Delete " + d.Title + "?");
        builder.AddComponentParameter(203, "ConfirmLabel", "Delete it");
        builder.AddComponentParameter(204, "Danger", true);
        builder.AddComponentParameter(205, "ConfirmDisabled", _busy);
        // The body is put together from the policy's state. A draft line is added when a draft
        // exists, and a versions line when any versions exist.
        builder.AddComponentParameter(206, "Body", "It has no approved version, so nothing anyone has read or acknowledged is lost."
            + (d.Draft is not null ? " Its draft goes with it." : "")
            + (d.Versions.Count > 0 ? " So do its versions that were never approved." : "")
            + " This cannot be undone; History keeps a line.");
        builder.AddComponentParameter(207, "OnConfirm", EventCallback.Factory.Create(this, DeleteAsync));
        builder.AddComponentParameter(208, "OnCancel", EventCallback.Factory.Create(this, () => { _deleteAsk = false; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Both overloads wrap the handler in an EventCallback bound to this component, so Blazor
    /// re-renders after it runs. The Task overload re-renders once the task completes.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Action action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);
    private EventCallback<MouseEventArgs> Click(Func<Task> action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);

    /// <summary>
    /// Draws one button inside its own region. A null disabled omits the attribute, a null tone
    /// omits data-t, and Blazor leaves out a boolean attribute whose value is false.
    /// </summary>
    private static void Button(RenderTreeBuilder builder, int sequence, string label, EventCallback<MouseEventArgs> onClick, bool? disabled = null, string? tone = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "gv-btn");
        if (tone is not null) builder.AddAttribute(3, "data-t", tone);
        if (disabled is { } off) builder.AddAttribute(4, "disabled", off);
        builder.AddAttribute(5, "onclick", onClick);
        builder.AddContent(6, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws one key and value row inside its own region. A null tone or value is left out by
    /// Blazor, so the row can show an empty value.
    /// </summary>
    private static void Fact(RenderTreeBuilder builder, int sequence, string key, string? value, string? tone = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gvm-fact");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "gv-k");
        builder.AddContent(4, key);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "gv-v");
        builder.AddAttribute(7, "data-tone", tone);
        builder.AddContent(8, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private string BackLabel => _mode != Mode.Read ? "Back to the policy" : "Back to policies and documents";

    /// <summary>
    /// In Read, Back leaves the policy for the page. Elsewhere, the open editor or check is saved
    /// first, and the view stays where it is if that save reports failure.
    /// </summary>
    private async Task BackAsync()
    {
        if (_mode == Mode.Read)
        {
            await OnBack.InvokeAsync();
            return;
        }
        if (!await LeaveAsync()) return;
        _mode = Mode.Read;
        _draft = null;
        await LoadTextAsync();
    }

    /// <summary>Saves what the open editor or check holds before the view is left; true where nothing is open.</summary>
    public async Task<bool> LeaveAsync()
    {
        // Only the component for the current mode is asked to save. Its result decides whether the
        // caller may go on.
        if (_mode == Mode.Edit && _editor is { } editor) return await editor.SaveNowAsync();
        if (_mode == Mode.Check && _check is { } check) return await check.SaveNowAsync();
        return true;
    }

    /// <summary>
    /// Runs when the editor or check closes itself. The view goes back to the default version, and
    /// clearing the text key forces a fresh fetch.
    /// </summary>
    private async Task ClosedAsync()
    {
        _mode = Mode.Read;
        _draft = null;
        _versionId = null;
        _textKey = null;
        await OnChanged.InvokeAsync();
        // The document is looked up again after the page reloads. If it is gone, for example
        // because it was discarded, the view returns to the list.
        _doc = Index.Document(DocumentId);
        if (_doc is null) await OnBack.InvokeAsync();
        else await LoadTextAsync();
    }

    /// <summary>
    /// Picks the chosen version, or Default when none is chosen, and fetches its text unless the
    /// cached key already matches. A version that is missing or has only a file clears the text
    /// instead.
    /// </summary>
    private async Task LoadTextAsync()
    {
        if (_doc is not { } d) return;
        var version = _versionId is { } id ? d.Versions.FirstOrDefault(v => v.Id == id) : Default(d);
        if (version is not { HasText: true })
        {
            _text = null;
            _textKey = null;
            return;
        }
        // The key pairs the version's id and number. For example, id 12 with number 3 gives
        // "12@3", and a repeat call for the same version skips the fetch.
        var key = version.Id.ToString(CultureInfo.InvariantCulture) + "@" + version.Number.ToString(CultureInfo.InvariantCulture);
        if (_textKey == key) return;
        _loadingText = true;
        try
        {
            _text = await Api.GetGovPolicyTextAsync(d.Id, version.Id);
            _textKey = key;
        }
        catch (Exception ex) { _problem = "The policy's text did not open: " + ex.ToUserMessage(); }
        finally { _loadingText = false; }
    }

    /// <summary>
    /// A version with no text opens its file, if it has one, and the view stays where it is.
    /// </summary>
    private async Task ShowVersionAsync(GovVersionDto v)
    {
        if (!v.HasText)
        {
            if (v.File is { } file) await OpenFileAsync(file.Id);
            return;
        }
        // Choosing the default version stores null rather than its id, so the view keeps following
        // the in-force version if that later changes.
        _versionId = Default(_doc!)?.Id == v.Id ? null : v.Id;
        await LoadTextAsync();
    }

    /// <summary>
    /// Fetches the draft and switches to the mode asked for. The mode only changes once a draft has
    /// arrived, except for Compare with no draft.
    /// </summary>
    private async Task OpenDraftAsync(Mode mode)
    {
        _problem = null;
        if (_doc is not { } d) return;
        // An archived policy's draft is kept read-only, so Check and Edit are refused here as
        // well.
        if ((mode is Mode.Check or Mode.Edit) && GovIndex.IsArchived(d)) return;
        // Compare without a draft needs no fetch and only compares approved versions.
        if (mode == Mode.Compare && d.Draft is null)
        {
            _draft = null;
            _mode = Mode.Compare;
            return;
        }
        try
        {
            _draft = await Api.GetGovPolicyDraftAsync(d.Id);
            // A null draft means it was saved or discarded elsewhere. OnChanged asks the page to
            // reload so the bands and buttons stop offering it.
            if (_draft is null)
            {
                _problem = "The draft was not found. Someone may have saved or discarded it.";
                await OnChanged.InvokeAsync();
                return;
            }
            _mode = mode;
        }
        catch (Exception ex) { _problem = "The draft did not open: " + ex.ToUserMessage(); }
    }

    /// <summary>
    /// Asks the server to start a draft, reloads the register, then opens the new draft in the
    /// editor. A refused start puts the server's message in the band.
    /// </summary>
    private async Task StartDraftAsync()
    {
        if (_busy || _doc is not { } d) return;
        _busy = true;
        _problem = null;
        try
        {
            var result = await Api.StartGovPolicyDraftAsync(new GovPolicyDocumentRequest { DocumentId = d.Id });
            if (!result.Ok) { _problem = result.Problem; return; }
            await OnChanged.InvokeAsync();
            // Read again after OnChanged so OpenDraftAsync sees the document with its new draft.
            _doc = Index.Document(DocumentId);
            await OpenDraftAsync(Mode.Edit);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Fetches a governance file and hands its decoded bytes to the file opener. A null result does
    /// nothing, and errors go to the band.
    /// </summary>
    private async Task OpenFileAsync(int id)
    {
        try
        {
            if (await Api.GetGovernanceFileAsync(id) is { } file)
                await Files.OpenAsync(file.FileName, file.ContentType, Convert.FromBase64String(file.Base64));
        }
        catch (Exception ex) { _problem = "That file could not be opened: " + ex.ToUserMessage(); }
    }

    // The version the Read view shows when none is chosen: the one in force, else one taken back that has text.
    private GovVersionDto? Default(GovDocumentDto d) => Index.InForce(d)
                                                       ?? d.Versions.FirstOrDefault(v => v.TakenBack && v.HasText);

    /// <summary>
    /// Offered to viewers who can change the register, with GovernanceRules deciding from whether
    /// the version was imported, whether it is already taken back and whether it has the highest
    /// number. Versions always holds the shown version here, so Max has a value.
    /// </summary>
    private bool CanTakeBack(GovDocumentDto d, GovVersionDto v) =>
        Index.Viewer.CanChange && GovernanceRules.CanTakeBack(v.Imported, v.TakenBack, v.Number == d.Versions.Max(x => x.Number));

    /// <summary>
    /// Computes which version would be in force today if this one were removed. Taken-back
    /// versions, versions from the file's history and v itself are all left out of the count.
    /// </summary>
    private GovVersionDto? LiveAfter(GovDocumentDto d, GovVersionDto v) =>
        GovernanceRules.InForce(d.Versions, x => x.Number, x => x.InForceFrom,
                                x => x.TakenBack || x.FromHistory || x.Id == v.Id, Index.Today);

    /// <summary>
    /// Opens the take-back dialog with an empty reason and clears any earlier problem.
    /// </summary>
    private void OpenTakeBack(GovVersionDto v) { _takeBack = v; _takeBackReason = ""; _problem = null; }

    /// <summary>
    /// The dialog is closed before the result is checked, whether the request succeeds or fails. On
    /// success the view goes back to the default version and fetches its text again.
    /// </summary>
    private async Task TakeBackAsync()
    {
        if (_busy || _doc is not { } d || _takeBack is not { } v) return;
        _busy = true;
        try
        {
            var result = await Api.TakeBackGovPolicyVersionAsync(new GovPolicyTakeBackRequest { DocumentId = d.Id, VersionId = v.Id, Reason = _takeBackReason.Trim() });
            _takeBack = null;
            if (!result.Ok) { _problem = result.Problem; return; }
            _versionId = null;
            _textKey = null;
            await OnChanged.InvokeAsync();
            _doc = Index.Document(DocumentId);
            await LoadTextAsync();
        }
        catch (Exception ex) { _takeBack = null; _problem = "The version was not taken back: " + ex.ToUserMessage(); }
        finally { _busy = false; }
    }
    /// <summary>
    /// Only acts while editing. A null fetch keeps the current draft, and a failure is shown in the
    /// band. The view re-renders either way.
    /// </summary>
    private async Task ReloadDraftAsync()
    {
        if (_doc is not { } d || _mode != Mode.Edit) return;
        try { if (await Api.GetGovPolicyDraftAsync(d.Id) is { } fresh) _draft = fresh; }
        catch (Exception ex) { _problem = "The draft did not open again: " + ex.ToUserMessage(); }
        StateHasChanged();
    }

    /// <summary>
    /// Opens the archive dialog with a blank reason and no replacement chosen.
    /// </summary>
    private void OpenArchive()
    {
        _archiveAsk = true;
        _archiveReason = "";
        _replacedById = 0;
        _problem = null;
    }

    /// <summary>
    /// The dialog is closed before the write starts. WriteAsync's result is not used, because the
    /// view stays on the archived policy.
    /// </summary>
    private Task ArchiveAsync()
    {
        _archiveAsk = false;
        if (_doc is not { } d) return Task.CompletedTask;
        return WriteAsync(() => Api.ArchiveGovPolicyAsync(new GovPolicyArchiveRequest
        {
            DocumentId = d.Id,
            Reason = _archiveReason.Trim(),
            ReplacedById = _replacedById == 0 ? null : _replacedById,
        }), "The policy was not archived");
    }

    /// <summary>
    /// Restores the archived policy through WriteAsync. Afterwards the re-read document is no
    /// longer archived, so the normal actions come back.
    /// </summary>
    private Task RestoreAsync()
    {
        if (_doc is not { } d) return Task.CompletedTask;
        return WriteAsync(() => Api.RestoreGovPolicyAsync(new GovPolicyDocumentRequest { DocumentId = d.Id }), "The policy was not restored");
    }

    /// <summary>
    /// Leaves the view only once the delete has succeeded. On failure the problem band explains
    /// why.
    /// </summary>
    private async Task DeleteAsync()
    {
        _deleteAsk = false;
        if (_doc is not { } d) return;
        if (await WriteAsync(() => Api.DeleteGovPolicyAsync(new GovPolicyDocumentRequest { DocumentId = d.Id }), "The policy was not deleted"))
            await OnBack.InvokeAsync();
    }

    /// <summary>
    /// Shared path for archive, restore and delete. It returns false while another write is
    /// running, shows the server's problem or the exception with the given prefix, and on success
    /// reloads the register and reads the document again.
    /// </summary>
    private async Task<bool> WriteAsync(Func<Task<GovWriteResultDto>> write, string failure)
    {
        if (_busy) return false;
        _busy = true;
        _problem = null;
        try
        {
            var result = await write();
            if (!result.Ok) { _problem = result.Problem; return false; }
            await OnChanged.InvokeAsync();
            _doc = Index.Document(DocumentId);
            return true;
        }
        catch (Exception ex)
        {
            _problem = failure + ": " + ex.ToUserMessage();
            return false;
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Checks are made in order, so archived beats live, live beats scheduled, and scheduled beats
    /// any draft. For example, a policy with a version in force whose review is overdue reads
    /// "Live, review overdue", even if it also has a draft.
    /// </summary>
    private string Tag(GovDocumentDto d)
    {
        if (GovIndex.IsArchived(d)) return "Archived";
        if (Index.InForce(d) is not null) return Index.ReviewOverdue(d) ? "Live, review overdue" : "Live";
        // Waiting gives a version approved with a future start date, so its InForceFrom is read as
        // having a value.
        if (Index.Waiting(d) is { } waiting) return "Live from " + GovIndex.Day(waiting.InForceFrom!.Value);
        if (d.Draft is { IsImport: true }) return "Not checked, not live";
        return d.Draft is null ? "Not live" : "Draft, not live";
    }

    /// <summary>
    /// Tone follows the same order as Tag: muted when archived, bad or good for live, warn for an
    /// unchecked import, otherwise muted.
    /// </summary>
    private string TagTone(GovDocumentDto d)
    {
        if (GovIndex.IsArchived(d)) return "muted";
        if (Index.InForce(d) is not null) return Index.ReviewOverdue(d) ? "bad" : "good";
        return d.Draft is { IsImport: true } ? "warn" : "muted";
    }

    /// <summary>
    /// The line under the title depends on the mode. In Read the parts are joined with " · " and
    /// empty strings are dropped, so a blank area adds no gap. The last part prefers the archive
    /// date, then the next review, then "review as required".
    /// </summary>
    private string ModeLine(GovDocumentDto d) => _mode switch
    {
        Mode.Check => "Checking the import against its file, page by page",
        Mode.Edit => _draft is { } draft
            ? "Draft of " + GovernanceRules.VersionName(draft.Number).ToLowerInvariant()
              + (draft.BaseNumber is { } from ? ", from " + GovernanceRules.VersionName(from).ToLowerInvariant() : ", written here")
            : "Draft",
        Mode.Compare => "Comparing two versions",
        _ => string.Join(" · ", new[]
        {
            "Policy",
            d.Area,
            "owner " + Index.OwnerOf(d),
            d.ArchivedOn is { } archived
                ? "archived " + GovIndex.Day(archived)
                : d.NextReview is { } next ? "next review " + GovIndex.Day(next) : "review as required",
        }.Where(s => s.Length > 0)),
    };

    /// <summary>
    /// Builds the step bar and the index of the current step. It returns null where no bar is
    /// shown.
    /// </summary>
    private (IReadOnlyList<GovPolicySteps.Step> Steps, int Now)? Path(GovDocumentDto d)
    {
        if (GovIndex.IsArchived(d) || _mode == Mode.Compare) return null;
        var waiting = Index.Waiting(d);
        // The last step names the start date of a scheduled version when there is one; otherwise
        // it describes the live state.
        var live = new GovPolicySteps.Step("Live", waiting?.InForceFrom is { } from ? "From " + GovIndex.Day(from) : "People read it in Policies", null);
        // An import follows Import, Check, Approve, Live and always marks Check (index 1) as
        // current, both while checking and in Read with an unchecked import.
        if (_mode == Mode.Check || (_mode == Mode.Read && d.Draft is { IsImport: true }))
        {
            return (new[]
            {
                new GovPolicySteps.Step("Import", "The file's words are copied in", null),
                new GovPolicySteps.Step("Check", "Every line, against the file", null),
                new GovPolicySteps.Step("Approve", "Who approved it, and when", null),
                live,
            }, 1);
        }
        var editing = _mode == Mode.Edit;
        // Approve can only be clicked by viewers with either change right. Steps are only
        // clickable while the editor is open.
        var approves = Index.Viewer.CanChange || Index.Viewer.CanBoardChange;
        var steps = new[]
        {
            new GovPolicySteps.Step("Write", "Type it, paste it, or have Claude draft it", editing ? "write" : null),
            new GovPolicySteps.Step("Check", "Read it through, and what changed", editing ? "check" : null),
            new GovPolicySteps.Step("Approve", "Who approved it, and when", editing && approves ? "approve" : null),
            live,
        };
        if (editing)
        {
            // The editor's own step is trusted only when it belongs to the current draft;
            // otherwise the bar shows "write". For example, AtStep "approve" gives index 2.
            var at = _editor is { } editor && ReferenceEquals(editor.Draft, _draft) ? editor.AtStep : "write";
            return (steps, at switch { "check" => 1, "approve" => 2, _ => 0 });
        }
        // Outside the editor, a draft puts the policy at Write (index 0) and a scheduled version
        // puts it at Live (index 3). A live policy or a governance document with neither has no
        // bar.
        if (d.Draft is not null) return (steps, 0);
        if (waiting is not null) return (steps, 3);
        if (Index.InForce(d) is not null || d.Kind == GovDocumentKind.GovernanceDocument) return null;
        return (steps, 0);
    }

    /// <summary>
    /// Passes the clicked step to the editor, but only when the editor belongs to the current
    /// draft.
    /// </summary>
    private void GoToStep(string step)
    {
        if (_editor is { } editor && ReferenceEquals(editor.Draft, _draft)) editor.ShowStep(step);
    }

    private static bool HasTextVersions(GovDocumentDto d, int atLeast) => d.Versions.Count(v => v.HasText) >= atLeast;

    /// <summary>
    /// Compare needs two texts to set side by side: two versions with text, or one version with
    /// text plus a written draft. For example, one text version plus an imported draft does not
    /// qualify.
    /// </summary>
    private static bool CanCompare(GovDocumentDto d) =>
        HasTextVersions(d, 2) || (d.Draft is { IsImport: false } && HasTextVersions(d, 1));

    /// <summary>
    /// Read body: the state bands, then the shown version's card next to the side panel. In-force
    /// and shown versions are worked out once and passed to each part.
    /// </summary>
    private RenderFragment ReadBody(GovDocumentDto d) => builder =>
    {
        var now = Index.InForce(d);
        // Same choice LoadTextAsync makes, so the card shows the version whose text was fetched.
        var shown = _versionId is { } id ? d.Versions.FirstOrDefault(v => v.Id == id) : Default(d);
        RenderBands(builder, d, now, shown);
        builder.OpenElement(324, "div");
        builder.AddAttribute(325, "class", "gvm-body");
        builder.OpenElement(326, "div");
        builder.AddAttribute(327, "class", "gvm-main");
        RenderShown(builder, d, now, shown);
        builder.CloseElement();
        builder.AddMarkupContent(448, " ");
        RenderAside(builder, d, now, shown);
        builder.CloseElement();
    };

    /// <summary>
    /// Draws up to three bands in order: archived, a version waiting to go live, and the draft's
    /// state.
    /// </summary>
    private void RenderBands(RenderTreeBuilder builder, GovDocumentDto d, GovVersionDto? now, GovVersionDto? shown)
    {
        if (d.ArchivedOn is { } archivedOn)
        {
            builder.OpenElement(209, "div");
            builder.AddAttribute(210, "class", "gvp-band");
            builder.AddAttribute(211, "data-tone", "warn");
            builder.AddAttribute(212, "role", "status");
            builder.OpenElement(213, "span");
            builder.AddAttribute(214, "class", "gvp-band-t");
            builder.OpenElement(215, "b");
            builder.AddContent(216, "Archived ");
            builder.AddContent(217, GovIndex.Day(archivedOn));
            builder.AddContent(218, d.ArchivedBy is { Length: > 0 } by ? " by " + by : "");
            builder.AddContent(219, ". It is not read in Policies, and forms no longer ask for it.");
            builder.CloseElement();
            builder.AddMarkupContent(220, " ");
            builder.OpenElement(221, "span");
            builder.AddAttribute(222, "class", "gv-k");
            builder.AddContent(223, d.ArchivedReason is { Length: > 0 } why ? "Why: " + why.TrimEnd('.') + ". " : "");
            builder.AddContent(224, d.ReplacedByTitle is { Length: > 0 } replacement
                ? "Replaced by " + replacement + ". "
                : d.ReplacedById.HasValue ? "Replaced by another policy. " : "");
            builder.AddContent(225, "Its versions, and who acknowledged them, are kept.");
            builder.CloseElement();
            builder.CloseElement();
            // Delete and Restore are only offered to viewers who can change the register. Delete
            // is enabled only when CanDelete allows it.
            if (Index.Viewer.CanChange)
            {
                if (GovIndex.CanDelete(d)) Button(builder, 226, "Delete", Click(() => { _deleteAsk = true; }), _busy);
                else builder.AddMarkupContent(232, "<button type=\"button\" class=\"gv-btn\" disabled title=\"It has an approved version, so it is kept\">Delete</button>");
                Button(builder, 233, "Restore", Click(RestoreAsync), _busy, "accent");
            }
            builder.CloseElement();
        }

        var waiting = Index.Waiting(d);
        if (waiting is not null)
        {
            builder.OpenElement(240, "div");
            builder.AddAttribute(241, "class", "gvp-band");
            builder.AddAttribute(242, "role", "status");
            builder.OpenElement(243, "span");
            builder.AddAttribute(244, "class", "gvp-band-t");
            builder.OpenElement(245, "b");
            builder.AddContent(246, GovernanceRules.VersionName(waiting.Number));
            builder.AddContent(247, " goes live on ");
            builder.AddContent(248, GovIndex.Day(waiting.InForceFrom));
            builder.CloseElement();
            builder.AddMarkupContent(249, " ");
            builder.OpenElement(250, "span");
            builder.AddAttribute(251, "class", "gv-k");
            builder.AddContent(252, "Approved ");
            builder.AddContent(253, waiting.DecisionRef is { } decision ? "by decision " + decision : "by " + waiting.ApprovedBy);
            builder.AddContent(254, ". Until then ");
            builder.AddContent(255, now is null ? "no version is live" : GovernanceRules.VersionName(now.Number).ToLowerInvariant() + " is the live policy");
            builder.AddContent(256, ".");
            builder.CloseElement();
            builder.CloseElement();
            // "Read it" appears only when the waiting version has text and is not already the one
            // shown.
            if (waiting.HasText && shown?.Id != waiting.Id)
                Button(builder, 257, "Read it", Click(() => ShowVersionAsync(waiting)));
            builder.CloseElement();
        }

        // A draft on an archived policy is described as kept as it was, with no button. Restoring
        // the policy is the way back to it.
        if (d.Draft is { } kept && GovIndex.IsArchived(d))
        {
            builder.OpenElement(262, "div");
            builder.AddAttribute(263, "class", "gvp-band");
            builder.AddAttribute(264, "role", "status");
            builder.OpenElement(265, "span");
            builder.AddAttribute(266, "class", "gvp-band-t");
            builder.OpenElement(267, "b");
            builder.AddContent(268, kept.IsImport
                ? GovernanceRules.VersionName(kept.Number) + " was imported and not yet checked when the policy was archived"
                : GovernanceRules.VersionName(kept.Number) + " was being written when the policy was archived");
            builder.CloseElement();
            builder.AddMarkupContent(269, " ");
            builder.OpenElement(270, "span");
            builder.AddAttribute(271, "class", "gv-k");
            builder.AddContent(272, "It is kept as it was, last saved by ");
            builder.AddContent(273, kept.By);
            builder.AddContent(274, ", ");
            builder.AddContent(275, Saved(kept.SavedAt));
            builder.AddContent(276, ". Restore the policy to carry on with it.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (d.Draft is { } draft)
        {
            builder.OpenElement(277, "div");
            builder.AddAttribute(278, "class", "gvp-band");
            // Only an imported draft gets the warn tone. A null tone leaves the attribute out for
            // a written draft.
            builder.AddAttribute(279, "data-tone", draft.IsImport ? "warn" : null);
            builder.AddAttribute(280, "role", "status");
            if (draft.IsImport)
            {
                builder.OpenElement(281, "span");
                builder.AddAttribute(282, "class", "gvp-band-t");
                builder.OpenElement(283, "b");
                builder.AddContent(284, GovernanceRules.VersionName(draft.Number));
                builder.AddContent(285, " imported from ");
                builder.AddContent(286, draft.FileName ?? "a file");
                builder.AddContent(287, ", not checked");
                builder.CloseElement();
                builder.AddMarkupContent(288, " ");
                builder.OpenElement(289, "span");
                builder.AddAttribute(290, "class", "gv-k");
                builder.AddContent(291, "It is kept as a draft, not live, until its every line is checked against the file. Imported by ");
                builder.AddContent(292, draft.By);
                builder.AddContent(293, ", ");
                builder.AddContent(294, Saved(draft.SavedAt));
                builder.AddContent(295, ".");
                builder.CloseElement();
                builder.CloseElement();
                if (Index.Viewer.CanChange)
                    Button(builder, 296, "Check it", Click(() => OpenDraftAsync(Mode.Check)), tone: "accent");
            }
            else
            {
                builder.OpenElement(302, "span");
                builder.AddAttribute(303, "class", "gvp-band-t");
                builder.OpenElement(304, "b");
                builder.AddContent(305, GovernanceRules.VersionName(draft.Number));
                builder.AddContent(306, " is being written");
                builder.CloseElement();
                builder.AddMarkupContent(307, " ");
                builder.OpenElement(308, "span");
                builder.AddAttribute(309, "class", "gv-k");
                builder.AddContent(310, "Last saved by ");
                builder.AddContent(311, draft.By);
                builder.AddContent(312, ", ");
                builder.AddContent(313, Saved(draft.SavedAt));
                // Names the meeting the draft is meant to be approved at, when Index finds that
                // meeting.
                builder.AddContent(314, Index.Meeting(draft.ForMeetingId) is { } meeting
                    ? ". For approval at the " + GovIndex.Title(meeting) + ", " + GovIndex.Day(meeting.Date)
                    : "");
                builder.AddContent(315, ". ");
                // GovernanceRules words what readers see meanwhile, from the live version's number
                // and the forms that ask for acknowledgement.
                builder.AddContent(316, GovernanceRules.DraftReadLine(now?.Number, d.AcknowledgedOn));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(317, " ");
                Button(builder, 318, "Open the draft", Click(() => OpenDraftAsync(Mode.Edit)), tone: "accent");
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Three cases: no version to show, a version that exists only as a file, or a version with
    /// text.
    /// </summary>
    private void RenderShown(RenderTreeBuilder builder, GovDocumentDto d, GovVersionDto? now, GovVersionDto? shown)
    {
        if (shown is null)
        {
            builder.OpenElement(328, "div");
            builder.AddAttribute(329, "class", "gvm-card");
            builder.AddMarkupContent(330, "<span class=\"gvm-sh\">Nothing written yet</span> ");
            builder.OpenElement(331, "span");
            builder.AddAttribute(332, "class", "gv-k");
            // Versions taken from the file's history have no text, so the message explains why
            // nothing can be read.
            builder.AddContent(333, d.Versions.Any(v => v.FromHistory)
                ? "Only its earlier versions are listed, from its file's version history, and they have no text. Write the policy here, or import the file it is kept in now."
                : "This policy has no version. Write it here, or import the file it is kept in now.");
            builder.CloseElement();
            // The write and import buttons appear only for viewers who can change the register,
            // when there is no draft and the policy is not archived.
            if (Index.Viewer.CanChange && d.Draft is null && !GovIndex.IsArchived(d))
            {
                builder.OpenElement(334, "span");
                builder.AddAttribute(335, "class", "gvp-fix");
                Button(builder, 336, "Write it here", Click(StartDraftAsync), _busy, "accent");
                builder.AddMarkupContent(343, " ");
                Button(builder, 344, "Import a file", Click(() => OnImport.InvokeAsync(d.Id)));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (!shown.HasText)
        {
            builder.OpenElement(349, "div");
            builder.AddAttribute(350, "class", "gvm-card");
            builder.OpenElement(351, "span");
            builder.AddAttribute(352, "class", "gvm-sh");
            builder.AddContent(353, GovernanceRules.VersionName(shown.Number));
            builder.AddContent(354, " is a file");
            builder.CloseElement();
            builder.AddMarkupContent(355, " ");
            builder.OpenElement(356, "span");
            builder.AddAttribute(357, "class", "gv-k");
            builder.AddContent(358, "Approved by ");
            builder.AddContent(359, shown.ApprovedBy);
            builder.AddContent(360, ", ");
            builder.AddContent(361, GovIndex.Day(shown.ApprovedOn));
            builder.AddContent(362, ". Import it to keep its text here, where it is read and the next version is written from it. Its words are copied exactly and checked against the file.");
            builder.CloseElement();
            builder.AddMarkupContent(363, " ");
            builder.OpenElement(364, "span");
            builder.AddAttribute(365, "class", "gvp-fix");
            if (shown.File is { } file)
            {
                // The id is copied into a local so the click handler keeps this file's id.
                var fileId = file.Id;
                Button(builder, 366, "Open " + file.FileName, Click(() => OpenFileAsync(fileId)));
            }
            // Importing is offered only for the version in force, and only when the policy has no
            // draft and is not archived.
            if (Index.Viewer.CanChange && d.Draft is null && shown.Id == now?.Id && !GovIndex.IsArchived(d))
                Button(builder, 372, "Import its file", Click(() => OnImport.InvokeAsync(d.Id)), tone: "accent");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(378, "article");
            builder.AddAttribute(379, "class", "gvm-card");
            builder.AddAttribute(380, "aria-busy", _loadingText ? "true" : null);
            // With no text yet, the card shows a loader while loading and is otherwise left empty,
            // for example after a failed fetch.
            if (_text is { } text)
            {
                // The logo shows in the card only when it is flagged for in-app use and
                // GovPolicyExport can build an image source from it.
                if (_logo is { InApp: true } logo && GovPolicyExport.Source(logo) is { } source)
                {
                    builder.OpenElement(381, "img");
                    builder.AddAttribute(382, "class", "gvp-logo");
                    builder.AddAttribute(383, "src", source);
                    builder.AddAttribute(384, "alt", logo.OrganisationName ?? "The organisation's logo");
                    builder.CloseElement();
                }
                builder.OpenElement(385, "span");
                builder.AddAttribute(386, "class", "gvp-meta");
                builder.OpenElement(387, "span");
                builder.AddAttribute(388, "class", "gvm-sh");
                builder.AddContent(389, GovernanceRules.VersionName(text.Number));
                builder.CloseElement();
                builder.AddMarkupContent(390, " ");
                builder.OpenElement(391, "span");
                builder.AddAttribute(392, "class", "gv-k");
                builder.AddContent(393, Approval(text));
                builder.CloseElement();
                // The version is copied into a local for the click handler, which opens the
                // take-back dialog for that version.
                if (CanTakeBack(d, shown))
                {
                    var version = shown;
                    builder.OpenElement(394, "button");
                    builder.AddAttribute(395, "type", "button");
                    builder.AddAttribute(396, "class", "gv-btn");
                    builder.AddAttribute(397, "aria-label", "Mark " + GovernanceRules.VersionName(version.Number).ToLowerInvariant() + " as not approved yet");
                    builder.AddAttribute(398, "disabled", _busy);
                    builder.AddAttribute(399, "onclick", Click(() => OpenTakeBack(version)));
                    builder.AddContent(400, "Not approved yet");
                    builder.CloseElement();
                }
                builder.CloseElement();
                // A taken-back version gets its own band, and that band wins over the superseded
                // or not-live band. text.TakenBack holds the words shown in it.
                if (shown.TakenBack)
                {
                    builder.OpenElement(401, "div");
                    builder.AddAttribute(402, "class", "gvp-band");
                    builder.AddAttribute(403, "data-tone", "warn");
                    builder.AddAttribute(404, "role", "status");
                    builder.OpenElement(405, "span");
                    builder.AddAttribute(406, "class", "gvp-band-t");
                    builder.AddMarkupContent(407, "<b>This version was taken back as not approved, so it is not live</b> ");
                    builder.OpenElement(408, "span");
                    builder.AddAttribute(409, "class", "gv-k");
                    builder.AddContent(410, text.TakenBack);
                    builder.AddContent(411, " ");
                    builder.AddContent(412, now is null ? "No version is live until the Board approves one." : GovernanceRules.VersionName(now.Number) + " is the live policy.");
                    builder.CloseElement();
                    builder.CloseElement();
                    if (now is not null) Button(builder, 413, "Read the live version", Click(() => ShowVersionAsync(now)));
                    builder.CloseElement();
                }
                else if (shown.Id != now?.Id)
                {
                    builder.OpenElement(418, "div");
                    builder.AddAttribute(419, "class", "gvp-band");
                    builder.AddAttribute(420, "data-tone", "warn");
                    builder.AddAttribute(421, "role", "status");
                    builder.OpenElement(422, "span");
                    builder.AddAttribute(423, "class", "gvp-band-t");
                    builder.OpenElement(424, "b");
                    // A lower number than the live version reads as superseded; anything else
                    // reads as not live yet. For example, shown 2 with 3 live is superseded, while
                    // with nothing live the comparison is against 0, so it reads as not live yet.
                    builder.AddContent(425, shown.Number < (now?.Number ?? 0) ? "This version is superseded" : "This version is not live yet");
                    builder.CloseElement();
                    builder.AddMarkupContent(426, " ");
                    builder.OpenElement(427, "span");
                    builder.AddAttribute(428, "class", "gv-k");
                    builder.AddContent(429, now is null ? "No version is live." : GovernanceRules.VersionName(now.Number) + " is the live policy.");
                    builder.CloseElement();
                    builder.CloseElement();
                    if (now is not null) Button(builder, 430, "Read the live version", Click(() => ShowVersionAsync(now)));
                    builder.CloseElement();
                }
                builder.OpenComponent<GovPolicyText>(435);
                builder.AddComponentParameter(436, "Blocks", (IReadOnlyList<PolicyBlock>)text.Blocks);
                builder.AddComponentParameter(437, "Numbered", text.Numbered);
                builder.AddComponentParameter(438, "Summary", text.Summary);
                builder.AddComponentParameter(439, "Label", d.Title + ", " + GovernanceRules.VersionName(text.Number).ToLowerInvariant());
                builder.CloseComponent();
                // Notes the file the text was imported from.
                if (text.File is { } imported)
                {
                    builder.OpenElement(440, "span");
                    builder.AddAttribute(441, "class", "gvp-fix");
                    builder.OpenElement(442, "span");
                    builder.AddAttribute(443, "class", "gv-k");
                    builder.AddContent(444, "Imported from ");
                    builder.AddContent(445, imported.FileName);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else if (_loadingText)
            {
                builder.OpenComponent<DsStateLoading>(446);
                builder.AddComponentParameter(447, "Label", "Reading the policy");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Side panel with the details, the list of versions, and, for the board, the meetings the
    /// policy was discussed at.
    /// </summary>
    private void RenderAside(RenderTreeBuilder builder, GovDocumentDto d, GovVersionDto? now, GovVersionDto? shown)
    {
        builder.OpenElement(449, "aside");
        builder.AddAttribute(450, "class", "gvm-aside");
        builder.OpenElement(451, "div");
        builder.AddAttribute(452, "class", "gvm-card");
        builder.OpenElement(453, "span");
        builder.AddAttribute(454, "class", "gvp-pager");
        builder.AddMarkupContent(455, "<span class=\"gvm-sh\">Details</span>");
        if (Index.Viewer.CanChange) Button(builder, 456, "Edit details", Click(() => OnEdit.InvokeAsync(d.Id)));
        builder.CloseElement();
        Fact(builder, 462, "Area", d.Area);
        Fact(builder, 469, "Owner", Index.OwnerOf(d));
        // Authors only appear when Index gives a non-empty string.
        if (Index.AuthorsOf(d) is { Length: > 0 } authors) Fact(builder, 475, "Authors", authors);
        // The approver of the version in force comes first. Without one, a policy that has
        // versions reads "Not approved yet", and one with no versions falls back to the document's
        // own ApprovedBy.
        Fact(builder, 481, "Approved by", now?.ApprovedBy ?? (d.Versions.Count > 0 ? "Not approved yet" : d.ApprovedBy));
        // The next-review value gets the error tone when Index reports the review as overdue.
        Fact(builder, 488, "Next review", d.NextReview is { } next ? GovIndex.Day(next) : "As required", Index.ReviewOverdue(d) ? "error" : null);
        Fact(builder, 496, "Who reads it", GovIndex.IsArchived(d) ? "Governance only, while it is archived" : PolicyAudienceRules.Word(d.Readers, d.BoardOnly));
        // For an archived policy, the replacement's title is shown when known, "Another policy"
        // when only its id is set, and nothing otherwise.
        if (GovIndex.IsArchived(d) && (d.ReplacedByTitle ?? (d.ReplacedById.HasValue ? "Another policy" : null)) is { } replacedBy)
            Fact(builder, 502, "Replaced by", replacedBy);
        // The staff and clients line only applies to live-kind policies that are not archived. It
        // also depends on the centre's senior positions.
        if (d.Kind == GovDocumentKind.Policy && !GovIndex.IsArchived(d))
            Fact(builder, 508, "Staff and clients", GovernanceRules.StaffReadLine(d.BoardOnly, d.Readers, d.AcknowledgedOn, Index.Centre.SeniorPositions, Index.Centre.SeniorBasis));
        builder.CloseElement();
        builder.AddMarkupContent(514, " ");

        builder.OpenElement(515, "div");
        builder.AddAttribute(516, "class", "gvm-card");
        builder.AddMarkupContent(517, "<span class=\"gvm-sh\">Versions</span>");
        if (d.Versions.Count == 0) builder.AddMarkupContent(518, "<span class=\"gv-v\" data-none=\"1\">None yet</span>");
        builder.OpenElement(519, "div");
        builder.AddAttribute(520, "class", "gvp-vers");
        // Versions from the file's history are plain rows with no action. Every other version is a
        // button that reads its text or opens its file through ShowVersionAsync.
        foreach (var version in d.Versions)
        {
            if (version.FromHistory)
            {
                builder.OpenElement(521, "div");
                builder.AddAttribute(522, "class", "gvp-ver");
                builder.AddAttribute(523, "role", "group");
                builder.AddAttribute(524, "aria-label", $"Version {version.Number}, from the file's version history");
                builder.OpenElement(525, "span");
                builder.AddAttribute(526, "class", "gvp-vn");
                builder.AddContent(527, "V");
                builder.AddContent(528, version.Number);
                builder.CloseElement();
                builder.AddMarkupContent(529, " ");
                builder.OpenElement(530, "span");
                builder.AddAttribute(531, "class", "gvp-vt");
                builder.OpenElement(532, "span");
                builder.AddAttribute(533, "class", "gv-v");
                builder.AddContent(534, VersionState(d, version));
                builder.CloseElement();
                builder.AddMarkupContent(535, " ");
                builder.OpenElement(536, "span");
                builder.AddAttribute(537, "class", "gv-k");
                builder.AddContent(538, GovIndex.Day(version.ApprovedOn));
                // The history line is added only when PolicyHistory.Line gives text.
                builder.AddContent(539, PolicyHistory.Line(version.FileVersion, version.HistoryBy, version.ApprovedBy, version.WhatChanged) is { Length: > 0 } line ? " · " + line : "");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(540, " ");
                builder.AddMarkupContent(541, "<span class=\"gv-k\">No text</span>");
                builder.CloseElement();
            }
            else
            {
                // The version on screen is marked with data-on and aria-current.
                var isShown = shown?.Id == version.Id;
                builder.OpenElement(542, "button");
                builder.AddAttribute(543, "type", "button");
                builder.AddAttribute(544, "class", "gvp-ver");
                builder.AddAttribute(545, "data-on", isShown ? "1" : null);
                builder.AddAttribute(546, "aria-current", isShown ? "true" : null);
                builder.AddAttribute(547, "onclick", Click(() => ShowVersionAsync(version)));
                builder.OpenElement(548, "span");
                builder.AddAttribute(549, "class", "gvp-vn");
                builder.AddContent(550, "V");
                builder.AddContent(551, version.Number);
                builder.CloseElement();
                builder.AddMarkupContent(552, " ");
                builder.OpenElement(553, "span");
                builder.AddAttribute(554, "class", "gvp-vt");
                builder.OpenElement(555, "span");
                builder.AddAttribute(556, "class", "gv-v");
                builder.AddContent(557, VersionState(d, version));
                builder.CloseElement();
                builder.AddMarkupContent(558, " ");
                builder.OpenElement(559, "span");
                builder.AddAttribute(560, "class", "gv-k");
                builder.AddContent(561, version.DecisionRef is { } decision ? decision + " · " : "");
                builder.AddContent(562, GovIndex.Day(version.ApprovedOn));
                builder.AddContent(563, version.FileVersion is { Length: > 0 } fileVersion ? " · " + fileVersion + " in the file" : "");
                builder.AddContent(564, version.WhatChanged is { Length: > 0 } changed ? " · " + changed : "");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(565, " ");
                builder.OpenElement(566, "span");
                builder.AddAttribute(567, "class", "gvp-go");
                builder.AddContent(568, version.HasText ? "Read" : "File");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        // Only board viewers see the meetings, and only when the policy was discussed at one or
        // more of them.
        if (Index.Board && Index.DiscussedAt(GovRegister.Policies, d.Id) is { Count: > 0 } discussed)
        {
            builder.OpenElement(569, "div");
            builder.AddAttribute(570, "class", "gvm-card");
            builder.AddMarkupContent(571, "<span class=\"gvm-sh\">Discussed at</span>");
            foreach (var (meeting, item) in discussed)
            {
                // The meeting id is copied into a local so each row's click opens its own meeting.
                var meetingId = meeting.Id;
                builder.OpenElement(572, "button");
                builder.AddAttribute(573, "type", "button");
                builder.AddAttribute(574, "class", "gvm-arow gvm-arow1");
                builder.AddAttribute(575, "onclick", Click(() => OnTarget.InvokeAsync(new GovTarget("meeting", meetingId))));
                builder.OpenElement(576, "span");
                builder.AddAttribute(577, "class", "gvm-arowt");
                builder.OpenElement(578, "span");
                builder.AddAttribute(579, "class", "gv-v");
                builder.AddContent(580, "Item ");
                builder.AddContent(581, item.Number);
                builder.AddMarkupContent(582, " · ");
                builder.AddContent(583, item.Topic);
                builder.CloseElement();
                builder.AddMarkupContent(584, " ");
                builder.OpenElement(585, "span");
                builder.AddAttribute(586, "class", "gv-k");
                builder.AddContent(587, Index.MeetingName(meeting.Id));
                builder.AddContent(588, item.DecisionRef is { } decision ? " · " + decision : "");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Checks run in order: taken back, then from history, then in force (worded "Archived, was
    /// live" when archived), then a future start date compared with Index.Today. Anything left is
    /// superseded.
    /// </summary>
    private string VersionState(GovDocumentDto d, GovVersionDto v)
    {
        var now = Index.InForce(d);
        if (v.TakenBack) return "Taken back, not approved";
        if (v.FromHistory) return "Earlier version, from the file's history";
        if (now?.Id == v.Id) return GovIndex.IsArchived(d) ? "Archived, was live" : "Live";
        if (v.InForceFrom is { } from && from.Date > Index.Today) return "Live from " + GovIndex.Day(from);
        return "Superseded";
    }

    /// <summary>
    /// A taken-back version's text is worded as imported as approved. The decision reference and
    /// the start date are added only when present.
    /// </summary>
    private static string Approval(GovPolicyTextDto t) =>
        (t.TakenBack is null ? "Approved by " : "Imported as approved by ")
        + t.ApprovedBy + ", " + GovIndex.Day(t.ApprovedOn)
        + (t.DecisionRef is { } decision ? " (" + decision + ")" : "")
        + (t.InForceFrom is { } from ? " · live from " + GovIndex.Day(from) : "");

    /// <summary>
    /// Converts the UTC save time with NzClock and formats it as day, short month, year, then the
    /// 12-hour time with AM or PM, using the GovIndex.Nz culture.
    /// </summary>
    private static string Saved(DateTime savedAt) =>
        NzClock.FromUtc(savedAt).ToString("d MMM yyyy, h:mm tt", GovIndex.Nz);

    /// <summary>
    /// Exports the version shown in Read, which needs its text loaded. The sheet carries the title,
    /// version name, approval line, facts, blocks and logo.
    /// </summary>
    private async Task ExportShown()
    {
        if (_doc is not { } d || _text is not { } t) return;
        var logo = await ExportLogoAsync();
        _export?.Open(new GovPolicyExport.Sheet(d.Title, GovernanceRules.VersionName(t.Number), Approval(t), Facts(d),
            t.Blocks, t.Numbered, t.ApprovedOn, logo, t.Summary));
    }

    /// <summary>
    /// Exports the draft from the blocks the editor passed in. Numbering and summary come from the
    /// editor when there is one, then from the saved draft; numbering defaults to true when neither
    /// says.
    /// </summary>
    private async Task ExportDraft(IReadOnlyList<PolicyBlock> blocks)
    {
        if (_doc is not { } d || _draft is not { } draft) return;
        var logo = await ExportLogoAsync();
        _export?.Open(new GovPolicyExport.Sheet(d.Title,
            "Draft of " + GovernanceRules.VersionName(draft.Number).ToLowerInvariant() + ", not approved",
            "Not approved", Facts(d), blocks, _editor?.Numbered ?? draft.Numbered ?? true, null, logo,
            _editor?.InShort ?? draft.Summary));
    }

    /// <summary>
    /// Uses the logo already fetched. If that is null, it calls Logo again, so a logo added since
    /// the first call can still show up.
    /// </summary>
    private async Task<GovPolicyLogoDto?> ExportLogoAsync()
    {
        if (_logo is null)
            _logo = Logo is null ? null : await Logo();
        return _logo;
    }

    /// <summary>
    /// The facts printed on an exported sheet: area, owner and next review, with "As required" when
    /// no review date is set.
    /// </summary>
    private List<(string, string)> Facts(GovDocumentDto d) =>
    [
        ("Area", d.Area),
        ("Owner", Index.OwnerOf(d)),
        ("Next review", d.NextReview is { } next ? GovIndex.Day(next) : "As required"),
    ];
}
