/*
 * Shows one payment-information record for review and lets a reviewer correct it in place. The
 * render tree is built by hand and covers these sections in order: the arrangement, the bank
 * account, the attached documents, a review block, the part paid to IRD, the contractor, and a
 * decision bar. Per-record state is rebuilt in OnParametersSetAsync only when a different Panel
 * object arrives; the user's rights are read once, and documents are loaded for records the review
 * reaches. Typed corrections collect in two dictionaries, become requests in the two save methods,
 * and run through SaveAsync. SaveAsync reports status and then tells the host and, outside a
 * window, the popout hub. Unsaved-work tracking is registered in OnInitialized and released in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// Review of a client's payment arrangement with a payee: the arrangement, the bank account, the
/// documents carrying it, any part paid to IRD and the contractor, with corrections in place for a
/// reviewer.
/// </summary>
public class PaymentPanelView : ComponentBase, IDisposable
{
    /// <summary>The record the panel is about.</summary>
    [Parameter, EditorRequired] public PaymentPanel? Panel { get; set; }

    /// <summary>True when the person can open a company in the Clients module. False hides the link.</summary>
    [Parameter] public bool CanOpenContractor { get; set; }

    /// <summary>True when this panel is a window's own copy of a record that is open in the workbench, not something it was handed. The caller knows; a flag on the record could not say which page holds the one being edited.</summary>
    [Parameter] public bool Windowed { get; set; }

    /// <summary>True when this panel is in the workbench and is not in its own window.</summary>
    [Parameter] public bool CanPopOut { get; set; }

    /// <summary>Opens this panel in its own window.</summary>
    [Parameter] public EventCallback OnPopOut { get; set; }

    /// <summary>In its own window, true to show the back chevron. The workbench always shows it.</summary>
    [Parameter] public bool CanBack { get; set; } = true;

    /// <summary>Goes back to wherever the panel was opened from.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>True when the person can review it.</summary>
    [Parameter] public bool CanReview { get; set; }

    /// <summary>True when the person can finance it, once management has passed it.</summary>
    [Parameter] public bool CanFinance { get; set; }

    /// <summary>
    /// Review actions need both the person's right and the record's own ReviewReaches flag. This
    /// flag feeds the review state, the correction gate and each document's state. It dereferences
    /// Panel, so it must not be read before a Panel is set.
    /// </summary>
    private bool ReviewsHere => CanReview && Panel!.Source.ReviewReaches;

    /// <summary>Opens a company in the Clients module.</summary>
    [Parameter] public EventCallback<int> OnOpenContractor { get; set; }

    /// <summary>Tells the host a decision was written.</summary>
    [Parameter] public EventCallback OnDecided { get; set; }

    /// <summary>Tells the host the record was corrected, with the id of the payment information.</summary>
    [Parameter] public EventCallback<int> OnCorrected { get; set; }

    /// <summary>The window's lifetime; its close ends the tracking of unsaved work.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The kind key under which changes to this record are raised on the popout hub.
    /// </summary>
    public const string PaymentKind = "payee";

    /// <summary>
    /// The Panel instance the current state was built for. It is compared by reference, so a new
    /// object with the same id still counts as a new record and resets everything.
    /// </summary>
    private PaymentPanel? _for;
    /// <summary>
    /// The registration returned by Editors.Track, which Dispose releases.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// The tracker calls this lambda and gets a title while there is unsaved work, otherwise null.
    /// Work counts only while the review has no Outcome, and then only if one of these holds: a
    /// non-blank return reason; review fields that differ from the fingerprint taken when the
    /// record opened; or an open correction with something typed. Before the first
    /// OnParametersSetAsync, _review is null and the pattern fails, so nothing is reported. Without
    /// a cascading lifetime, the default token is passed.
    /// </summary>
    protected override void OnInitialized() =>
        // A review note, a changed checklist or a correction half typed counts as abandoned work when
        // the panel goes.
        _tracked = Editors.Track(() => _review is { Outcome: null } review
            && ((review.Returning && review.Reason.Trim().Length > 0)
                || ReviewTyping(review) != _reviewOpenedAs
                || (_correcting && _edits.Count > 0)
                || (_correctingContractor && _contractorEdits.Count > 0))
            ? "Payment information review" : null, Lifetime?.Closed ?? default);

    /// <summary>
    /// Ends the tracking registration. It is null only if OnInitialized never ran.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// Sequence numbers are literal constants tied to each source position so Blazor's diff can
    /// match frames between renders. A loop body reuses its numbers on every pass, which Blazor
    /// allows. A newly added frame needs a number of its own.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Panel is required, and every read below assumes it has been set.
        var panel = Panel!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fp fp-stack");

        // A file opened from the list sits over the panel.
        if (_openDocument is { } doc)
        {
            // A file chosen from the documents list is drawn first, over the rest of the stack.
            // Verifying is true only while that same file's verify call is out, so its button can
            // show it is busy.
            builder.OpenComponent<PaymentDocumentScreen>(2);
            builder.AddComponentParameter(3, "Row", doc);
            builder.AddComponentParameter(4, "Verifying", _verifying == doc.DocumentId);
            // Closing only clears the field. Because the callback is created against this
            // component, the panel redraws without the screen.
            builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, () => { _openDocument = null; }));
            // Uses the same VerifyAsync as the list button, so a verify started from either place
            // blocks the other.
            builder.AddComponentParameter(6, "OnVerify", EventCallback.Factory.Create(this, () => VerifyAsync(doc.DocumentId)));
            builder.CloseComponent();
        }

        // Given the client's id, not the payment-information id shown in the head.
        builder.OpenComponent<RecordOpen>(7);
        builder.AddComponentParameter(8, "Kind", "Client");
        builder.AddComponentParameter(9, "Id", panel.Source.ServiceClientId);
        builder.CloseComponent();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "fp-card");

        // Head: back, title, flags, record id and pop-out.
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "fp-head");
        // The back button shows in the workbench whatever CanBack says. In a window it shows only
        // when CanBack is true. So Windowed=false always shows it, and Windowed=true with
        // CanBack=false hides it.
        if (!Windowed || CanBack)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "fp-back");
            builder.AddAttribute(18, "title", "Back to payment information (Alt+←)");
            builder.AddAttribute(19, "aria-label", "Back to payment information");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
            builder.AddMarkupContent(21, "‹");
            builder.CloseElement();
        }
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "fp-titles");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "fp-title-row");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "fp-title");
        builder.AddContent(28, panel.Title);
        builder.CloseElement();
        // One chip per flag on the record. A tone that FundingTones.Key cannot map comes back null
        // and falls back to "neutral".
        foreach (var flag in panel.Flags)
        {
            builder.OpenComponent<DsChip>(29);
            builder.AddComponentParameter(30, "Label", flag.Label);
            builder.AddComponentParameter(31, "Tone", FundingTones.Key(flag.Tone) ?? "neutral");
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.OpenElement(33, "span");
        builder.AddAttribute(34, "class", "fp-k");
        builder.AddContent(35, panel.Subline);
        builder.CloseElement();
        builder.OpenComponent<DsRecordId>(37);
        builder.AddComponentParameter(38, "Kind", "Payment information");
        builder.AddComponentParameter(39, "Id", panel.Id);
        builder.CloseComponent();
        builder.CloseElement();
        // Pop-out is offered only in the workbench, never on a window's own copy.
        if (!Windowed && CanPopOut)
        {
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "class", "fp-pop");
            builder.AddAttribute(43, "title", "Open this record in its own window");
            builder.AddAttribute(44, "aria-label", "Open this record in its own window");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPopOut));
            builder.OpenComponent<DsStrokeIcon>(46);
            builder.AddComponentParameter(47, "Kind", "popout");
            builder.AddComponentParameter(48, "Size", "15px");
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "fp-scroller");

        // Payment arrangement.
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "fp-sec");
        builder.AddAttribute(54, "data-first", "1");
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "fp-sh");
        builder.AddMarkupContent(57, "<span class=\"fp-st\">Payment arrangement</span>");
        builder.OpenComponent<DsInfoTip>(58);
        builder.AddComponentParameter(59, "Label", "About the scope");
        builder.AddComponentParameter(60, "Text", "The rate, the account and the reference belong to this client's arrangement with the payee. The record is the client's, not a service line's or a service authorisation's, so it is the same on every one of them the client has.");
        builder.CloseComponent();
        builder.OpenComponent<DsChip>(62);
        builder.AddComponentParameter(63, "Label", "Scoped to the client");
        builder.CloseComponent();
        builder.AddMarkupContent(64, "<span class=\"fp-sp\"></span>");
        // When CanCorrect is false the fragment is null and nothing is drawn. The same toggle
        // appears in the bank section too, and both flip the one _correcting flag, so both
        // sections enter and leave editing together.
        builder.AddContent(65, CorrectionToggle);
        builder.CloseElement();
        // The arrangement and bank lists share one _edits dictionary. That is why a single save
        // builds one request from keys typed in either section.
        builder.OpenComponent<FundingCorrectableList>(67);
        builder.AddComponentParameter(68, "Fields", panel.Arrangement);
        builder.AddComponentParameter(69, "Editing", _correcting);
        builder.AddComponentParameter(70, "Edits", _edits);
        builder.CloseComponent();
        // The approval footer appears only when the record carries an approved line.
        if (panel.ApprovedLine is { } approved)
        {
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "fp-foot");
            builder.AddMarkupContent(73, "<span aria-hidden=\"true\">✓</span>");
            builder.OpenElement(74, "span");
            builder.AddContent(75, approved);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Bank account.
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "fp-sec");
        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "fp-sh");
        builder.AddMarkupContent(81, "<span class=\"fp-st\">Bank account</span><span class=\"fp-sp\"></span>");
        builder.AddContent(82, CorrectionToggle);
        builder.CloseElement();
        // The name-mismatch warning is drawn above the bank fields whenever the record reports
        // one, whether or not a correction is open.
        if (panel.NameMismatchLine is { } mismatch)
        {
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "fp-foot fp-foot-first fp-gap-bottom");
            builder.AddAttribute(85, "data-tone", "warn");
            builder.AddMarkupContent(86, "<span aria-hidden=\"true\">▲</span>");
            builder.OpenElement(87, "span");
            builder.AddContent(88, mismatch);
            builder.CloseElement();
            builder.CloseElement();
        }
        // This note about what a correction does shows only while editing.
        if (_correcting)
        {
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "fp-foot fp-foot-first fp-gap-bottom");
            builder.AddMarkupContent(91, "<span aria-hidden=\"true\">↗</span>");
            builder.OpenElement(92, "span");
            builder.AddContent(93, "A correction is saved to the record and clears the checks read against it — a tick given before the change was about a different value. The submitter is not sent back for a transposed digit.");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenComponent<FundingCorrectableList>(94);
        builder.AddComponentParameter(95, "Fields", panel.Bank);
        builder.AddComponentParameter(96, "Editing", _correcting);
        builder.AddComponentParameter(97, "Edits", _edits);
        builder.CloseComponent();
        if (_correcting)
        {
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "fp-decide fp-gap-top");
            // A validation or save error is shown with role alert so it is announced. Without one,
            // an empty span of the same class takes its place.
            if (_correctionError is { } correctionError)
            {
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "fp-k fp-gate");
                builder.AddAttribute(102, "role", "alert");
                builder.AddContent(103, correctionError);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(104, "<span class=\"fp-gate\"></span>");
            }
            builder.OpenElement(105, "button");
            builder.AddAttribute(106, "type", "button");
            builder.AddAttribute(107, "class", "fp-btn");
            // Both buttons are disabled while a save is running, so a second save cannot start on
            // top of the first.
            builder.AddAttribute(108, "disabled", _saving);
            // CancelCorrection toggles. It is reached only while _correcting is true, so it always
            // closes the correction and drops the edits.
            builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelCorrection));
            builder.AddContent(110, "Cancel");
            builder.CloseElement();
            builder.OpenElement(112, "button");
            builder.AddAttribute(113, "type", "button");
            builder.AddAttribute(114, "class", "fp-btn");
            builder.AddAttribute(115, "data-primary", "1");
            builder.AddAttribute(116, "disabled", _saving);
            builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCorrectionAsync));
            builder.AddContent(118, "Save the correction");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Documents, only for work the review reaches.
        if ((panel.RequiredDocuments.Count > 0 || _documents.Count > 0) && panel.Source.ReviewReaches)
        {
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "fp-sec");
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "fp-sh");
            builder.AddMarkupContent(123, "<span class=\"fp-st\">Documents</span>");
            builder.OpenComponent<DsChip>(124);
            builder.AddComponentParameter(125, "Label", DocumentCount);
            builder.CloseComponent();
            builder.CloseElement();
            // Loading takes precedence over a failure, and a failure over the rows. This keeps a
            // half-read or stale list from being drawn.
            if (_documentsLoading)
            {
                builder.AddMarkupContent(126, "<span class=\"fp-k\">Reading the attached files…</span>");
            }
            else if (_documentsFailure is { } documentsFailure)
            {
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "class", "fp-foot");
                builder.AddAttribute(129, "data-tone", "warn");
                builder.AddMarkupContent(130, "<span aria-hidden=\"true\">▲</span>");
                builder.OpenElement(131, "span");
                builder.AddContent(132, documentsFailure);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // DocumentRows is a lazy iterator, so the rows are recomputed from _documents and
                // the checklist on every render.
                foreach (var row in DocumentRows)
                {
                    builder.OpenElement(133, "div");
                    builder.AddAttribute(134, "class", "fp-drow");
                    // Only rows backed by a file can be opened. A missing checklist item has no
                    // File and is drawn as plain text.
                    if (row.File is { } file)
                    {
                        builder.OpenElement(135, "button");
                        builder.AddAttribute(136, "type", "button");
                        builder.AddAttribute(137, "class", "fp-drow-body fp-docname");
                        builder.AddAttribute(138, "title", "Open the file over the record");
                        // Setting _openDocument makes the next render draw the document screen at
                        // the top of the stack.
                        builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _openDocument = file; }));
                        builder.OpenElement(140, "span");
                        builder.AddAttribute(141, "class", "fp-v");
                        builder.AddContent(142, row.Name);
                        builder.CloseElement();
                        builder.OpenElement(143, "span");
                        builder.AddAttribute(144, "class", "fp-k");
                        builder.AddContent(145, row.Meta);
                        builder.CloseElement();
                        builder.CloseElement();
                        // CanVerify was fixed when the row was built: the document state must
                        // allow it and the review must have no Outcome yet.
                        if (file.CanVerify)
                        {
                            builder.OpenElement(146, "button");
                            builder.AddAttribute(147, "type", "button");
                            builder.AddAttribute(148, "class", "fp-btn");
                            // Only the file being verified is disabled. Other verify buttons stay
                            // clickable, but VerifyAsync ignores them while any verify is out.
                            builder.AddAttribute(149, "disabled", _verifying == file.DocumentId);
                            builder.AddAttribute(150, "title", "Record that you have read this file and it is what the record says it is");
                            builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VerifyAsync(file.DocumentId)));
                            builder.AddContent(152, "Mark verified");
                            builder.CloseElement();
                        }
                        builder.OpenElement(153, "button");
                        builder.AddAttribute(154, "type", "button");
                        builder.AddAttribute(155, "class", "fp-btn");
                        builder.AddAttribute(156, "title", "Open this file in its own window");
                        builder.AddAttribute(157, "aria-label", "Open " + row.Name + " in its own window");
                        // Downloads the file and hands it to the file opener, leaving the panel
                        // and any open screen as they are.
                        builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopDocumentAsync(file.DocumentId)));
                        builder.OpenComponent<DsStrokeIcon>(159);
                        builder.AddComponentParameter(160, "Kind", "popout");
                        builder.AddComponentParameter(161, "Size", "13px");
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(162, "span");
                        builder.AddAttribute(163, "class", "fp-drow-body");
                        builder.OpenElement(164, "span");
                        builder.AddAttribute(165, "class", "fp-v");
                        builder.AddContent(166, row.Name);
                        builder.CloseElement();
                        builder.OpenElement(167, "span");
                        builder.AddAttribute(168, "class", "fp-k");
                        builder.AddContent(169, row.Meta);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenComponent<DsChip>(170);
                    builder.AddComponentParameter(171, "Label", row.State);
                    builder.AddComponentParameter(172, "Tone", row.Tone ?? "neutral");
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                // This line carries failures from both verifying and popping a file out, since
                // both write _verifyFailure.
                if (_verifyFailure is { } verifyFailure)
                {
                    builder.OpenElement(173, "div");
                    builder.AddAttribute(174, "class", "fp-foot");
                    builder.AddAttribute(175, "data-tone", "warn");
                    builder.AddMarkupContent(176, "<span aria-hidden=\"true\">▲</span>");
                    builder.OpenElement(177, "span");
                    builder.AddContent(178, verifyFailure);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        // The review block and the decision bar share the same _review object. Changed redraws
        // this panel after the block alters that state, which CanCorrect and the document rows
        // also read.
        builder.OpenComponent<PaymentReviewBlock>(179);
        builder.AddComponentParameter(180, "Panel", panel);
        builder.AddComponentParameter(181, "State", _review);
        builder.AddComponentParameter(182, "Changed", EventCallback.Factory.Create(this, StateHasChanged));
        // Comes from the rights read once per component, not from the record.
        builder.AddComponentParameter(183, "CanEditRecord", _canEditRecord);
        builder.CloseComponent();

        // Part paid to IRD.
        if (panel.PayIrd)
        {
            builder.OpenElement(184, "div");
            builder.AddAttribute(185, "class", "fp-sec");
            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "class", "fp-sh");
            builder.AddMarkupContent(188, "<span class=\"fp-st\">Part paid to IRD</span>");
            builder.OpenComponent<DsInfoTip>(189);
            builder.AddComponentParameter(190, "Label", "About the IRD payment");
            builder.AddComponentParameter(191, "Text", "A small part of the contractor’s invoice is paid to IRD in their name. The rest is paid to the contractor as usual.");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenComponent<FundingFieldList>(193);
            builder.AddComponentParameter(194, "Fields", panel.Ird);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Contractor.
        builder.OpenElement(195, "div");
        builder.AddAttribute(196, "class", "fp-sec");
        builder.OpenElement(197, "div");
        builder.AddAttribute(198, "class", "fp-sh");
        builder.AddMarkupContent(199, "<span class=\"fp-st\">Contractor</span><span class=\"fp-sp\"></span>");
        // The contractor correction link needs the same CanCorrect gate and also at least one
        // payee record field to edit.
        if (CanCorrect && panel.PayeeRecord.Count > 0)
        {
            builder.OpenElement(200, "button");
            builder.AddAttribute(201, "type", "button");
            builder.AddAttribute(202, "class", "fp-slink");
            builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleContractorCorrection));
            builder.AddContent(204, _correctingContractor ? "Cancel" : "Correct these details");
            builder.CloseElement();
        }
        // The contractor link needs both the right to open companies and a contractor id on the
        // record. The id is captured for the callback.
        if (CanOpenContractor && panel.ContractorId is int contractorId)
        {
            builder.OpenElement(205, "button");
            builder.AddAttribute(206, "type", "button");
            builder.AddAttribute(207, "class", "fp-slink");
            builder.AddAttribute(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenContractor.InvokeAsync(contractorId)));
            builder.AddMarkupContent(209, "Contractor record ›");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(211, "div");
        builder.AddAttribute(212, "class", "fp-drow");
        builder.OpenElement(213, "span");
        builder.AddAttribute(214, "class", "fp-av");
        builder.AddContent(215, panel.PayeeAbbr);
        builder.CloseElement();
        builder.OpenElement(217, "span");
        builder.AddAttribute(218, "class", "fp-drow-body");
        builder.OpenElement(219, "span");
        builder.AddAttribute(220, "class", "fp-v");
        builder.AddContent(221, panel.Payee);
        builder.CloseElement();
        builder.OpenElement(222, "span");
        builder.AddAttribute(223, "class", "fp-k");
        builder.AddContent(224, panel.PayeeMeta);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Without payee record fields, only the avatar line is shown and the contractor cannot be
        // corrected here.
        if (panel.PayeeRecord.Count > 0)
        {
            builder.OpenElement(225, "div");
            builder.AddAttribute(226, "class", "fp-gap-top");
            builder.OpenComponent<FundingCorrectableList>(227);
            builder.AddComponentParameter(228, "Fields", panel.PayeeRecord);
            builder.AddComponentParameter(229, "Editing", _correctingContractor);
            builder.AddComponentParameter(230, "Edits", _contractorEdits);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(232, "div");
            builder.AddAttribute(233, "class", "fp-foot");
            builder.AddMarkupContent(234, "<span aria-hidden=\"true\">↗</span>");
            builder.OpenElement(235, "span");
            // While a contractor correction is open, the footer swaps to the record's correcting
            // text.
            builder.AddContent(236, _correctingContractor ? panel.PayeeCorrectingFoot : panel.PayeeRecordFoot);
            builder.CloseElement();
            builder.CloseElement();
            if (_correctingContractor)
            {
                builder.OpenElement(237, "div");
                builder.AddAttribute(238, "class", "fp-decide fp-gap-top");
                if (_contractorError is { } contractorError)
                {
                    builder.OpenElement(239, "span");
                    builder.AddAttribute(240, "class", "fp-k fp-gate");
                    builder.AddAttribute(241, "role", "alert");
                    builder.AddContent(242, contractorError);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(243, "<span class=\"fp-gate\"></span>");
                }
                builder.OpenElement(244, "button");
                builder.AddAttribute(245, "type", "button");
                builder.AddAttribute(246, "class", "fp-btn");
                builder.AddAttribute(247, "disabled", _saving);
                // This Cancel uses the toggle. Since it is drawn only while _correctingContractor
                // is true, it always closes and drops the contractor edits.
                builder.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleContractorCorrection));
                builder.AddContent(249, "Cancel");
                builder.CloseElement();
                builder.OpenElement(251, "button");
                builder.AddAttribute(252, "type", "button");
                builder.AddAttribute(253, "class", "fp-btn");
                builder.AddAttribute(254, "data-primary", "1");
                builder.AddAttribute(255, "disabled", _saving);
                builder.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveContractorAsync));
                builder.AddContent(257, "Save to their record");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();

        // Acted reports whether a decision was actually written. ActedAsync redraws in either case
        // and notifies others only when it was.
        builder.OpenComponent<PaymentDecisionBar>(259);
        builder.AddComponentParameter(260, "State", _review);
        builder.AddComponentParameter(261, "SubmittedFirst", panel.SubmittedFirst);
        builder.AddComponentParameter(262, "Acted", EventCallback.Factory.Create<bool>(this, ActedAsync));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Null until the first OnParametersSetAsync, and replaced each time a different record opens.
    /// </summary>
    private PaymentReviewState? _review;
    /// <summary>
    /// The review fingerprint taken when the record opened. The tracker reports unsaved work while
    /// the current fingerprint differs from it.
    /// </summary>
    private string _reviewOpenedAs = "";

    /// <summary>
    /// Sorting the checked items ordinally makes the fingerprint ignore tick order, so ticking "b"
    /// then "a" matches a record opened with "a","b". Outcome and the return reason are not part of
    /// it; the tracker checks the reason separately.
    /// </summary>
    private static string ReviewTyping(PaymentReviewState review) =>
        FormFingerprint.Of(new
        {
            Checked = review.Checked.Order(System.StringComparer.Ordinal).ToList(),
            review.Addressee, review.Rule, review.Limit, review.Period, review.ProviderClaims, review.EffectiveFrom,
        });

    // Corrections — of the payment information and of the contractor record — belong to a review that
    // is still open, in a state a manager decides, on a host that listens for the change.
    private bool CanCorrect =>
        ReviewsHere && PaymentReviewRules.ManagerDecides(Panel!.ReviewStatus) && _review is { Outcome: null }
        && OnCorrected.HasDelegate;

    /// <summary>The link that opens or closes the correction, for a person who may correct.</summary>
    private RenderFragment? CorrectionToggle => CanCorrect
        ? builder =>
        {
            // Drawn only when CanCorrect holds. The label reads Cancel while the correction is
            // open.
            builder.OpenElement(263, "button");
            builder.AddAttribute(264, "type", "button");
            builder.AddAttribute(265, "class", "fp-slink");
            builder.AddAttribute(266, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCorrection));
            builder.AddContent(267, _correcting ? "Cancel" : "Correct these details");
            builder.CloseElement();
        }
        : null;

    /// <summary>
    /// Typed values for the arrangement and bank rows, keyed by the row keys the save reads
    /// ("acctName", "account", "particulars", "code", "reference", "purpose", "rate", "frequency").
    /// The dictionary is handed by reference to both correctable lists, and it is cleared rather
    /// than replaced so the lists keep the same instance.
    /// </summary>
    private readonly Dictionary<string, string> _edits = new();
    /// <summary>
    /// Typed contractor values, keyed "company", "phone", "email" and "first".
    /// </summary>
    private readonly Dictionary<string, string> _contractorEdits = new();

    /// <summary>The documents attached to this record.</summary>
    private List<DocumentListDto> _documents = new();

    /// <summary>Opens or closes the correction of the arrangement and the bank account, dropping what was typed.</summary>
    private void ToggleCorrection()
    {
        // Opening and closing both drop what was typed and any error, so a reopened correction
        // always starts empty.
        _correcting = !_correcting;
        _edits.Clear();
        _correctionError = null;
    }

    /// <summary>
    /// Only reachable while a correction is open, so the toggle always closes it.
    /// </summary>
    private void CancelCorrection() => ToggleCorrection();

    private void ToggleContractorCorrection()
    {
        // The contractor counterpart of ToggleCorrection, with its own flag, dictionary and error.
        _correctingContractor = !_correctingContractor;
        _contractorEdits.Clear();
        _contractorError = null;
    }

    /// <summary>The value typed for a row, or null when the row was not changed.</summary>
    private string? Edited(Dictionary<string, string> edits, string key) => edits.TryGetValue(key, out var value) ? value : null;

    /// <summary>
    /// Builds one request from what was typed and validates it. Any validation error sets
    /// _correctionError and returns without calling the API, which leaves the correction open with
    /// its edits.
    /// </summary>
    private async Task SaveCorrectionAsync()
    {
        // Saving with nothing typed just closes the correction, with no API call.
        if (_edits.Count == 0) { ToggleCorrection(); return; }

        // Rows that were not touched give null fields, so the request carries only what changed.
        var request = new PaymentCorrectionRequest
        {
            BankAccountName = Edited(_edits, "acctName"),
            BankAccount = Edited(_edits, "account"),
            Particulars = Edited(_edits, "particulars"),
            Code = Edited(_edits, "code"),
            Reference = Edited(_edits, "reference"),
        };

        if (Edited(_edits, "purpose") is { } purposeText)
        {
            // The purpose is matched by its display label. A label matching no member leaves
            // FirstOrDefault at the enum's default value, which is treated as no pick.
            var purpose = System.Enum.GetValues<FundingPurpose>()
                .FirstOrDefault(p => FundingPurposeText.Label(p) == purposeText);
            if (purpose == default) { _correctionError = "Pick the funding purpose."; return; }
            request.FundingPurpose = purpose;
        }
        if (Edited(_edits, "rate") is { } rateText)
        {
            // Dollar signs and commas are stripped, so "$1,250.00" becomes 1250.00. A field
            // cleared to blank saves a rate of 0, and a negative or unreadable value stops the
            // save.
            var cleaned = rateText.Replace("$", string.Empty).Replace(",", string.Empty).Trim();
            if (cleaned.Length == 0) request.Rate = 0m;
            else if (decimal.TryParse(cleaned, out var rate) && rate >= 0) request.Rate = rate;
            else { _correctionError = "A rate reads like 38.50."; return; }
        }
        // Frequency text that Enum.TryParse cannot read leaves Frequency unset, and the save goes
        // on without it.
        if (Edited(_edits, "frequency") is { } frequencyText
            && System.Enum.TryParse<Frequency>(frequencyText, out var frequency))
            request.Frequency = frequency;

        // The account's shape is checked before it is written.
        if (request.BankAccount is { Length: > 0 } typedAccount && BankAccountRules.Problem(typedAccount, 0) is { } problem)
        {
            // A non-empty typed account that BankAccountRules reports on stops the save with that
            // message. An account left untouched or cleared to empty skips the check.
            _correctionError = problem;
            return;
        }

        // SaveAsync reports a failure through the lambda, which lands it in the inline error under
        // the bank fields.
        await SaveAsync("Payment details", () => Api.CorrectPaymentArrangementAsync(Panel!.Id, request), message => _correctionError = message);
    }

    /// <summary>
    /// Saves the contractor's contact details from _contractorEdits through the same SaveAsync path
    /// as the payment correction.
    /// </summary>
    private async Task SaveContractorAsync()
    {
        // As with the payment correction, saving nothing closes the editor without a call.
        if (_contractorEdits.Count == 0) { ToggleContractorCorrection(); return; }

        // Untouched contact fields stay null in the request.
        var request = new PayeeContactCorrectionRequest
        {
            CompanyName = Edited(_contractorEdits, "company"),
            Phone = Edited(_contractorEdits, "phone"),
            Email = Edited(_contractorEdits, "email"),
        };
        // One typed line, divided the way the import divides a name across the two fields it fills.
        if (Edited(_contractorEdits, "first") is { } who)
        {
            // The name is trimmed before the split, so surrounding spaces do not end up in either
            // part.
            var (first, last) = PayeePrefillRules.SplitPersonName(who.Trim());
            request.FirstName = first;
            request.LastName = last;
        }
        // Errors go to _contractorError, which is shown in the contractor section rather than the
        // bank one.
        await SaveAsync("Payee contact", () => Api.CorrectPayeeContactAsync(Panel!.Id, request), message => _contractorError = message);
    }

    /// <summary>
    /// Runs a correction and then says the record changed, to the host and to the open lists.
    /// </summary>
    private async Task SaveAsync(string title, System.Func<Task> write, System.Action<string> fail)
    {
        // Disables the Cancel and Save buttons. The finally block clears it whether the write
        // succeeds or throws.
        _saving = true;
        // The status entry is disposed when the method leaves, after either outcome has been
        // reported to it.
        using var status = SaveStatus.Begin(title);
        try
        {
            // The order is write, report success, tell the host, tell the hub. A throw at any of
            // these steps, including from the host's handler, goes to the catch and is reported as
            // a failure.
            await write();
            await status.SucceededAsync();
            // The id is read before the host runs, so the hub is told about the record that was
            // saved even if the host's handler hands in a different Panel.
            var id = Panel!.Id;
            await OnCorrected.InvokeAsync(id);
            Tell(id);
        }
        catch (System.Exception ex)
        {
            // The same user message goes to the inline error and to the status entry. The editor
            // stays open with its edits so they can be fixed and saved again.
            fail(ex.ToUserMessage());
            await status.FailedAsync(ex.ToUserMessage());
        }
        finally { _saving = false; }
    }

    private bool _correcting;
    private bool _correctingContractor;
    /// <summary>
    /// True while a correction write is out.
    /// </summary>
    private bool _saving;
    private string? _correctionError;
    private string? _contractorError;

    private bool _documentsLoading;
    private string? _documentsFailure;
    /// <summary>
    /// The id of the file whose verify call is out. Any non-null value also stops a second verify
    /// from starting.
    /// </summary>
    private System.Guid? _verifying;
    private string? _verifyFailure;
    /// <summary>
    /// The file shown over the panel, or null when none is open.
    /// </summary>
    private PaymentDocumentScreen.Document? _openDocument;
    /// <summary>
    /// Set from the user's rights on the first parameters pass and kept for the life of the
    /// component.
    /// </summary>
    private bool _canEditRecord;
    /// <summary>
    /// Guards the rights read so it happens once per component.
    /// </summary>
    private bool _keysRead;

    /// <summary>
    /// Resets state when a different record arrives, reads the rights on the first pass, and then
    /// loads the new record's documents.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The state is only rebuilt when the panel is a different record rather than a re-render of
        // the one already open.
        var opening = !ReferenceEquals(_for, Panel) ? Panel : null;
        // A re-render with the same Panel instance skips the reset, which keeps any open
        // correction, typed edits and the loaded documents.
        if (opening is not null)
        {
            _for = Panel;
            // ReviewsHere and CanFinance are captured when the record opens. A later change to
            // CanReview or CanFinance alone does not rebuild the review state.
            _review = new PaymentReviewState(Panel!, Api, ReviewsHere, CanFinance);
            // The fingerprint baseline for the tracker, taken before anything is typed.
            _reviewOpenedAs = ReviewTyping(_review);
            _correcting = _correctingContractor = false;
            _edits.Clear();
            _contractorEdits.Clear();
            _correctionError = _contractorError = null;
            _openDocument = null;
            // A new empty list, so the previous record's files are not shown under this one.
            _documents = new List<DocumentListDto>();
            _documentsFailure = null;
            // A read still out for the record before is dropped when it returns, so its loading line goes now.
            _documentsLoading = false;
            // Also clears a pop-out failure, since both share this line.
            _verifyFailure = null;
        }

        // Once per component, not once per record opened.
        if (!_keysRead)
        {
            // The flag is set before the await, so a parameters pass that arrives during the await
            // does not read the rights again.
            _keysRead = true;
            try
            {
                var permissions = await Api.GetCurrentUserPermissionsAsync();
                // Corrections are allowed for an administrator or for a holder of the
                // funding-manage permission.
                _canEditRecord = permissions.IsAdministrator || permissions.HasPermission("SERVICES_FUNDING_MANAGE");
            }
            catch
            {
                // A reader whose rights cannot be read sees the file but cannot correct it.
                _canEditRecord = false;
            }
        }

        // Stops when this pass did not open a record. It also stops when another record opened
        // during the rights await, in which case that newer pass does the loading.
        if (opening is null || !ReferenceEquals(_for, opening)) return;

        // Documents are only read for work the review reaches.
        if (!Panel!.Source.ReviewReaches) return;

        // Loading only starts after the rights check, so the first record's documents wait for
        // that call.
        await LoadDocumentsAsync();
    }

    /// <summary>
    /// A decision was acted on. When it was written, the host and the open lists are told.
    /// </summary>
    private async Task ActedAsync(bool written)
    {
        // Redraws whether or not anything was written, so the bar's outcome shows either way.
        StateHasChanged();
        if (!written) return;

        // Read before the host runs, as in SaveAsync.
        var id = Panel!.Id;
        await OnDecided.InvokeAsync();
        Tell(id);
    }

    /// <summary>
    /// The hub that tells other open lists and windows that a record changed.
    /// </summary>
    [Inject] private RecordPopoutHub Hub { get; set; } = null!;

    private void Tell(int id)
    {
        // Only the workbench copy raises the change. A window's own copy leaves that to the host.
        if (!Windowed) Hub.RaiseRecordChanged(PaymentKind, id);
    }

    /// <summary>One line of the documents list.</summary>
    private sealed record DocumentRow(string Name, string Meta, string State, string Tone, PaymentDocumentScreen.Document? File = null);

    /// <summary>
    /// Loads the documents attached to this record.
    /// </summary>
    private async Task LoadDocumentsAsync()
    {
        // While this is set, the section shows the loading line instead of rows, so a half-read
        // list is never drawn. A result that arrives after another record opened is dropped.
        var loadingFor = _for;
        // Drawn as the loading line until the finally block clears it for this same record.
        _documentsLoading = true;
        try
        {
            // Documents are looked up by entity kind "PaymentInformation" and the record id as a
            // string.
            var documents = await Api.GetDocumentsForEntityAsync("PaymentInformation", Panel!.Id.ToString());
            // A result is kept only if the record it was read for is still the open one. Otherwise
            // it is dropped, and so are its error and loading flag below.
            if (ReferenceEquals(_for, loadingFor)) _documents = documents;
        }
        catch (System.Exception ex) { if (ReferenceEquals(_for, loadingFor)) _documentsFailure = ex.ToUserMessage(); }
        finally { if (ReferenceEquals(_for, loadingFor)) _documentsLoading = false; }
    }

    /// <summary>
    /// Marks one file verified as the person reading it.
    /// </summary>
    private async Task VerifyAsync(System.Guid documentId)
    {
        // Single flight: a second verify started while one is out returns at once.
        if (_verifying is not null) return;
        _verifying = documentId;
        // A new attempt clears the previous failure before it starts.
        _verifyFailure = null;
        try
        {
            await Api.MarkDocumentVerifiedAsync(documentId);
            // The list is reloaded so the row shows its new verified state, which comes from the
            // server's stamp.
            await LoadDocumentsAsync();

            // A file open over the panel follows the reloaded list.
            if (_openDocument is { } shown && shown.DocumentId == documentId)
            {
                // The open screen is rebuilt from the reloaded rows so it shows the new state. If
                // the file is gone from the list, this yields null and the screen closes.
                _openDocument = DocumentRows.Select(r => r.File)
                    .FirstOrDefault(f => f is not null && f.DocumentId == documentId);
            }
        }
        catch (System.Exception ex) { _verifyFailure = ex.ToUserMessage(); }
        finally { _verifying = null; }
    }

    /// <summary>Pops a finished file out without disturbing the panel behind it.</summary>
    private async Task PopDocumentAsync(System.Guid documentId)
    {
        // A pop-out failure uses the verify failure line. Each attempt clears it first.
        _verifyFailure = null;
        try
        {
            // The whole file is downloaded before it is handed to the opener.
            var (bytes, mimeType, name) = await Api.DownloadDocumentAsync(documentId);
            await Files.OpenAsync(mimeType, name, bytes);
        }
        catch (System.Exception ex) { _verifyFailure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Counts attached files, not checklist rows: 0 gives "None attached", 1 gives "1 file", 3
    /// gives "3 files".
    /// </summary>
    private string DocumentCount => _documents.Count switch
    {
        0 => "None attached",
        1 => "1 file",
        var n => $"{n} files",
    };

    /// <summary>
    /// What the checklist asks for, matched to the files by category. Anything the checklist does not
    /// mention is listed after it, so a file is never hidden for not being in the list.
    /// </summary>
    private IEnumerable<DocumentRow> DocumentRows
    {
        // A lazy iterator, so each enumeration re-walks the checklist and the files.
        get
        {
            // Holds the files already listed under a checklist item, so the leftover pass does not
            // list them twice. Two checklist items with the same category would each list the same
            // file.
            var seen = new HashSet<System.Guid>();

            // Example: a required "Bank statement" item with category "bank", and files in
            // categories "BANK" and "other". The match ignores case, so the first file becomes
            // "Bank statement — its name" and the second is listed alone after it.
            foreach (var required in Panel!.RequiredDocuments)
            {
                var matching = _documents
                    .Where(d => string.Equals(d.Category, required.Category, System.StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // With no matching file, a required item becomes a Missing row with the bad tone,
                // and an optional item is left out.
                if (matching.Count == 0)
                {
                    if (required.Required) yield return new DocumentRow(required.Label, "Not attached", "Missing", "bad");
                    continue;
                }

                foreach (var file in matching)
                {
                    seen.Add(file.Id);
                    // The row name joins the checklist label and the file's original name, which
                    // is also the name shown on the document screen.
                    yield return Row(required.Label + " — " + file.OriginalFileName, required.Required, file);
                }
            }

            // Files no checklist item claimed are listed as not required, so no file is hidden.
            foreach (var file in _documents.Where(d => !seen.Contains(d.Id)))
                yield return Row(file.OriginalFileName, false, file);
        }
    }

    private DocumentRow Row(string name, bool required, DocumentListDto file)
    {
        // DocumentStateOf derives the meta text, label, tone and whether the file can be verified.
        // It works from whether the file is required, the review status, whether the review
        // reaches here, the verification time in NZ time with the verifier's name, and the upload
        // line.
        var state = PaymentReviewRules.DocumentStateOf(required, Panel!.ReviewStatus, ReviewsHere,
            file.VerifiedAt?.ToNz(), file.VerifiedByName, Uploaded(file));
        // The row and its Document get the same name and state, so the list and the screen agree.
        // Verifying also needs the review to have no Outcome yet.
        return new(name, state.Meta, state.Label, state.Tone,
            new PaymentDocumentScreen.Document(name, state.Meta, state.Label, state.Tone, file.Id,
                state.CanVerify && _review is { Outcome: null }));
    }

    /// <summary>
    /// Gives "Uploaded &lt;stamp&gt; · &lt;name&gt;", or just "Uploaded &lt;stamp&gt;" when the
    /// uploader's name is null or empty.
    /// </summary>
    private static string Uploaded(DocumentListDto file) =>
        "Uploaded " + FundingText.Stamp(file.UploadedAt.ToNz()) +
        (file.UploadedByName is { Length: > 0 } who ? " · " + who : string.Empty);

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
}
