/*
 * Builds the assessment drawer's render tree by hand. It passes DsDrawer its header text, save
 * state and callbacks, plus a Body fragment whose content depends on the component's current
 * fields. The body is stacked in this order: the fact list, the read-only blocks, the stage-two
 * proposal picker for draft flows, the shared choice list, and finally the fields for the single
 * flow named by Request.Flow. Every control writes straight into private fields of the partial
 * class through event callbacks, and those callbacks re-render this component, so each click or
 * keystroke rebuilds the tree from the updated fields. Closing and saving are handed to CloseAsync
 * and ConfirmAsync.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Profile.Assessment.Controls;
using EvtaRel.UI.Profile.Assessment.Steps;
using EvtaRel.UI.Profile.Plan;
using EvtaRel.UI.Services.Editors;

namespace EvtaRel.UI.Profile.Assessment.Flows;

public partial class AsmtFlowDrawer : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Blazor diffs each render against the previous one using the integer sequence given to every
    /// builder call, so each call site keeps its own fixed literal. Renumbering one, or reusing a
    /// number at another site, makes the diff pair up the wrong frames. Every Open call must be
    /// matched by exactly one Close on every branch, including inside loops and conditionals, or
    /// the tree comes out malformed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Open is always passed as true, so whether the drawer exists at all is decided by
        // whichever component renders this one, not by anything here.
        __builder.OpenComponent<DsDrawer>(0);
        __builder.AddComponentParameter(1, "Open", true);
        // Because this component is the receiver, the drawer's close action runs CloseAsync and
        // then re-renders this component, the same way as every other callback in the file.
        __builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
        __builder.AddComponentParameter(3, "Kicker", "Assessment");
        __builder.AddComponentParameter(4, "Title", Title);
        __builder.AddComponentParameter(5, "Subtitle", Subtitle);
        __builder.AddComponentParameter(6, "Class", "as-drawer");
        // For the helper flow the tracking name uses a fixed phrase instead of Title, so Title
        // never reaches EditorRegistry.Name for that flow. Every other flow passes Title
        // unchanged.
        __builder.AddComponentParameter(7, "TrackAs", EditorRegistry.Name("Assessment", Request.Flow == "helper" ? "A person who helped communicate" : Title));
        __builder.AddComponentParameter(8, "SaveLabel", Finish);
        // Save is offered whenever Refused is false. The label comes from Finish, and Busy,
        // Danger, Rule and Failure are passed through as they stand at this render.
        __builder.AddComponentParameter(9, "CanSave", !Refused);
        __builder.AddComponentParameter(10, "Busy", _busy);
        __builder.AddComponentParameter(11, "Danger", Danger);
        __builder.AddComponentParameter(12, "Rule", Rule);
        __builder.AddComponentParameter(13, "Failure", _failure);
        // Dirty is a snapshot of HoldsTyping taken when this render runs.
        __builder.AddComponentParameter(14, "Dirty", HoldsTyping);
        // DirtyWhen is a delegate that reads HoldsTyping again each time it is invoked. A check
        // made later, between renders, therefore gets the current answer rather than the snapshot
        // passed as Dirty.
        __builder.AddComponentParameter(15, "DirtyWhen", new Func<bool>(() => HoldsTyping));
        __builder.AddComponentParameter(16, "OnSave", EventCallback.Factory.Create(this, ConfirmAsync));
        // Everything inside this lambda is written with its own builder, __builder2. It runs only
        // when DsDrawer renders its Body, not during this method, so the fields below are read at
        // that moment.
        __builder.AddComponentParameter(17, "Body", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(18, "div");
            // This wrapper div holds every section of the body and is closed only after the flow
            // switch at the end.
            __builder2.AddAttribute(19, "class", "as-dbody");

            // The fact strip is skipped entirely when Facts is empty, so no empty container is
            // left in the markup.
            if (Facts.Count > 0)
            {
                __builder2.OpenElement(20, "div");
                __builder2.AddAttribute(21, "class", "as-abfacts");
                // Each fact renders its Key in a u element and its Value in a span, in enumeration
                // order, one row per entry.
                foreach (var fact in Facts)
                {
                    __builder2.OpenElement(22, "div");
                    __builder2.AddAttribute(23, "class", "as-abf");
                    __builder2.OpenElement(24, "u");
                    __builder2.AddContent(25, fact.Key);
                    __builder2.CloseElement();
                    __builder2.OpenElement(26, "span");
                    __builder2.AddContent(27, fact.Value);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }

            // Blocks render for every flow and stage. An empty Blocks produces nothing, and a
            // block with no items still shows its head.
            foreach (var block in Blocks)
            {
                __builder2.OpenElement(28, "div");
                __builder2.AddAttribute(29, "class", "as-abgrp");
                __builder2.OpenElement(30, "span");
                __builder2.AddAttribute(31, "class", "as-abh");
                __builder2.AddContent(32, block.Head);
                __builder2.CloseElement();
                // Wait is a property of the whole block, so every row in one block gets the same
                // data-w. For example, a block with Wait true and three items gives three rows,
                // all with data-w="1".
                foreach (var item in block.Items)
                {
                    __builder2.OpenElement(33, "div");
                    __builder2.AddAttribute(34, "class", "as-abli");
                    __builder2.AddAttribute(35, "data-w", block.Wait ? "1" : "0");
                    // The empty i element is a bare marker in front of each row's text and carries
                    // no content of its own.
                    __builder2.AddMarkupContent(36, "<i></i>");
                    __builder2.OpenElement(37, "span");
                    __builder2.AddContent(38, item);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }

            // The proposal review appears only in draft flows at stage two. The draft cases
            // further down show their brief box only at stage one, so for a given _stage value the
            // two never appear together.
            if (IsDraft && _stage == 2)
            {
                // Proposals is read once into a local so the item count, the ticked count and the
                // grouping below all work from the same value within this render.
                var proposals = Proposals;
                __builder2.OpenElement(39, "div");
                __builder2.AddAttribute(40, "class", "as-abgrp");
                __builder2.OpenElement(41, "div");
                __builder2.AddAttribute(42, "class", "as-abfb");
                __builder2.OpenElement(43, "span");
                __builder2.AddAttribute(44, "class", "as-abh");
                __builder2.AddContent(45, ProposalHead);
                __builder2.CloseElement();
                // The empty flex span sits between the heading and the counts, presumably pushing
                // the counts to the far side of the header row.
                __builder2.AddMarkupContent(46, "<span class=\"asmt-flex\"></span> ");
                __builder2.OpenElement(47, "span");
                __builder2.AddAttribute(48, "class", "as-abw");
                // The header reads as the Count phrase, a separator, then the ticked total. For
                // five proposals with two of their keys in _ticks, it ends with "· 2 ticked".
                __builder2.AddContent(49, Count(proposals.Count, "item", "items"));
                __builder2.AddMarkupContent(50, " · ");
                // Only ticks whose key matches a current proposal are counted. A key left in
                // _ticks from proposals no longer listed adds nothing.
                __builder2.AddContent(51, proposals.Count(candidate => _ticks.Contains(candidate.Key)));
                __builder2.AddContent(52, " ticked");
                __builder2.CloseElement();
                __builder2.CloseElement();

                // With no proposals, the header still shows zero counts, this note explains that
                // nothing was found, and the grouping loop below emits no sections.
                if (proposals.Count == 0)
                {
                    __builder2.AddMarkupContent(53, "<span class=\"as-abpt\">Raldalio found nothing in what it read to propose here. Nothing on the page has changed.</span>");
                }

                // GroupBy keeps groups in the order their Group value first appears and keeps
                // items in their original order within a group. Proposals in groups A, B, A
                // therefore render as section A holding the first and third, then section B.
                foreach (var section in proposals.GroupBy(candidate => candidate.Group))
                {
                    var heading = section.Key;
                    // A null or empty Group gets no heading, but its proposals still get their own
                    // container like any other section.
                    if (!string.IsNullOrEmpty(heading))
                    {
                        __builder2.OpenElement(54, "span");
                        __builder2.AddAttribute(55, "class", "as-abgh");
                        __builder2.AddContent(56, heading);
                        __builder2.CloseElement();
                    }
                    // Each group gets its own container of toggle buttons, so the headings and
                    // buttons alternate section by section.
                    __builder2.OpenElement(57, "div");
                    __builder2.AddAttribute(58, "class", "as-abprops");
                    foreach (var proposal in section)
                    {
                        // The key is copied per proposal for the click handler. ticked is only a
                        // render-time snapshot used for the attributes; the handler reads _ticks
                        // live instead.
                        var key = proposal.Key;
                        var ticked = _ticks.Contains(key);
                        // These are independent toggles, unlike the radio groups later. Any number
                        // of proposals can be ticked, and aria-pressed carries the state for
                        // assistive tools.
                        __builder2.OpenElement(59, "button");
                        __builder2.AddAttribute(60, "type", "button");
                        __builder2.AddAttribute(61, "class", "as-abprop");
                        __builder2.AddAttribute(62, "data-on", ticked ? "1" : "0");
                        __builder2.AddAttribute(63, "aria-pressed", ticked ? "true" : "false");
                        __builder2.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // Remove returns false when the key was not present, and only then is
                            // the key added. One click therefore flips the proposal either way.
                            // The re-render that follows updates data-on, aria-pressed and the
                            // check mark.
                            if (!_ticks.Remove(key))
                            {
                                _ticks.Add(key);
                            }
                        }));
                        __builder2.OpenElement(65, "span");
                        __builder2.AddAttribute(66, "class", "as-abk");
                        __builder2.AddAttribute(67, "aria-hidden", "true");
                        // The check mark is drawn only for ticked proposals. Its span is
                        // aria-hidden because aria-pressed already conveys the state.
                        if (ticked)
                        {
                            __builder2.AddMarkupContent(68, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M3.4 8.4 6.4 11.4l6.2-6.8\"></path></svg>");
                        }
                        __builder2.CloseElement();
                        // The literal space keeps the marker and the label apart in the rendered
                        // text.
                        __builder2.AddMarkupContent(69, " ");
                        __builder2.OpenElement(70, "b");
                        __builder2.AddContent(71, proposal.Label);
                        // Warn and Qual each add an em after the label, inside the same b element,
                        // and each is skipped when null or empty. Qual's em carries data-q so the
                        // two can be told apart in styling.
                        var warn = proposal.Warn;
                        if (!string.IsNullOrEmpty(warn))
                        {
                            __builder2.OpenElement(72, "em");
                            __builder2.AddContent(73, warn);
                            __builder2.CloseElement();
                        }
                        var qual = proposal.Qual;
                        if (!string.IsNullOrEmpty(qual))
                        {
                            __builder2.OpenElement(74, "em");
                            __builder2.AddAttribute(75, "data-q", "1");
                            __builder2.AddContent(76, qual);
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                        // A non-empty Now shows the current wording next to the proposed Text,
                        // under the Now and Becomes labels. Otherwise Text appears on its own.
                        var now = proposal.Now;
                        if (!string.IsNullOrEmpty(now))
                        {
                            __builder2.OpenElement(77, "span");
                            __builder2.AddAttribute(78, "class", "as-abnb");
                            __builder2.OpenElement(79, "span");
                            __builder2.AddAttribute(80, "class", "as-abnow");
                            // The Now and Becomes labels are fixed markup, while the values beside
                            // them go through AddContent and are therefore HTML-encoded.
                            __builder2.AddMarkupContent(81, "<u>Now</u>");
                            __builder2.AddContent(82, now);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(83, " ");
                            __builder2.OpenElement(84, "span");
                            __builder2.AddAttribute(85, "class", "as-abpt2");
                            __builder2.AddMarkupContent(86, "<u>Becomes</u>");
                            __builder2.AddContent(87, proposal.Text);
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        else
                        {
                            __builder2.OpenElement(88, "span");
                            __builder2.AddAttribute(89, "class", "as-abpt");
                            __builder2.AddContent(90, proposal.Text);
                            __builder2.CloseElement();
                        }
                        // The source quote appears only when Source is non-empty. From is nested
                        // inside it, so a From without a Source never shows.
                        var source = proposal.Source;
                        if (!string.IsNullOrEmpty(source))
                        {
                            __builder2.OpenElement(91, "i");
                            __builder2.AddAttribute(92, "class", "as-absrc");
                            var from = proposal.From;
                            if (!string.IsNullOrEmpty(from))
                            {
                                __builder2.OpenElement(93, "u");
                                __builder2.AddContent(94, from);
                                __builder2.CloseElement();
                            }
                            __builder2.AddMarkupContent(95, "“");
                            // Trim strips any run of curly or straight double quotes from both
                            // ends before the fixed curly quotes are added around it, so
                            // already-quoted text is not wrapped twice. A source of “at breakfast”
                            // comes out once quoted, and quote marks inside the text are kept.
                            __builder2.AddContent(96, source.Trim('“', '”', '"'));
                            __builder2.AddMarkupContent(97, "”");
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();

                // TailBlocks use the same row markup as Blocks but their own sequence numbers.
                // They appear only in this stage-two draft branch, after the proposals.
                foreach (var block in TailBlocks)
                {
                    __builder2.OpenElement(98, "div");
                    __builder2.AddAttribute(99, "class", "as-abgrp");
                    __builder2.OpenElement(100, "span");
                    __builder2.AddAttribute(101, "class", "as-abh");
                    __builder2.AddContent(102, block.Head);
                    __builder2.CloseElement();
                    foreach (var item in block.Items)
                    {
                        __builder2.OpenElement(103, "div");
                        __builder2.AddAttribute(104, "class", "as-abli");
                        __builder2.AddAttribute(105, "data-w", block.Wait ? "1" : "0");
                        __builder2.AddMarkupContent(106, "<i></i>");
                        __builder2.OpenElement(107, "span");
                        __builder2.AddContent(108, item);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                }
            }

            // The choice list renders for any flow that has at least one choice. It sits after the
            // blocks and before the flow-specific fields.
            if (Choices.Count > 0)
            {
                __builder2.OpenElement(109, "div");
                __builder2.AddAttribute(110, "class", "as-docs");
                __builder2.AddAttribute(111, "role", "radiogroup");
                // The radio group takes its accessible name from Title, since this list has no
                // visible heading of its own.
                __builder2.AddAttribute(112, "aria-label", Title);
                foreach (var choice in Choices)
                {
                    var key = choice.Key;
                    // A choice is marked on only when its key equals _pick, so at most one is on
                    // if the keys are distinct. When _pick matches no key, none is on.
                    var on = _pick == key;
                    __builder2.OpenElement(113, "button");
                    __builder2.AddAttribute(114, "type", "button");
                    __builder2.AddAttribute(115, "class", "as-doc");
                    __builder2.AddAttribute(116, "role", "radio");
                    __builder2.AddAttribute(117, "aria-checked", on ? "true" : "false");
                    __builder2.AddAttribute(118, "data-on", on ? "1" : "0");
                    // Pick receives the per-iteration key. Anything beyond the selection that a
                    // change of choice affects is left to Pick.
                    __builder2.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(key)));
                    __builder2.OpenElement(120, "span");
                    __builder2.AddAttribute(121, "class", "as-dm");
                    __builder2.AddAttribute(122, "aria-hidden", "true");
                    if (on)
                    {
                        __builder2.AddMarkupContent(123, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M3.4 8.4 6.4 11.4l6.2-6.8\"></path></svg>");
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(124, " ");
                    __builder2.OpenElement(125, "b");
                    __builder2.AddContent(126, choice.Label);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(127, " ");
                    __builder2.OpenElement(128, "span");
                    __builder2.AddAttribute(129, "class", "as-dn");
                    __builder2.AddContent(130, choice.Note);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }

            // The string comparison is exact. A Flow value that no case matches adds no fields,
            // leaving only the common sections above.
            switch (Request.Flow)
            {
                case "decide":
                    // For an ended record only the reopen choice adds fields. Any other pick on an
                    // ended record shows nothing further here. For a record that has not ended,
                    // the branches below are tried in order.
                    if (EndedRecord && _pick == "reopen")
                    {
                        __builder2.OpenElement(131, "div");
                        __builder2.AddAttribute(132, "class", "as-abfld");
                        __builder2.AddMarkupContent(133, "<span class=\"as-abl\" id=\"as-rreason\">Why is it being reopened?</span> ");
                        __builder2.OpenElement(134, "span");
                        __builder2.AddAttribute(135, "class", "as-abchips");
                        __builder2.AddAttribute(136, "role", "radiogroup");
                        __builder2.AddAttribute(137, "aria-labelledby", "as-rreason");
                        // One chip is rendered per key in PlanReopenReasons.Keys, labelled through
                        // PlanReopenReasons.Label. The key itself is what gets stored in
                        // _reopenReason.
                        foreach (var reasonKey in PlanReopenReasons.Keys)
                        {
                            var rk = reasonKey;
                            __builder2.OpenElement(138, "button");
                            __builder2.AddAttribute(139, "type", "button");
                            __builder2.AddAttribute(140, "class", "as-abchip");
                            __builder2.AddAttribute(141, "role", "radio");
                            __builder2.AddAttribute(142, "aria-checked", _reopenReason == rk ? "true" : "false");
                            __builder2.AddAttribute(143, "data-on", _reopenReason == rk ? "1" : "0");
                            // Clicking a chip only assigns the value, so clicking the chip that is
                            // already chosen leaves it chosen. There is no way to clear the choice
                            // from here.
                            __builder2.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _reopenReason = rk; }));
                            __builder2.AddContent(145, PlanReopenReasons.Label(rk));
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        // The free-text box appears only for "other". Choosing another chip hides
                        // it, but nothing here clears _reopenNote, so earlier text is kept.
                        if (_reopenReason == "other")
                        {
                            __builder2.OpenElement(146, "label");
                            __builder2.AddAttribute(147, "class", "as-abfld");
                            __builder2.AddMarkupContent(148, "<span class=\"as-abl\">Say why</span> ");
                            __builder2.OpenElement(149, "input");
                            __builder2.AddAttribute(150, "class", "as-abin");
                            __builder2.AddAttribute(151, "placeholder", "Required");
                            // The value attribute, the oninput binder and SetUpdatesAttributeName
                            // together make up Blazor's bind-on-input pattern. The field updates
                            // on every keystroke, and the renderer knows the browser changes
                            // value, so its copy stays in step.
                            __builder2.AddAttribute(152, "value", BindConverter.FormatValue(_reopenNote));
                            __builder2.AddAttribute(153, "oninput", EventCallback.Factory.CreateBinder(this, __value => _reopenNote = __value, _reopenNote));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                    }
                    else if (!EndedRecord)
                    {
                        // The hold reason is bound to _closing, the same field as the closing text
                        // in the Ending branch. Its review date shares _review with the objective
                        // branch, so text typed in one branch is still there if the state moves to
                        // the other.
                        if (_pick == "hold")
                        {
                            // AsmtTextField binds through Value and ValueChanged, a
                            // component-level binding, rather than the attribute pair used for the
                            // plain inputs.
                            __builder2.OpenComponent<AsmtTextField>(154);
                            __builder2.AddComponentParameter(155, "Label", "Why it is being put on hold");
                            __builder2.AddComponentParameter(156, "ClientFirstName", Session.FirstName);
                            __builder2.AddComponentParameter(157, "Placeholder", "What is pausing it, and what has to change before it picks up again?");
                            __builder2.AddComponentParameter(158, "Value", _closing);
                            __builder2.AddComponentParameter(159, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _closing = __value));
                            __builder2.CloseComponent();
                            __builder2.AddMarkupContent(160, " ");
                            __builder2.OpenElement(161, "label");
                            __builder2.AddAttribute(162, "class", "as-abfld");
                            __builder2.AddMarkupContent(163, "<span class=\"as-abl\">When to review</span> ");
                            __builder2.OpenElement(164, "input");
                            __builder2.AddAttribute(165, "class", "as-abin");
                            __builder2.AddAttribute(166, "placeholder", "e.g. December 2026");
                            __builder2.AddAttribute(167, "value", BindConverter.FormatValue(_review));
                            __builder2.AddAttribute(168, "oninput", EventCallback.Factory.CreateBinder(this, __value => _review = __value, _review));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        else if (Ending)
                        {
                            __builder2.OpenComponent<AsmtTextField>(169);
                            __builder2.AddComponentParameter(170, "Label", ItemRisk != null ? "Closing notes" : "Closing statement");
                            __builder2.AddComponentParameter(171, "ClientFirstName", Session.FirstName);
                            __builder2.AddComponentParameter(172, "Placeholder", ItemRisk != null
                                ? "What changed, and why it is no longer a risk?"
                                : "Why is this ending? What did " + Session.FirstName + " achieve, or why are we stopping?");
                            __builder2.AddComponentParameter(173, "Value", _closing);
                            __builder2.AddComponentParameter(174, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _closing = __value));
                            __builder2.CloseComponent();
                        }
                        else if (ItemObjective != null)
                        {
                            __builder2.OpenElement(175, "label");
                            __builder2.AddAttribute(176, "class", "as-abfld");
                            __builder2.AddMarkupContent(177, "<span class=\"as-abl\">When to review</span> ");
                            __builder2.OpenElement(178, "input");
                            __builder2.AddAttribute(179, "class", "as-abin");
                            __builder2.AddAttribute(180, "placeholder", "e.g. December 2026");
                            __builder2.AddAttribute(181, "value", BindConverter.FormatValue(_review));
                            __builder2.AddAttribute(182, "oninput", EventCallback.Factory.CreateBinder(this, __value => _review = __value, _review));
                            __builder2.SetUpdatesAttributeName("value");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                    }
                    break;

                // At stage one the routine draft asks for the change to be made, bound to _brief.
                // At stage two this case adds nothing, and the proposals above take over.
                case "draft-routine":
                    if (_stage == 1)
                    {
                        __builder2.OpenComponent<AsmtTextField>(183);
                        __builder2.AddComponentParameter(184, "Label", "What should change");
                        __builder2.AddComponentParameter(185, "ClientFirstName", Session.FirstName);
                        __builder2.AddComponentParameter(186, "Placeholder", "e.g. She takes them with breakfast now, not before it. Staff wait in the kitchen rather than handing them over.");
                        __builder2.AddComponentParameter(187, "Value", _brief);
                        __builder2.AddComponentParameter(188, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _brief = __value));
                        __builder2.CloseComponent();
                    }
                    break;

                // The plural routine draft uses the same _brief field with an optional prompt, and
                // shows it at stage one only.
                case "draft-routines":
                    if (_stage == 1)
                    {
                        __builder2.OpenComponent<AsmtTextField>(189);
                        __builder2.AddComponentParameter(190, "Label", "Anything it should know (optional)");
                        __builder2.AddComponentParameter(191, "ClientFirstName", Session.FirstName);
                        __builder2.AddComponentParameter(192, "Placeholder", "e.g. The evenings are the hard part. Keep each routine short enough for a new staff member.");
                        __builder2.AddComponentParameter(193, "Value", _brief);
                        __builder2.AddComponentParameter(194, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _brief = __value));
                        __builder2.CloseComponent();
                    }
                    break;

                // Four flow names share one case. The label says the box is optional, and the
                // placeholder comes from BriefPlaceholder, so the hint text varies while the field
                // stays _brief.
                case "draft":
                case "draft-about":
                case "draft-domain":
                case "draft-risk":
                    if (_stage == 1)
                    {
                        __builder2.OpenComponent<AsmtTextField>(195);
                        __builder2.AddComponentParameter(196, "Label", "Your brain dump (optional)");
                        __builder2.AddComponentParameter(197, "ClientFirstName", Session.FirstName);
                        __builder2.AddComponentParameter(198, "Placeholder", BriefPlaceholder);
                        __builder2.AddComponentParameter(199, "Value", _brief);
                        __builder2.AddComponentParameter(200, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _brief = __value));
                        __builder2.CloseComponent();
                    }
                    break;

                case "return":
                    // The return comment always shows in this flow, with no stage check. Its
                    // placeholder begins with Author, and the comment is bound to _comment.
                    __builder2.OpenComponent<AsmtTextField>(201);
                    __builder2.AddComponentParameter(202, "Label", "What has to change");
                    __builder2.AddComponentParameter(203, "ClientFirstName", Session.FirstName);
                    __builder2.AddComponentParameter(204, "Placeholder", Author + " reads this word for word. Say which step and what is wrong.");
                    __builder2.AddComponentParameter(205, "Value", _comment);
                    __builder2.AddComponentParameter(206, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _comment = __value));
                    __builder2.CloseComponent();
                    // The note about page notes appears only when A.Extras.GmNotes has at least
                    // one entry. Count is given both forms of the phrase, singular with "goes" and
                    // plural with "go", along with the number.
                    if (A.Extras.GmNotes.Count > 0)
                    {
                        __builder2.OpenElement(207, "span");
                        __builder2.AddAttribute(208, "class", "as-abpt");
                        __builder2.AddContent(209, Count(A.Extras.GmNotes.Count, "note you wrote on the pages goes", "notes you wrote on the pages go"));
                        __builder2.AddContent(210, " back with it, each on its own place.");
                        __builder2.CloseElement();
                    }
                    break;

                // The participant form binds _personName and _personRelationship, the same fields
                // the helper flow's name section uses. Only one flow renders at a time.
                case "participant":
                    __builder2.OpenElement(211, "label");
                    __builder2.AddAttribute(212, "class", "as-abfld");
                    __builder2.AddMarkupContent(213, "<span class=\"as-abl\">Name</span> ");
                    __builder2.OpenElement(214, "input");
                    __builder2.AddAttribute(215, "class", "as-abin");
                    __builder2.AddAttribute(216, "placeholder", "Their name, as the person calls them");
                    __builder2.AddAttribute(217, "value", BindConverter.FormatValue(_personName));
                    __builder2.AddAttribute(218, "oninput", EventCallback.Factory.CreateBinder(this, __value => _personName = __value, _personName));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(219, " ");
                    __builder2.OpenElement(220, "div");
                    __builder2.AddAttribute(221, "class", "as-abfld");
                    __builder2.OpenElement(222, "span");
                    __builder2.AddAttribute(223, "class", "as-abl");
                    __builder2.AddAttribute(224, "id", "as-prel");
                    __builder2.AddContent(225, "What they are to ");
                    __builder2.AddContent(226, Session.FirstName);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(227, " ");
                    __builder2.OpenElement(228, "span");
                    __builder2.AddAttribute(229, "class", "as-abchips");
                    __builder2.AddAttribute(230, "role", "radiogroup");
                    __builder2.AddAttribute(231, "aria-labelledby", "as-prel");
                    // Each relationship string is shown as the chip text and stored as it is, so
                    // the stored value is exactly the displayed text.
                    foreach (var relationship in AsmtSetupStep.Relationships)
                    {
                        var r = relationship;
                        __builder2.OpenElement(232, "button");
                        __builder2.AddAttribute(233, "type", "button");
                        __builder2.AddAttribute(234, "class", "as-abchip");
                        __builder2.AddAttribute(235, "role", "radio");
                        __builder2.AddAttribute(236, "aria-checked", _personRelationship == r ? "true" : "false");
                        __builder2.AddAttribute(237, "data-on", _personRelationship == r ? "1" : "0");
                        // As with the other chip groups, clicking only assigns the value, so a
                        // relationship cannot be cleared once chosen.
                        __builder2.AddAttribute(238, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _personRelationship = r; }));
                        __builder2.AddContent(239, r);
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    break;

                case "helper":
                    // The participant picker appears only when no HelperIndex is set and at least
                    // one participant can be picked.
                    if (!HelperIndex.HasValue && PickableParticipants.Count > 0)
                    {
                        __builder2.OpenElement(240, "div");
                        __builder2.AddAttribute(241, "class", "as-abfld");
                        __builder2.AddMarkupContent(242, "<span class=\"as-abl\" id=\"as-hwho\">Who</span> ");
                        __builder2.OpenElement(243, "div");
                        __builder2.AddAttribute(244, "class", "as-docs");
                        __builder2.AddAttribute(245, "role", "radiogroup");
                        __builder2.AddAttribute(246, "aria-labelledby", "as-hwho");
                        foreach (var participant in PickableParticipants)
                        {
                            var p = participant;
                            // picked compares names, so two listed participants with the same Name
                            // would both show as picked.
                            var picked = _helperFrom == p.Name;
                            __builder2.OpenElement(247, "button");
                            __builder2.AddAttribute(248, "type", "button");
                            __builder2.AddAttribute(249, "class", "as-doc");
                            __builder2.AddAttribute(250, "role", "radio");
                            __builder2.AddAttribute(251, "aria-checked", picked ? "true" : "false");
                            __builder2.AddAttribute(252, "data-on", picked ? "1" : "0");
                            // The whole participant is passed to PickHelperFrom. What it copies
                            // into the other fields is decided there.
                            __builder2.AddAttribute(253, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickHelperFrom(p)));
                            __builder2.OpenElement(254, "span");
                            __builder2.AddAttribute(255, "class", "as-dm");
                            __builder2.AddAttribute(256, "aria-hidden", "true");
                            if (picked)
                            {
                                __builder2.AddMarkupContent(257, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M3.4 8.4 6.4 11.4l6.2-6.8\"></path></svg>");
                            }
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(258, " ");
                            __builder2.OpenElement(259, "b");
                            __builder2.AddContent(260, p.Name);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(261, " ");
                            __builder2.OpenElement(262, "span");
                            __builder2.AddAttribute(263, "class", "as-dn");
                            __builder2.AddContent(264, p.Relationship);
                            __builder2.AddMarkupContent(265, " · took part");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        // Somebody else is marked only when _helperFrom equals the empty string. A
                        // null _helperFrom marks nothing, so before any choice no option in the
                        // picker is on.
                        var someoneElse = _helperFrom == "";
                        __builder2.OpenElement(266, "button");
                        __builder2.AddAttribute(267, "type", "button");
                        __builder2.AddAttribute(268, "class", "as-doc");
                        __builder2.AddAttribute(269, "role", "radio");
                        __builder2.AddAttribute(270, "aria-checked", someoneElse ? "true" : "false");
                        __builder2.AddAttribute(271, "data-on", someoneElse ? "1" : "0");
                        // Passing null is how the Somebody else option reaches PickHelperFrom. The
                        // marked state above depends on what that method then stores in
                        // _helperFrom.
                        __builder2.AddAttribute(272, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickHelperFrom(null)));
                        __builder2.OpenElement(273, "span");
                        __builder2.AddAttribute(274, "class", "as-dm");
                        __builder2.AddAttribute(275, "aria-hidden", "true");
                        if (someoneElse)
                        {
                            __builder2.AddMarkupContent(276, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M3.4 8.4 6.4 11.4l6.2-6.8\"></path></svg>");
                        }
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(277, " ");
                        __builder2.AddMarkupContent(278, "<b>Somebody else</b> ");
                        __builder2.AddMarkupContent(279, "<span class=\"as-dn\">Not recorded under Who took part. Name them below.</span>");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }

                    // The name and relationship fields show when HelperIndex is set, when no
                    // participant can be picked, or when Somebody else is marked. With two
                    // pickable participants and _helperFrom null, only the picker shows. With
                    // _helperFrom equal to the empty string, the picker and the fields both show.
                    // With HelperIndex set, only the fields show.
                    if (HelperIndex.HasValue || PickableParticipants.Count == 0 || _helperFrom == "")
                    {
                        __builder2.OpenElement(280, "label");
                        __builder2.AddAttribute(281, "class", "as-abfld");
                        __builder2.AddMarkupContent(282, "<span class=\"as-abl\">Name</span> ");
                        __builder2.OpenElement(283, "input");
                        __builder2.AddAttribute(284, "class", "as-abin");
                        __builder2.AddAttribute(285, "placeholder", "Their name");
                        __builder2.AddAttribute(286, "value", BindConverter.FormatValue(_personName));
                        __builder2.AddAttribute(287, "oninput", EventCallback.Factory.CreateBinder(this, __value => _personName = __value, _personName));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(288, " ");
                        __builder2.OpenElement(289, "div");
                        __builder2.AddAttribute(290, "class", "as-abfld");
                        __builder2.OpenElement(291, "span");
                        __builder2.AddAttribute(292, "class", "as-abl");
                        __builder2.AddAttribute(293, "id", "as-hrel");
                        __builder2.AddContent(294, "What they are to ");
                        __builder2.AddContent(295, Session.FirstName);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(296, " ");
                        __builder2.OpenElement(297, "span");
                        __builder2.AddAttribute(298, "class", "as-abchips");
                        __builder2.AddAttribute(299, "role", "radiogroup");
                        __builder2.AddAttribute(300, "aria-labelledby", "as-hrel");
                        foreach (var relationship in AsmtSetupStep.Relationships)
                        {
                            var r = relationship;
                            __builder2.OpenElement(301, "button");
                            __builder2.AddAttribute(302, "type", "button");
                            __builder2.AddAttribute(303, "class", "as-abchip");
                            __builder2.AddAttribute(304, "role", "radio");
                            __builder2.AddAttribute(305, "aria-checked", _personRelationship == r ? "true" : "false");
                            __builder2.AddAttribute(306, "data-on", _personRelationship == r ? "1" : "0");
                            __builder2.AddAttribute(307, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _personRelationship = r; }));
                            __builder2.AddContent(308, r);
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }

                    __builder2.OpenElement(309, "div");
                    __builder2.AddAttribute(310, "class", "as-abfld");
                    __builder2.AddMarkupContent(311, "<span class=\"as-abl\" id=\"as-hrole\">What they did</span> ");
                    __builder2.OpenElement(312, "div");
                    __builder2.AddAttribute(313, "class", "as-docs");
                    __builder2.AddAttribute(314, "role", "radiogroup");
                    __builder2.AddAttribute(315, "aria-labelledby", "as-hrole");
                    // Each role tuple supplies a key, a label and a note. Only the key is stored
                    // in _helperRole. The role list renders in every helper render, whatever the
                    // picker state.
                    foreach (var (roleKey, roleLabel, roleNote) in AsmtSetupStep.HelperRoles)
                    {
                        var key = roleKey;
                        var on = _helperRole == key;
                        __builder2.OpenElement(316, "button");
                        __builder2.AddAttribute(317, "type", "button");
                        __builder2.AddAttribute(318, "class", "as-doc");
                        __builder2.AddAttribute(319, "role", "radio");
                        __builder2.AddAttribute(320, "aria-checked", on ? "true" : "false");
                        __builder2.AddAttribute(321, "data-on", on ? "1" : "0");
                        // Selecting a role assigns its key and nothing else, so the role choice is
                        // independent of who was picked above.
                        __builder2.AddAttribute(322, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _helperRole = key; }));
                        __builder2.OpenElement(323, "span");
                        __builder2.AddAttribute(324, "class", "as-dm");
                        __builder2.AddAttribute(325, "aria-hidden", "true");
                        if (on)
                        {
                            __builder2.AddMarkupContent(326, "<svg width=\"10\" height=\"10\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M3.4 8.4 6.4 11.4l6.2-6.8\"></path></svg>");
                        }
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(327, " ");
                        __builder2.OpenElement(328, "b");
                        __builder2.AddContent(329, roleLabel);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(330, " ");
                        __builder2.OpenElement(331, "span");
                        __builder2.AddAttribute(332, "class", "as-dn");
                        __builder2.AddContent(333, roleNote);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(334, " ");
                    // The optional note is a plain input bound to _helperNote on every keystroke,
                    // like the other plain inputs.
                    __builder2.OpenElement(335, "label");
                    __builder2.AddAttribute(336, "class", "as-abfld");
                    __builder2.AddMarkupContent(337, "<span class=\"as-abl\">Note (optional)</span> ");
                    __builder2.OpenElement(338, "input");
                    __builder2.AddAttribute(339, "class", "as-abin");
                    __builder2.AddAttribute(340, "placeholder", "What they gave, e.g. the dates over the phone.");
                    __builder2.AddAttribute(341, "value", BindConverter.FormatValue(_helperNote));
                    __builder2.AddAttribute(342, "oninput", EventCallback.Factory.CreateBinder(this, __value => _helperNote = __value, _helperNote));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    break;

                case "meeting":
                    __builder2.OpenElement(343, "div");
                    __builder2.AddAttribute(344, "class", "as-abfld");
                    __builder2.AddMarkupContent(345, "<span class=\"as-abl\" id=\"as-mtype\">Type</span> ");
                    __builder2.OpenElement(346, "span");
                    __builder2.AddAttribute(347, "class", "as-abchips");
                    __builder2.AddAttribute(348, "role", "radiogroup");
                    __builder2.AddAttribute(349, "aria-labelledby", "as-mtype");
                    // Meeting types are stored as they are in _meetingType, while the chip text
                    // comes from AssessmentWords.MeetingTypeName.
                    foreach (var meetingType in MeetingTypes)
                    {
                        var t = meetingType;
                        __builder2.OpenElement(350, "button");
                        __builder2.AddAttribute(351, "type", "button");
                        __builder2.AddAttribute(352, "class", "as-abchip");
                        __builder2.AddAttribute(353, "role", "radio");
                        __builder2.AddAttribute(354, "aria-checked", _meetingType == t ? "true" : "false");
                        __builder2.AddAttribute(355, "data-on", _meetingType == t ? "1" : "0");
                        __builder2.AddAttribute(356, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _meetingType = t; }));
                        __builder2.AddContent(357, AssessmentWords.MeetingTypeName(t));
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(358, " ");
                    __builder2.OpenElement(359, "label");
                    __builder2.AddAttribute(360, "class", "as-abfld");
                    __builder2.AddMarkupContent(361, "<span class=\"as-abl\">Date</span> ");
                    // The date is a component bound through Value and ValueChanged, and
                    // _meetingDate is nullable.
                    __builder2.OpenComponent<DsDateField<DateTime?>>(362);
                    __builder2.AddComponentParameter(363, "Class", "as-abin");
                    __builder2.AddComponentParameter(364, "Value", _meetingDate);
                    __builder2.AddComponentParameter(365, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, __value => _meetingDate = __value));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(366, " ");
                    // The meeting notes are optional and bound to _meetingNotes, the last of the
                    // meeting fields.
                    __builder2.OpenComponent<AsmtTextField>(367);
                    __builder2.AddComponentParameter(368, "Label", "Notes (optional)");
                    __builder2.AddComponentParameter(369, "ClientFirstName", Session.FirstName);
                    __builder2.AddComponentParameter(370, "Placeholder", "Who was there, and anything the plan does not already say.");
                    __builder2.AddComponentParameter(371, "Value", _meetingNotes);
                    __builder2.AddComponentParameter(372, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _meetingNotes = __value));
                    __builder2.CloseComponent();
                    break;

                case "move":
                    __builder2.OpenElement(373, "div");
                    __builder2.AddAttribute(374, "class", "as-abfld");
                    __builder2.AddMarkupContent(375, "<span class=\"as-abl\" id=\"as-mdom\">Move it to</span> ");
                    __builder2.OpenElement(376, "span");
                    __builder2.AddAttribute(377, "class", "as-abchips");
                    __builder2.AddAttribute(378, "role", "radiogroup");
                    __builder2.AddAttribute(379, "aria-labelledby", "as-mdom");
                    // The list offers every domain of Session.Assessment.Domains except the one
                    // whose LifeDomainId equals ItemDomainId, so an item cannot be moved to its
                    // own domain. OrderBy is stable, so domains with equal SortOrder keep their
                    // list order.
                    foreach (var domain in Session.Assessment.Domains
                                 .OrderBy(d => d.SortOrder)
                                 .Where(d => d.LifeDomainId != ItemDomainId))
                    {
                        var id = domain.LifeDomainId;
                        __builder2.OpenElement(380, "button");
                        __builder2.AddAttribute(381, "type", "button");
                        __builder2.AddAttribute(382, "class", "as-abchip");
                        __builder2.AddAttribute(383, "role", "radio");
                        __builder2.AddAttribute(384, "aria-checked", _moveTo == id ? "true" : "false");
                        __builder2.AddAttribute(385, "data-on", _moveTo == id ? "1" : "0");
                        // _moveTo holds a LifeDomainId. If it already equals ItemDomainId, that
                        // domain is filtered out and no chip shows as on.
                        __builder2.AddAttribute(386, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _moveTo = id; }));
                        __builder2.AddContent(387, domain.Name);
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(388, " ");
                    // The move reason is bound to _reason. The "Required" in the placeholder is
                    // only prompt text in this markup.
                    __builder2.OpenComponent<AsmtTextField>(389);
                    __builder2.AddComponentParameter(390, "Label", "Why it is moving");
                    __builder2.AddComponentParameter(391, "ClientFirstName", Session.FirstName);
                    __builder2.AddComponentParameter(392, "Placeholder", "Required. Whoever reads the plan next sees this.");
                    __builder2.AddComponentParameter(393, "Value", _reason);
                    __builder2.AddComponentParameter(394, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _reason = __value));
                    __builder2.CloseComponent();
                    break;
            }

            // This closes the body wrapper div, after whichever flow case ran, or after none when
            // the flow matched no case.
            __builder2.CloseElement();
        }));
        // This closes the DsDrawer component. The Body fragment above is passed to it but runs
        // only when the drawer renders it.
        __builder.CloseComponent();
    }
}
