/*
 * Renders one pane of a numbered assessment-setup flow, picking it by the workflow's step number.
 * All state lives in the ReferenceAssessmentWorkflow passed in as Flow: this component reads its
 * flags and text lines, and sends each toggle click or segment change back to a Flow method. Each
 * handler is created with this component as receiver, so the pane re-renders after every change
 * and picks up the new state. Step 1 covers support types, step 2 holds, step 3 domains, and the
 * last pane ratings plus a summary of everything the save will do.
 */
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// The panes of the reference assessment flow, one per numbered step: a labelled input, then the
/// recite of what that will do on save.
/// </summary>
public class ReferenceAssessmentBody : ComponentBase
{
    /// <summary>
    /// Every branch reads this without a null check, so it must be supplied before the first
    /// render. EditorRequired only raises a design-time warning; it does not enforce the value.
    /// </summary>
    [Parameter, EditorRequired] public ReferenceAssessmentWorkflow Flow { get; set; } = default!;

    /// <summary>
    /// The coverage settings a manager picks from, fixed rather than looked up.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> CoverageOptions =
        ReferenceAssessmentWorkflow.Choices
            .Select(c => new DsSegment.Option(c.Item1.ToString(), c.Item2))
            .ToList();


    /// <summary>
    /// Steps 1, 2 and 3 each render their own block and return. Any other step value, including 0
    /// or anything above 3, falls through to the ratings pane at the end. The sequence numbers are
    /// fixed per source position so Blazor's diff can match elements between renders; they must
    /// stay literal and unique to each call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Flow.Step == 1)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.OpenElement(2, "span");
            __builder.AddAttribute(3, "class", "wf-hint");
            __builder.AddContent(4, "The support types a manager can choose from when starting an assessment for a client on this type. Direct support is counted in hours and cannot be offered alongside the other three.");
            __builder.CloseElement();
            // When support types can't be set, the toggle list is left out entirely and the
            // read-only line below replaces it. The summary line in between shows either way.
            if (Flow.SetsSupportTypes)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "adm-cov-list");
                __builder.AddAttribute(7, "data-gap", "1");
                foreach (var sp in Flow.SupportChoices)
                {
                    // choice is what the click handler captures. Item1 is the key passed to Offers
                    // and ToggleSupport, and Item2 and Item3 are the two texts shown, joined by a
                    // middle dot.
                    var choice = sp;
                    // on drives both aria-checked and data-on, so screen readers and styling see
                    // the same state.
                    bool on = Flow.Offers(choice.Item1);

                    __builder.OpenElement(8, "button");
                    __builder.AddAttribute(9, "type", "button");
                    __builder.AddAttribute(10, "class", "wf-tog");
                    __builder.AddAttribute(11, "role", "checkbox");
                    __builder.AddAttribute(12, "aria-checked", on ? "true" : "false");
                    __builder.AddAttribute(13, "data-on", on ? "1" : "0");
                    // After ToggleSupport runs, the component re-renders, so every button's state,
                    // SupportLine and SupportProblem are all read again from Flow.
                    __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.ToggleSupport(choice.Item1)));
                    __builder.AddMarkupContent(15, "<span class=\"wf-chk\"></span>\r\n                        ");
                    __builder.OpenElement(16, "span");
                    __builder.AddAttribute(17, "class", "adm-cov-stage");
                    __builder.AddContent(18, choice.Item2);
                    __builder.AddMarkupContent(19, " · ");
                    __builder.AddContent(20, choice.Item3);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(21, "span");
            __builder.AddAttribute(22, "class", "wf-glab");
            __builder.AddContent(23, Flow.SupportLine);
            __builder.CloseElement();
            if (!Flow.SetsSupportTypes)
            {
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "wf-hint");
                __builder.AddContent(26, Flow.SupportReadOnlyLine);
                __builder.CloseElement();
            }
            // The warning appears only when SupportProblem is non-null. The pattern binds it to
            // reason, so the property is read once per render. role alert makes assistive
            // technology announce it when it appears.
            if (Flow.SupportProblem is { } reason)
            {
                __builder.OpenElement(27, "div");
                __builder.AddAttribute(28, "class", "wf-warn");
                __builder.AddAttribute(29, "role", "alert");
                __builder.AddMarkupContent(30, "<span class=\"wf-tag\">Not allowed</span>\r\n                ");
                __builder.OpenElement(31, "span");
                __builder.AddContent(32, reason);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            return;
        }

        if (Flow.Step == 2)
        {
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "wf-sc");
            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "wf-hint");
            __builder.AddContent(37, "Required — the assessment is not finished until the plan holds at least one. Optional — a manager adds them where they help. Not used — none are added, by hand or by a draft.");
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n\r\n        ");
            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "adm-cov-list");
            foreach (var kind in Flow.Kinds)
            {
                // c is read once per row and feeds both the switched-off marker and the segment's
                // Value.
                var k = kind; var c = Flow.HoldOf(k);
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "class", "adm-cov-row");
                // data-out is "1" only for HideAlways, marking rows that are not used.
                __builder.AddAttribute(43, "data-out", c == PlanDomainCoverage.HideAlways ? "1" : "0");
                __builder.OpenElement(44, "span");
                __builder.AddAttribute(45, "class", "adm-cov-name");
                // The segment points at this name through LabelledBy, so the id and the LabelledBy
                // value must be built the same way from k. A kind listed twice in Kinds would
                // produce duplicate ids.
                __builder.AddAttribute(46, "id", "hold-" + k);
                __builder.AddContent(47, PlanHoldsRules.Name(k));
                __builder.CloseElement();
                __builder.AddMarkupContent(48, "\r\n                    ");
                __builder.OpenComponent<DsSegment>(49);
                __builder.AddComponentParameter(50, "Class", "adm-cov-ctl");
                __builder.AddComponentParameter(51, "Small", true);
                __builder.AddComponentParameter(52, "Fill", true);
                __builder.AddComponentParameter(53, "Options", CoverageOptions);
                __builder.AddComponentParameter(54, "Value", c.ToString());
                // The segment returns the key of the picked option. Enum.Parse turns it into
                // PlanDomainCoverage, and throws if it is not a member of that enum. SetHold then
                // stores the result for kind k.
                __builder.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Flow.SetHold(k, Enum.Parse<PlanDomainCoverage>(v))));
                __builder.AddComponentParameter(56, "LabelledBy", $"hold-{k}");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(57, "\r\n\r\n        ");
            __builder.OpenElement(58, "span");
            __builder.AddAttribute(59, "class", "wf-glab");
            __builder.AddContent(60, Flow.HoldLine);
            __builder.CloseElement();
            // HoldsNone adds a warning under the summary line; the On save block below is shown
            // either way.
            if (Flow.HoldsNone)
            {
                __builder.OpenElement(61, "div");
                __builder.AddAttribute(62, "class", "wf-warn");
                __builder.AddMarkupContent(63, "<span class=\"wf-tag\">Nothing</span>\r\n                ");
                __builder.OpenElement(64, "span");
                __builder.AddContent(65, Flow.HoldNoneLine);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(66, "div");
            __builder.AddAttribute(67, "class", "wf-will");
            __builder.AddMarkupContent(68, "<span class=\"wf-wt\">On save</span>\r\n            ");
            __builder.OpenElement(69, "span");
            __builder.AddAttribute(70, "class", "wf-wl");
            __builder.AddMarkupContent(71, "<span>›</span>");
            __builder.OpenElement(72, "span");
            __builder.AddContent(73, Flow.WillHold);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(74, "\r\n            ");
            __builder.OpenElement(75, "span");
            __builder.AddAttribute(76, "class", "wf-wl");
            __builder.AddMarkupContent(77, "<span>›</span>");
            __builder.OpenElement(78, "span");
            __builder.AddContent(79, "Any already on a plan stay and carry forward. An assessment in progress follows this from its next save.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        if (Flow.Step == 3)
        {
            __builder.OpenElement(80, "div");
            __builder.AddAttribute(81, "class", "wf-sc");
            __builder.OpenElement(82, "span");
            __builder.AddAttribute(83, "class", "wf-hint");
            __builder.AddContent(84, "Required — the assessment is not finished until the domain is rated. Optional — it is there, and a manager fills it in where it is relevant. Not used — it is not in the assessment at all.");
            __builder.CloseElement();
            __builder.AddMarkupContent(85, "\r\n\r\n        ");
            __builder.OpenElement(86, "div");
            __builder.AddAttribute(87, "class", "adm-cov-list");
            foreach (var row in Flow.Domains)
            {
                // Same row pattern as step 2, but keyed by LifeDomainId and labelled with the
                // domain's Name. The id and LabelledBy are both built from LifeDomainId and must
                // stay equal.
                var d = row; var c = Flow.CoverageOf(d.LifeDomainId);
                __builder.OpenElement(88, "div");
                __builder.AddAttribute(89, "class", "adm-cov-row");
                __builder.AddAttribute(90, "data-out", c == PlanDomainCoverage.HideAlways ? "1" : "0");
                __builder.OpenElement(91, "span");
                __builder.AddAttribute(92, "class", "adm-cov-name");
                __builder.AddAttribute(93, "id", "cov-" + d.LifeDomainId);
                __builder.AddContent(94, d.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(95, "\r\n                    ");
                __builder.OpenComponent<DsSegment>(96);
                __builder.AddComponentParameter(97, "Class", "adm-cov-ctl");
                __builder.AddComponentParameter(98, "Small", true);
                __builder.AddComponentParameter(99, "Fill", true);
                __builder.AddComponentParameter(100, "Options", CoverageOptions);
                __builder.AddComponentParameter(101, "Value", c.ToString());
                // Parses the picked key the same way as step 2 and stores it with SetCoverage for
                // this domain.
                __builder.AddComponentParameter(102, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Flow.SetCoverage(d.LifeDomainId, Enum.Parse<PlanDomainCoverage>(v))));
                __builder.AddComponentParameter(103, "LabelledBy", $"cov-{d.LifeDomainId}");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(104, "\r\n\r\n        ");
            __builder.OpenElement(105, "span");
            __builder.AddAttribute(106, "class", "wf-glab");
            __builder.AddContent(107, Flow.DomainLine);
            __builder.CloseElement();
            // NoDomains shows a warning. Unlike step 2, this pane has no On save block.
            if (Flow.NoDomains)
            {
                __builder.OpenElement(108, "div");
                __builder.AddAttribute(109, "class", "wf-warn");
                __builder.AddMarkupContent(110, "<span class=\"wf-tag\">Nothing</span>\r\n                ");
                __builder.OpenElement(111, "span");
                __builder.AddContent(112, Flow.NoDomainsLine);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            return;
        }

        // Reached for any step other than 1 to 3.
        __builder.OpenElement(113, "div");
        __builder.AddAttribute(114, "class", "wf-sc");
        __builder.OpenElement(115, "span");
        __builder.AddAttribute(116, "class", "wf-hint");
        __builder.AddContent(117, "The rating the domain is given now, not the target it is heading for. It applies wherever the rating is given, in a required domain or an optional one.");
        __builder.CloseElement();

        // With no objectives, the rating toggles are replaced by a warning, but the On save
        // summary below is still shown.
        if (Flow.NoObjectives)
        {
            __builder.OpenElement(118, "div");
            __builder.AddAttribute(119, "class", "wf-warn");
            __builder.AddMarkupContent(120, "<span class=\"wf-tag\">None</span>\r\n                ");
            __builder.OpenElement(121, "span");
            __builder.AddContent(122, Flow.NoObjectivesLine);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(123, "div");
            __builder.AddAttribute(124, "class", "adm-cov-list");
            __builder.AddAttribute(125, "data-gap", "1");

            foreach (var stage in Flow.Stages)
            {
                // Compels decides whether this rating's toggle is on. The click passes the same
                // s.Rating to ToggleRating, and s is shown as rating, then name.
                var s = stage; bool on = Flow.Compels(s.Rating);
                __builder.OpenElement(126, "button");
                __builder.AddAttribute(127, "type", "button");
                __builder.AddAttribute(128, "class", "wf-tog");
                __builder.AddAttribute(129, "role", "checkbox");
                __builder.AddAttribute(130, "aria-checked", on ? "true" : "false");
                __builder.AddAttribute(131, "data-on", on ? "1" : "0");
                __builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.ToggleRating(s.Rating)));
                __builder.AddMarkupContent(133, "<span class=\"wf-chk\"></span>\r\n                        ");
                __builder.OpenElement(134, "span");
                __builder.AddAttribute(135, "class", "adm-cov-stage");
                __builder.AddContent(136, s.Rating);
                __builder.AddMarkupContent(137, " · ");
                __builder.AddContent(138, s.Name);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // Gathers the effects of every step in order: support, holds, domains and ratings, then a
        // fixed line about the access log. WillHold is the same line step 2 shows.
        __builder.OpenElement(139, "div");
        __builder.AddAttribute(140, "class", "wf-will");
        __builder.AddMarkupContent(141, "<span class=\"wf-wt\">On save</span>\r\n            ");
        __builder.OpenElement(142, "span");
        __builder.AddAttribute(143, "class", "wf-wl");
        __builder.AddMarkupContent(144, "<span>›</span>");
        __builder.OpenElement(145, "span");
        __builder.AddContent(146, Flow.WillSupport);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(147, "\r\n            ");
        __builder.OpenElement(148, "span");
        __builder.AddAttribute(149, "class", "wf-wl");
        __builder.AddMarkupContent(150, "<span>›</span>");
        __builder.OpenElement(151, "span");
        __builder.AddContent(152, Flow.WillHold);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(153, "\r\n            ");
        __builder.OpenElement(154, "span");
        __builder.AddAttribute(155, "class", "wf-wl");
        __builder.AddMarkupContent(156, "<span>›</span>");
        __builder.OpenElement(157, "span");
        __builder.AddContent(158, Flow.WillDomains);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(159, "\r\n            ");
        __builder.OpenElement(160, "span");
        __builder.AddAttribute(161, "class", "wf-wl");
        __builder.AddMarkupContent(162, "<span>›</span>");
        __builder.OpenElement(163, "span");
        __builder.AddContent(164, Flow.WillRatings);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(165, "\r\n            ");
        __builder.OpenElement(166, "span");
        __builder.AddAttribute(167, "class", "wf-wl");
        __builder.AddMarkupContent(168, "<span>›</span>");
        __builder.OpenElement(169, "span");
        __builder.AddContent(170, "The change is logged against your name in the access log.");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
