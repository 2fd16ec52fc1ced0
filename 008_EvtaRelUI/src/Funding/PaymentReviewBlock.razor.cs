/*
 * Renders the review part of the payment information view from two inputs: Panel, whose values are
 * only read, and State, which holds the review choices and is changed in place. BuildRenderTree
 * builds the markup in two independent chains. The first shows either the submission or the
 * returned-record notice. The second shows the review outcome, the manager's checks and settings,
 * Finance's read-back and GST question, or a waiting note, and only one of these appears. Each
 * input handler writes a parsed value onto State and then raises Changed, so the parent page can
 * re-read State and re-render.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

using EvtaRel.UI.Components;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
///     <para>
///         The review blocks on the payment information view.
///     </para>
///
///     <para>
///         The outcome block shows who submitted the record, any note they left, and the outcome of
///         the review once there is one. A returned record that is not in review shows when and why
///         it was returned.
///     </para>
///
///     <para>
///         The form block is the manager's side of the review: the checks, who the first invoice is
///         addressed to, and which claims are reviewed. Finance gets a read-back of the manager's
///         checks and the GST question instead.
///     </para>
///
///     <para>
///         Neither half stores anything; every change is made on <see cref="PaymentReviewState" /> and
///         reported through <see cref="Changed" />.
///     </para>
/// </summary>
public class PaymentReviewBlock : ComponentBase
{
    /// <summary>
    /// Read-only source of the display strings and review status. This component only reads its
    /// properties and never assigns back to it.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public PaymentPanel Panel { get; set; } = null!;

    /// <summary>
    /// The one object this component changes. The check toggles, the select and input handlers and
    /// the date field all write onto it directly.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public PaymentReviewState State { get; set; } = null!;

    /// <summary>
    ///     Whether the signed-in staffer may edit the record being reviewed. The note under a returned
    ///     record only tells them to edit it and resubmit where they can.
    /// </summary>
    [Parameter]
    public bool CanEditRecord { get; set; }

    /// <summary>Fired after changes to <see cref="State" />, so the page reflects linked edits.</summary>
    [Parameter]
    public EventCallback Changed { get; set; }

    /// <summary>
    /// Every builder call uses a fixed literal sequence number, so the renderer can match elements
    /// between renders. A new call needs its own unused constant rather than a computed one. Inside
    /// the check and read-back loops the same numbers repeat on each pass, which the diff handles
    /// in order because no keys are set.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The submitted section appears while the record is in review, and also once a review
        // outcome exists, even if it is no longer in review. Only when neither holds can the
        // returned-record section below take its place.
        if (Panel.InReview || State.Outcome is not null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fp-sec");
            builder.AddMarkupContent(2, "<div class=\"fp-sh\"><span class=\"fp-st\">Submitted</span></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "fp-drow");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "fp-av");
            builder.AddContent(7, Panel.SubmittedAbbr);
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "fp-drow-body");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "fp-v");
            builder.AddContent(12, Panel.SubmittedLine);
            builder.CloseElement();
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "fp-k");
            builder.AddContent(15, Panel.SubmittedMeta);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // A submitter's note is printed exactly as it was written.
            if (Panel.HasSubmitNote)
            {
                // The fixed heading goes in as markup, but the note itself is added with
                // AddContent. That way any tags typed by the submitter are encoded and shown as
                // literal text, not rendered.
                builder.AddMarkupContent(16, "<span class=\"fp-k fp-notehead\">Submitter's note — printed as written</span>");
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "fp-verbatim");
                builder.AddContent(19, Panel.SubmitNote);
                builder.CloseElement();
            }

            // A return time inside the submitted section is shown as a warning foot under the
            // submitter's details. The pattern binds the value to a non-null local, so a null
            // ReturnedLine adds nothing.
            if (Panel.ReturnedLine is { } returnedAt)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "fp-foot");
                builder.AddAttribute(22, "data-tone", "warn");
                builder.AddMarkupContent(23, "<span aria-hidden=\"true\">↩</span>");
                builder.OpenElement(24, "span");
                builder.AddContent(25, returnedAt);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else if (Panel.ReturnedReading is { } stale)
        {
            // Reached only when the record is neither in review nor has an outcome, but still
            // carries a returned reading. It shows that reading as the first warning foot of a
            // Returned section.
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "fp-sec");
            builder.AddMarkupContent(28, "<div class=\"fp-sh\"><span class=\"fp-st\">Returned</span></div>");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "fp-foot fp-foot-first");
            builder.AddAttribute(31, "data-tone", "warn");
            builder.AddMarkupContent(32, "<span aria-hidden=\"true\">↩</span>");
            builder.OpenElement(33, "span");
            builder.AddContent(34, stale);
            builder.CloseElement();
            builder.CloseElement();
            // An empty reason leaves out both the Reason heading and the verbatim block, rather
            // than printing an empty heading.
            if (Panel.ReturnReason.Length > 0)
            {
                builder.AddMarkupContent(35, "<span class=\"fp-k fp-notehead\">Reason</span>");
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "fp-verbatim");
                builder.AddContent(38, Panel.ReturnReason);
                builder.CloseElement();
            }
            // The instruction to edit and resubmit is shown only to staff who may edit the record.
            // Others see the return notice without it.
            if (CanEditRecord)
            {
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "fp-k");
                builder.AddContent(41, "Edit it from the client's Funding tab. Saving sends it back for review.");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // A second chain, separate from the first. Once State has an outcome, it takes the place
        // of the manager and Finance forms, so no further input is offered. When there is no
        // outcome, ManagerBlock is tested before FinanceBlock, so if both are true only the
        // manager form appears.
        if (State.Outcome is { } outcome)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "fp-sec");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "fp-sh");
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "fp-st");
            builder.AddContent(48, outcome.Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "fp-foot fp-foot-first");
            builder.AddAttribute(51, "role", "status");
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "aria-hidden", "true");
            builder.AddContent(54, outcome.Glyph);
            builder.CloseElement();
            builder.OpenElement(55, "span");
            builder.AddContent(56, outcome.Line);
            builder.CloseElement();
            builder.CloseElement();
            // The property pattern requires a non-null, non-empty reason. An outcome with a null
            // or empty reason shows only its title, glyph and line.
            if (outcome.Reason is { Length: > 0 } reason)
            {
                builder.OpenElement(57, "span");
                builder.AddAttribute(58, "class", "fp-k fp-notehead");
                builder.AddContent(59, "Reason sent to ");
                builder.AddContent(60, Panel.SubmittedFirst);
                builder.CloseElement();
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "fp-verbatim");
                builder.AddContent(63, reason);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (State.ManagerBlock)
        {
            // The manager's form. The checks list is always drawn here, while the settings,
            // protocol and reminder sections further down depend on HasSettings.
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "fp-sec");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "fp-sh");
            builder.OpenElement(68, "span");
            builder.AddAttribute(69, "class", "fp-st");
            // An account review gets its own heading. Every other status uses the generic
            // manager-checks title, but the same checks list follows either way.
            builder.AddContent(70, Panel.ReviewStatus == PaymentReviewStatus.AccountReview ? "Verify the changed bank account" : "Manager checks");
            builder.CloseElement();
            builder.OpenComponent<DsChip>(71);
            // Only ticked keys that match a check currently listed are counted. For example, with
            // checks keyed a, b and c, and Checked holding a and z, the chip reads "1 of 3". A
            // stale key left in Checked cannot push the count above the total.
            builder.AddComponentParameter(72, "Label", $"{State.Checked.Count(k => State.Checks.Any(c => c.Key == k))} of {State.Checks.Count}");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "fp-checks");
            foreach (ReviewCheck c in State.Checks)
            {
                // Done-ness is computed once per check and drives the data-done and aria-pressed
                // attributes, the tick glyph and the document chip's tone, so these four always
                // agree.
                bool done = State.Checked.Contains(c.Key);
                builder.OpenElement(75, "button");
                builder.AddAttribute(76, "type", "button");
                builder.AddAttribute(77, "class", "fp-drow fp-check");
                builder.AddAttribute(78, "data-done", done ? "1" : "0");
                builder.AddAttribute(79, "aria-pressed", done ? "true" : "false");
                // The foreach variable is captured fresh on each pass, so every button toggles its
                // own check's key. Toggle runs on State before Changed is raised, so the parent
                // sees the new ticked set.
                builder.AddAttribute<MouseEventArgs>(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { State.Toggle(c.Key); Changed.InvokeAsync(); }));
                builder.OpenElement(81, "span");
                builder.AddAttribute(82, "class", "fp-check-box");
                builder.AddAttribute(83, "aria-hidden", "true");
                builder.AddContent(84, done ? "✓" : "");
                builder.CloseElement();
                builder.OpenElement(85, "span");
                builder.AddAttribute(86, "class", "fp-drow-body");
                builder.OpenElement(87, "span");
                builder.AddAttribute(88, "class", "fp-v");
                builder.AddContent(89, c.Label);
                builder.CloseElement();
                builder.OpenElement(90, "span");
                builder.AddAttribute(91, "class", "fp-k");
                builder.AddContent(92, c.Meta);
                builder.CloseElement();
                builder.CloseElement();
                if (c.Document is { } document)
                {
                    // The document a check is counted against is shown beside it.
                    builder.OpenComponent<DsChip>(93);
                    builder.AddComponentParameter(94, "Label", document);
                    // A ticked check's document is marked good. An unticked one is marked bad if
                    // its key is "declaration-attached", and warn for any other key. Renaming that
                    // key in the check data would silently downgrade it to warn.
                    builder.AddComponentParameter(95, "Tone", done ? "good" : c.Key == "declaration-attached" ? "bad" : "warn");
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Without settings, the manager sees only the checks. The approval settings, review
            // protocol and reminder foot are all inside this branch.
            if (State.HasSettings)
            {
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "fp-sec");
                builder.OpenElement(98, "div");
                builder.AddAttribute(99, "class", "fp-sh");
                builder.AddMarkupContent(100, "<span class=\"fp-st\">Approval settings</span>");
                builder.OpenComponent<DsInfoTip>(101);
                builder.AddComponentParameter(102, "Label", "About who an invoice may be addressed to");
                builder.AddComponentParameter(103, "Text", "Every invoice is addressed to the client unless Finance has approved otherwise. Only a company can invoice the provider, and only where the provider is claiming the GST on the client's behalf — where a client manages their own supports through that company, they must have signed a third-party agreement.");
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "fp-fgrid");
                builder.OpenElement(106, "label");
                builder.AddAttribute(107, "class", "fp-setting");
                builder.AddMarkupContent(108, "<span class=\"fp-k\">The first invoice is addressed to</span>");
                builder.OpenElement(109, "select");
                builder.AddAttribute(110, "class", "fp-select");
                // The select's value is the enum member's name, so the option values below must
                // match the InvoiceAddressee member names exactly. If they did not, no option
                // would show as selected, and SetAddressee would fall back to Client.
                builder.AddAttribute(111, "value", State.Addressee.ToString());
                builder.AddAttribute<ChangeEventArgs>(112, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetAddressee));
                builder.OpenElement(113, "option");
                builder.AddAttribute(114, "value", "Client");
                builder.AddContent(115, "The client");
                builder.CloseElement();
                builder.OpenElement(116, "option");
                builder.AddAttribute(117, "value", "Provider");
                builder.AddContent(118, "The provider");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(119, "span");
                builder.AddAttribute(120, "class", "fp-setting");
                builder.AddMarkupContent(121, "<span class=\"fp-k\">GST claimed</span>");
                builder.OpenElement(122, "span");
                builder.AddAttribute(123, "class", "fp-v");
                // The GST answer is shown here as read-only text. The manager cannot change it in
                // this form, because it is set on Finance's side.
                builder.AddContent(124, Panel.GstRead);
                builder.CloseElement();
                builder.OpenElement(125, "span");
                builder.AddAttribute(126, "class", "fp-k");
                builder.AddContent(127, Panel.GstSource);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // A refusal takes priority over a plain provider addressee. Both show the same
                // ProviderFoot text, but only the refusal uses the bad tone and an alert role, so
                // assistive technology announces it.
                if (State.ProviderRefused)
                {
                    builder.OpenElement(128, "div");
                    builder.AddAttribute(129, "class", "fp-foot");
                    builder.AddAttribute(130, "data-tone", "bad");
                    builder.AddAttribute(131, "role", "alert");
                    builder.AddMarkupContent(132, "<span aria-hidden=\"true\">▲</span>");
                    builder.OpenElement(133, "span");
                    builder.AddContent(134, State.ProviderFoot);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (State.ToProvider)
                {
                    // Addressing the first invoice to the provider, without a refusal, brings up a
                    // softer warning foot.
                    builder.OpenElement(135, "div");
                    builder.AddAttribute(136, "class", "fp-foot");
                    builder.AddAttribute(137, "data-tone", "warn");
                    builder.AddMarkupContent(138, "<span aria-hidden=\"true\">▲</span>");
                    builder.OpenElement(139, "span");
                    builder.AddContent(140, State.ProviderFoot);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(141, "div");
                builder.AddAttribute(142, "class", "fp-sec");
                builder.OpenElement(143, "div");
                builder.AddAttribute(144, "class", "fp-sh");
                builder.AddMarkupContent(145, "<span class=\"fp-st\">Review protocol</span>");
                builder.OpenComponent<DsChip>(146);
                // The chip and sentence come straight from State, so they follow whatever rule,
                // limit and period it currently holds after the last change.
                builder.AddComponentParameter(147, "Label", State.ProtocolChip);
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(148, "span");
                builder.AddAttribute(149, "class", "fp-v fp-block");
                builder.AddContent(150, State.ProtocolSentence);
                builder.CloseElement();
                builder.AddMarkupContent(151, "<span class=\"fp-k fp-block\">Written onto the record when you approve it, and editable afterwards.</span>");
                builder.OpenElement(152, "div");
                builder.AddAttribute(153, "class", "fp-fgrid fp-gap-top");
                builder.OpenElement(154, "label");
                builder.AddAttribute(155, "class", "fp-setting");
                builder.AddMarkupContent(156, "<span class=\"fp-k\">Which claims are reviewed</span>");
                builder.OpenElement(157, "select");
                builder.AddAttribute(158, "class", "fp-select");
                // As with the addressee select, the option values must stay equal to the
                // ClaimReviewRule member names for the current rule to show as selected and to
                // parse back in SetRule.
                builder.AddAttribute(159, "value", State.Rule.ToString());
                builder.AddAttribute<ChangeEventArgs>(160, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetRule));
                builder.OpenElement(161, "option");
                builder.AddAttribute(162, "value", "EveryClaim");
                builder.AddContent(163, "Every claim");
                builder.CloseElement();
                builder.OpenElement(164, "option");
                builder.AddAttribute(165, "value", "OverLimit");
                builder.AddContent(166, "Over a threshold");
                builder.CloseElement();
                builder.OpenElement(167, "option");
                builder.AddAttribute(168, "value", "NoFurtherReview");
                builder.AddContent(169, "None");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // The threshold fields appear only for the over-limit rule. SetRule assigns only
                // Rule, so switching to another rule hides Limit and Period but leaves their
                // values on State, and they return if the rule is switched back.
                if (State.Rule == ClaimReviewRule.OverLimit)
                {
                    builder.OpenElement(170, "label");
                    builder.AddAttribute(171, "class", "fp-setting");
                    builder.AddMarkupContent(172, "<span class=\"fp-k\">Threshold, per period</span>");
                    builder.OpenElement(173, "span");
                    builder.AddAttribute(174, "class", "fp-pair");
                    builder.OpenElement(175, "input");
                    builder.AddAttribute(176, "class", "fp-input");
                    builder.AddAttribute(177, "type", "text");
                    builder.AddAttribute(178, "inputmode", "decimal");
                    builder.AddAttribute(179, "aria-label", "Threshold");
                    builder.AddAttribute(180, "value", State.Limit);
                    // Limit is stored as the raw text on every keystroke, not parsed here, so
                    // partial input such as "12." is kept as typed. A null value becomes an empty
                    // string.
                    builder.AddAttribute<ChangeEventArgs>(181, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { State.Limit = e.Value?.ToString() ?? string.Empty; Changed.InvokeAsync(); }));
                    builder.CloseElement();
                    builder.OpenElement(182, "select");
                    builder.AddAttribute(183, "class", "fp-select");
                    builder.AddAttribute(184, "aria-label", "Per");
                    builder.AddAttribute(185, "value", State.Period.ToString());
                    builder.AddAttribute<ChangeEventArgs>(186, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetPeriod));
                    builder.OpenElement(187, "option");
                    builder.AddAttribute(188, "value", "Week");
                    builder.AddContent(189, "Week");
                    builder.CloseElement();
                    builder.OpenElement(190, "option");
                    builder.AddAttribute(191, "value", "Fortnight");
                    builder.AddContent(192, "Fortnight");
                    builder.CloseElement();
                    builder.OpenElement(193, "option");
                    builder.AddAttribute(194, "value", "Month");
                    builder.AddContent(195, "Month");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(196, "div");
                builder.AddAttribute(197, "class", "fp-foot");
                builder.AddMarkupContent(198, "<span aria-hidden=\"true\">↗</span>");
                builder.OpenElement(199, "span");
                // The reminder is fixed text, shown to every manager who sees the settings,
                // whatever rule is selected.
                builder.AddContent(200, "Whatever this says, a claim still comes back for review if the bank details on the invoice differ from this record, proof of payment is missing where the client paid first, or it looks like one already claimed.");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (State.FinanceBlock)
        {
            // Finance's view. It shows a read-only list of what the manager ticked, followed by
            // the GST question, which is the only thing Finance edits here.
            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "fp-sec");
            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "fp-sh");
            builder.AddMarkupContent(205, "<span class=\"fp-st\">What the manager checked</span>");
            builder.OpenComponent<DsChip>(206);
            // The done count comes from ReadBackDone, while the total is the number of checks. The
            // chip therefore reads, for example, "2 of 5" when two of five checks were ticked.
            builder.AddComponentParameter(207, "Label", $"{State.ReadBackDone} of {State.Checks.Count}");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(208, "div");
            builder.AddAttribute(209, "class", "fp-checks");
            // Each read-back entry is deconstructed into its label, done flag and detail. A done
            // entry shows a good tick chip, and an open one shows a neutral dash.
            foreach ((string label, bool done, string detail) in State.ReadBack)
            {
                builder.OpenElement(210, "div");
                builder.AddAttribute(211, "class", "fp-drow");
                builder.OpenComponent<DsChip>(212);
                builder.AddComponentParameter(213, "Label", done ? "✓" : "—");
                builder.AddComponentParameter(214, "Tone", done ? "good" : "neutral");
                builder.CloseComponent();
                builder.OpenElement(215, "span");
                builder.AddAttribute(216, "class", "fp-drow-body");
                builder.OpenElement(217, "span");
                builder.AddAttribute(218, "class", "fp-v");
                builder.AddContent(219, label);
                builder.CloseElement();
                builder.OpenElement(220, "span");
                builder.AddAttribute(221, "class", "fp-k");
                builder.AddContent(222, detail);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(223, "div");
            builder.AddAttribute(224, "class", "fp-foot");
            builder.AddMarkupContent(225, "<span aria-hidden=\"true\">↗</span>");
            builder.OpenElement(226, "span");
            builder.AddContent(227, State.ReadBackFoot);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(228, "div");
            builder.AddAttribute(229, "class", "fp-sec");
            builder.AddMarkupContent(230, "<div class=\"fp-sh\"><span class=\"fp-st\">Finance — GST claimed</span></div>");
            builder.OpenElement(231, "div");
            builder.AddAttribute(232, "class", "fp-drow");
            builder.OpenElement(233, "span");
            builder.AddAttribute(234, "class", "fp-drow-body");
            builder.OpenElement(235, "span");
            builder.AddAttribute(236, "class", "fp-v");
            builder.AddContent(237, Panel.FinanceQuestion);
            builder.CloseElement();
            builder.OpenElement(238, "span");
            builder.AddAttribute(239, "class", "fp-k");
            builder.AddContent(240, Panel.FinanceMeta);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<DsChip>(241);
            builder.AddComponentParameter(242, "Label", Panel.FinanceAgainst);
            builder.AddComponentParameter(243, "Tone", "warn");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(244, "div");
            builder.AddAttribute(245, "class", "fp-fgrid fp-gap-top");
            builder.OpenElement(246, "label");
            builder.AddAttribute(247, "class", "fp-setting");
            builder.AddMarkupContent(248, "<span class=\"fp-k\">Can the provider claim it</span>");
            builder.OpenElement(249, "select");
            builder.AddAttribute(250, "class", "fp-select");
            // The nullable answer is mapped onto the option values: true to "yes", false to "no",
            // and unanswered to an empty value, which selects the Choose placeholder. SetAnswer
            // reverses this mapping.
            builder.AddAttribute(251, "value", State.ProviderClaims == true ? "yes" : State.ProviderClaims == false ? "no" : "");
            builder.AddAttribute<ChangeEventArgs>(252, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetAnswer));
            builder.OpenElement(253, "option");
            // The placeholder option carries a value attribute without text. Choosing it sends
            // neither "yes" nor "no", so the answer goes back to unanswered.
            builder.AddAttribute(254, "value");
            builder.AddContent(255, "Choose");
            builder.CloseElement();
            builder.OpenElement(256, "option");
            builder.AddAttribute(257, "value", "yes");
            builder.AddContent(258, "Yes — the provider claims the GST on these payments");
            builder.CloseElement();
            builder.OpenElement(259, "option");
            builder.AddAttribute(260, "value", "no");
            builder.AddContent(261, "No — the GST is not claimable on these");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(262, "label");
            builder.AddAttribute(263, "class", "fp-setting");
            builder.AddMarkupContent(264, "<span class=\"fp-k\">Takes effect from</span>");
            builder.OpenComponent<DsDateField<string>>(265);
            builder.AddComponentParameter(266, "Class", "fp-input");
            // The date field receives the effective date as year-month-day text, and its edits
            // come back as a string through ValueChanged.
            builder.AddComponentParameter(267, "Value", State.EffectiveFrom.ToString("yyyy-MM-dd"));
            // Only a string that DateTime.TryParse accepts replaces EffectiveFrom. Unparseable or
            // cleared input leaves the previous date in place. This handler updates State without
            // raising Changed, unlike the other inputs.
            builder.AddComponentParameter(268, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => { if (DateTime.TryParse(v, out var d)) State.EffectiveFrom = d; }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(269, "div");
            builder.AddAttribute(270, "class", "fp-foot");
            builder.AddMarkupContent(271, "<span aria-hidden=\"true\">↗</span>");
            builder.OpenElement(272, "span");
            builder.AddContent(273, "Confirming hands the record back to the reviewing manager. Declining returns it to ");
            // The returned-to name comes from Panel, so the sentence names the same person as the
            // outcome's reason heading.
            builder.AddContent(274, Panel.SubmittedFirst);
            builder.AddContent(275, " with your reason. The answer is written on this payment information record.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Panel.ReviewStatus == PaymentReviewStatus.PendingFinance)
        {
            // Shown when there is no outcome and neither form applies but the record awaits
            // Finance. It is one fixed markup block with no dynamic parts.
            builder.AddMarkupContent(276, "<div class=\"fp-sec\"><div class=\"fp-sh\"><span class=\"fp-st\">Manager checks — approval waits on Finance</span></div><div class=\"fp-foot\"><span aria-hidden=\"true\">→</span><span>Finance has the GST question. Approval waits for their answer; the record stays in the Review queue as Awaiting finance.</span></div></div>");
        }
    }

    /// <summary>
    /// Returning the Changed task lets the event callback await the parent's handling before the
    /// render that follows.
    /// </summary>
    private Task SetAddressee(ChangeEventArgs e)
    {
        // Unparseable or null input falls back to Client, so the addressee is never left unset.
        // The option values are "Client" and "Provider", and these parse by name.
        State.Addressee = Enum.TryParse<InvoiceAddressee>(e.Value?.ToString(), out var parsed) ? parsed : InvoiceAddressee.Client;
        return Changed.InvokeAsync();
    }

    private Task SetRule(ChangeEventArgs e)
    {
        // Any value that does not parse as a rule name falls back to EveryClaim. Limit and Period
        // are not touched.
        State.Rule = Enum.TryParse<ClaimReviewRule>(e.Value?.ToString(), out var parsed) ? parsed : ClaimReviewRule.EveryClaim;
        return Changed.InvokeAsync();
    }

    private Task SetPeriod(ChangeEventArgs e)
    {
        // Any value that does not parse as a period name falls back to Fortnight. A null event
        // value falls back the same way.
        State.Period = Enum.TryParse<ClaimReviewPeriod>(e.Value?.ToString(), out var parsed) ? parsed : ClaimReviewPeriod.Fortnight;
        return Changed.InvokeAsync();
    }

    private Task SetAnswer(ChangeEventArgs e)
    {
        // Only the exact strings "yes" and "no" set an answer. The placeholder's value, any other
        // string, or null all give null, meaning unanswered.
        State.ProviderClaims = e.Value?.ToString() switch
        {
            "yes" => true,
            "no" => false,
            _ => null,
        };

        return Changed.InvokeAsync();
    }
}
