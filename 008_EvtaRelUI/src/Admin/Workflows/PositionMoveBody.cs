/*
 * Draws one of two views from the PositionMoveWorkflow passed in as Flow. Step 1 is the pick: the
 * position's holders as checkbox rows and the other positions as radio cards. Any other step is
 * the summary of counts, access changes and effects. The component keeps no state of its own.
 * Every click or keystroke goes to a Flow method (PickAll, PickNone, Toggle, SetSearch,
 * PickDestination), and each render reads Flow's properties afresh. In step 1, nothing past the
 * position header is drawn until Flow.Loaded is true.
 */
using Raldalio.Application.DTOs.Roles;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// The body of the move-people flow, and only the body. The shell it sits in gives the
/// title and the footer.
///
/// The first step picks who sits in the position and moves, and the position they move
/// to as radio cards. The second step sums up how many move and stay, what access changes
/// and what the move does.
/// </summary>
public class PositionMoveBody : ComponentBase
{
    /// <summary>
    /// The workflow model that owns all the state and handles every event. EditorRequired only
    /// warns a parent that omits it; if it is left unset, the first render throws at Flow.Step.
    /// </summary>
    [Parameter, EditorRequired] public PositionMoveWorkflow Flow { get; set; } = default!;

    /// <summary>
    /// The render tree is built by hand, and the sequence numbers are fixed per source position.
    /// Blazor's diff matches elements across renders by these numbers, so reuse or reordering would
    /// break it. Each callback is created with this as its receiver, so after Flow handles a click,
    /// this component re-renders and picks up the new state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Step 1 returns early at the end of its block; every other step value falls through to
        // the summary below.
        if (Flow.Step == 1)
        {
            // The pick: the position being touched, its holders, then the destinations.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.AddAttribute(2, "data-fill", "1");

            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "adm-who");
            // The avatar shows the position's abbreviation rather than a person's, at size 30.
            __builder.OpenComponent<DsAvatar>(5);
            __builder.AddComponentParameter(6, "Initials", Flow.PositionAbbr);
            __builder.AddComponentParameter(7, "Size", 30);
            __builder.CloseComponent();
            __builder.AddMarkupContent(8, "\r\n            ");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "wf-pn");
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "wf-pnm");
            __builder.AddContent(13, Flow.PositionName);
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n                ");
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "wf-pmeta");
            __builder.AddContent(17, Flow.PositionMeta);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            // The header above is drawn whatever the load state, since it comes from Flow's
            // position fields rather than from the holders that are read.
            if (!Flow.Loaded)
            {
                if (Flow.IsBusy)
                {
                    // Still reading: a placeholder, not a void, so the step is not
                    // blank while the request is out.
                    __builder.OpenComponent<DsStateLoading>(18);
                    __builder.AddComponentParameter(19, "Lines", 3);
                    __builder.AddComponentParameter(20, "Label", "Reading who holds it");
                    __builder.CloseComponent();
                }
                else
                {
                    // Read and refused: the foot holds the reason, this says the step
                    // has nothing to show.
                    __builder.AddMarkupContent(21, "<span class=\"wf-hint\">The holders could not be read. The foot says why; close this and try again.</span>");
                }
            }
            else
            {
                __builder.OpenElement(22, "div");
                __builder.AddAttribute(23, "class", "adm-glab");
                __builder.OpenElement(24, "span");
                __builder.AddContent(25, Flow.PickLabel);
                __builder.CloseElement();
                __builder.AddMarkupContent(26, "\r\n                <span class=\"tm-gap\"></span>");
                // "Everybody" and "Nobody" appear only with two or more holders; with exactly one,
                // clicking the row does the same job.
                if (Flow.HolderCount > 1)
                {
                    __builder.OpenElement(27, "button");
                    __builder.AddAttribute(28, "type", "button");
                    __builder.AddAttribute(29, "class", "wf-bb");
                    __builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Flow.PickAll));
                    __builder.AddContent(31, "Everybody");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(32, "\r\n                    ");
                    __builder.OpenElement(33, "button");
                    __builder.AddAttribute(34, "type", "button");
                    __builder.AddAttribute(35, "class", "wf-bb");
                    __builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Flow.PickNone));
                    __builder.AddContent(37, "Nobody");
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                // The search earns its row only when there are enough people to need it.
                if (Flow.HolderCount > 8)
                {
                    __builder.OpenElement(38, "label");
                    __builder.AddAttribute(39, "class", "wf-srch");
                    __builder.AddMarkupContent(40, "<span>⌕</span>\r\n                    ");
                    __builder.OpenElement(41, "input");
                    __builder.AddAttribute(42, "type", "search");
                    __builder.AddAttribute(43, "placeholder", "Search by name");
                    // The value is written back from Flow.Search on each render, and every
                    // keystroke calls SetSearch. A null event value becomes an empty string, so
                    // SetSearch never receives null.
                    __builder.AddAttribute(44, "value", Flow.Search);
                    __builder.AddAttribute(45, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => Flow.SetSearch(e.Value?.ToString() ?? string.Empty)));
                    __builder.AddAttribute(46, "aria-label", "Search the holders");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.OpenElement(47, "div");
                __builder.AddAttribute(48, "class", "wf-list");
                // HolderCount is treated as the total and Holders as the rows left after the
                // search. For example, with HolderCount 5 and no rows, the text says nobody
                // matches; with HolderCount 0, it says nobody holds the position.
                if (Flow.Holders.Count == 0)
                {
                    __builder.OpenElement(49, "span");
                    __builder.AddAttribute(50, "class", "wf-hint");
                    __builder.AddAttribute(51, "style", "padding:4px 6px");
                    __builder.AddContent(52, Flow.HolderCount == 0
                        ? "Nobody holds this position, so there is nobody to move."
                        : "Nobody matches. Clear the search.");
                    __builder.CloseElement();
                }
                // Each holder is a button acting as a checkbox. Both data-on and aria-checked come
                // from h.Moves, so the styling and what assistive technology reads stay in step.
                // The foreach variable is fresh on each pass, so each row's lambda toggles its own
                // holder.
                foreach (var h in Flow.Holders)
                {
                    __builder.OpenElement(53, "button");
                    __builder.AddAttribute(54, "type", "button");
                    __builder.AddAttribute(55, "class", "wf-prow");
                    __builder.AddAttribute(56, "role", "checkbox");
                    __builder.AddAttribute(57, "data-on", h.Moves ? "1" : "0");
                    __builder.AddAttribute(58, "aria-checked", h.Moves ? "true" : "false");
                    __builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.Toggle(h)));
                    __builder.AddMarkupContent(60, "<span class=\"wf-chk\" style=\"margin:0\"></span>\r\n                        ");
                    __builder.OpenElement(61, "span");
                    __builder.AddAttribute(62, "class", "wf-pn");
                    __builder.OpenElement(63, "span");
                    __builder.AddAttribute(64, "class", "wf-pnm");
                    __builder.AddContent(65, h.Name);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(66, "\r\n                            ");
                    __builder.OpenElement(67, "span");
                    __builder.AddAttribute(68, "class", "wf-pmeta");
                    // The line joins two parts. For a holder not moving who has left, with
                    // PositionName "Clerk", it reads "Stays on Clerk · has left, record still
                    // names the position".
                    __builder.AddContent(69, h.Moves ? "Moves" : "Stays on " + Flow.PositionName);
                    __builder.AddContent(70, h.HasLeft ? " · has left, record still names the position" : "");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                __builder.AddMarkupContent(71, "<div class=\"adm-glab\"><span>Move them to</span></div>\r\n            ");

                __builder.OpenElement(72, "div");
                __builder.AddAttribute(73, "class", "wf-list");
                __builder.AddAttribute(74, "data-cards", "1");
                __builder.AddAttribute(75, "role", "radiogroup");
                __builder.AddAttribute(76, "aria-label", "Move them to");
                // The hint shows when there is no destination, and the loop below then draws
                // nothing.
                if (Flow.Destinations.Count == 0)
                {
                    __builder.AddMarkupContent(77, "<span class=\"wf-hint\" style=\"padding:4px 6px\">There is no other position to move them to.</span>");
                }
                foreach (var d in Flow.Destinations)
                {
                    // A card shows as chosen when its RoleId equals Flow.DestinationId; if nothing
                    // matches, no card is marked.
                    var chosen = Flow.DestinationId == d.RoleId;
                    __builder.OpenElement(78, "button");
                    __builder.AddAttribute(79, "type", "button");
                    __builder.AddAttribute(80, "class", "wf-opt");
                    __builder.AddAttribute(81, "role", "radio");
                    __builder.AddAttribute(82, "data-on", chosen ? "1" : "0");
                    __builder.AddAttribute(83, "aria-checked", chosen ? "true" : "false");
                    // The lambda captures this pass's d, so each card sends its own RoleId.
                    __builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.PickDestination(d.RoleId)));
                    __builder.OpenElement(85, "span");
                    __builder.AddAttribute(86, "class", "wf-optt");
                    __builder.AddContent(87, d.RoleName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(88, "\r\n                        ");
                    __builder.OpenElement(89, "span");
                    __builder.AddAttribute(90, "class", "wf-optk");
                    // The small line under each card comes from a static helper on the workflow,
                    // given the whole destination entry.
                    __builder.AddContent(91, PositionMoveWorkflow.DestinationNote(d));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // Without this return, the step 1 view would be followed by the summary markup.
            return;
        }

        // The summary: how many move, how many stay, what changes and what the move does.
        __builder.OpenElement(92, "div");
        __builder.AddAttribute(93, "class", "wf-sc");

        __builder.OpenElement(94, "div");
        __builder.AddAttribute(95, "class", "adm-stats2");
        __builder.OpenElement(96, "div");
        __builder.AddAttribute(97, "class", "wf-count");
        __builder.OpenElement(98, "span");
        __builder.AddAttribute(99, "class", "wf-cn");
        // Moving is a collection and only its size is shown; Staying is used directly as a number,
        // under the text from LeftLabel.
        __builder.AddContent(100, Flow.Moving.Count);
        __builder.CloseElement();
        __builder.OpenElement(101, "span");
        __builder.AddAttribute(102, "class", "wf-tk");
        __builder.AddContent(103, Flow.MovingLabel);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(104, "\r\n            ");
        __builder.OpenElement(105, "div");
        __builder.AddAttribute(106, "class", "wf-count");
        __builder.OpenElement(107, "span");
        __builder.AddAttribute(108, "class", "wf-cn");
        __builder.AddContent(109, Flow.Staying);
        __builder.CloseElement();
        __builder.OpenElement(110, "span");
        __builder.AddAttribute(111, "class", "wf-tk");
        __builder.AddContent(112, Flow.LeftLabel);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // When Diff is null, the access change block and both line lists are skipped, but the "On
        // move" block below is still drawn.
        if (Flow.Diff is { } diff)
        {
            // What changes: the bundles gained, then those lost.
            __builder.OpenElement(113, "div");
            __builder.AddAttribute(114, "class", "wf-dchg");
            __builder.OpenElement(115, "span");
            __builder.AddAttribute(116, "class", "wf-wt");
            __builder.AddContent(117, Flow.DiffHead);
            __builder.CloseElement();
            // When the two positions match, the note is added; the Gained and Lost loops still run
            // after it.
            if (diff.IsSame)
            {
                __builder.OpenElement(118, "span");
                __builder.AddAttribute(119, "class", "wf-hint");
                __builder.AddContent(120, "The two positions hold exactly the same bundles, so nobody's access changes. Only their rank and reporting line change.");
                __builder.CloseElement();
            }
            foreach (var b in diff.Gained)
            {
                __builder.OpenElement(121, "div");
                __builder.AddAttribute(122, "class", "wf-dline");
                __builder.AddMarkupContent(123, "<span class=\"wf-plus\">+</span>");
                __builder.OpenElement(124, "span");
                __builder.OpenElement(125, "b");
                __builder.AddContent(126, b.Name);
                __builder.CloseElement();
                __builder.AddContent(127, ": ");
                __builder.AddContent(128, b.Intent);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            foreach (var b in diff.Lost)
            {
                __builder.OpenElement(129, "div");
                __builder.AddAttribute(130, "class", "wf-dline");
                // The lost lines use a true minus sign rather than a hyphen, matching the width of
                // the plus on gained lines.
                __builder.AddMarkupContent(131, "<span class=\"wf-minus\">−</span>");
                __builder.OpenElement(132, "span");
                __builder.OpenElement(133, "b");
                __builder.AddContent(134, b.Name);
                __builder.CloseElement();
                __builder.AddContent(135, ": ");
                __builder.AddContent(136, b.Intent);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // The lines behind the named bundles, with the undescribed ones flagged.
            if (Flow.GainedLines.Count > 0)
            {
                __builder.OpenElement(137, "div");
                __builder.AddAttribute(138, "class", "adm-diffk");
                __builder.OpenElement(139, "span");
                __builder.AddAttribute(140, "class", "wf-wt");
                __builder.AddContent(141, PositionMoveWorkflow.GainHead(Flow.GainedLines.Count));
                __builder.CloseElement();
                __builder.AddMarkupContent(142, "\r\n                    ");
                __builder.OpenElement(143, "div");
                __builder.AddAttribute(144, "class", "adm-keys");
                foreach (var line in Flow.GainedLines)
                {
                    __builder.OpenElement(145, "div");
                    __builder.AddAttribute(146, "class", "adm-key");
                    // Each line carries a data-undescribed flag of "1" or "0" so the styling can
                    // single out lines without a description.
                    __builder.AddAttribute(147, "data-undescribed", line.IsUndescribed ? "1" : "0");
                    __builder.OpenElement(148, "span");
                    __builder.AddAttribute(149, "class", "adm-key-l");
                    __builder.AddContent(150, line.Line);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // This mirrors the gained section, for lines being lost.
            if (Flow.LostLines.Count > 0)
            {
                __builder.OpenElement(151, "div");
                __builder.AddAttribute(152, "class", "adm-diffk");
                __builder.OpenElement(153, "span");
                __builder.AddAttribute(154, "class", "wf-wt");
                __builder.AddContent(155, PositionMoveWorkflow.LoseHead(Flow.LostLines.Count));
                __builder.CloseElement();
                __builder.AddMarkupContent(156, "\r\n                    ");
                __builder.OpenElement(157, "div");
                __builder.AddAttribute(158, "class", "adm-keys");
                foreach (var line in Flow.LostLines)
                {
                    __builder.OpenElement(159, "div");
                    __builder.AddAttribute(160, "class", "adm-key");
                    __builder.AddAttribute(161, "data-undescribed", line.IsUndescribed ? "1" : "0");
                    __builder.OpenElement(162, "span");
                    __builder.AddAttribute(163, "class", "adm-key-l");
                    __builder.AddContent(164, line.Line);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        // This block is always in the summary: Flow.MoveLine, then two fixed lines about rank and
        // the access log.
        __builder.OpenElement(165, "div");
        __builder.AddAttribute(166, "class", "wf-will");
        __builder.AddMarkupContent(167, "<span class=\"wf-wt\">On move</span>\r\n            ");
        __builder.OpenElement(168, "span");
        __builder.AddAttribute(169, "class", "wf-wl");
        __builder.AddMarkupContent(170, "<span>›</span>");
        __builder.OpenElement(171, "span");
        __builder.AddContent(172, Flow.MoveLine);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(173, "\r\n            ");
        __builder.AddMarkupContent(174, "<span class=\"wf-wl\"><span>›</span><span>A position carries rank as well as access, so this changes their rank too.</span></span>\r\n            ");
        __builder.AddMarkupContent(175, "<span class=\"wf-wl\"><span>›</span><span>One entry per person in the access log, naming both positions and you.</span></span>");
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
