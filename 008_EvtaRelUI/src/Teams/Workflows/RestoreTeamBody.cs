/*
 * Renders the body of the team-restore workflow as a Blazor component, drawing everything from the
 * RestoreTeamWorkflow passed in as Flow. Flow's Loading flag, Step and SetsPrimary pick one of
 * five views: a loading placeholder, a read-only note for users who cannot set primary teams, the
 * candidate list for primary teams, a read-only summary of who returns, and a parent picker with
 * confirmation lines. Every button and the select call straight back into Flow methods such as
 * SelectAll, Toggle or SetParent. The component keeps no state of its own, so what shows after a
 * click depends entirely on Flow's new state when Blazor renders it again.
 */
#pragma warning disable CA1861
using Raldalio.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// The restore page's three steps: the primary teams, the consequence, and where the team sits back in the
/// hierarchy.
/// </summary>
public class RestoreTeamBody : ComponentBase
{
    /// <summary>
    /// Marked required and treated as never null: every branch below reads Flow without a check, so
    /// the parent must always supply a workflow.
    /// </summary>
    [Parameter, EditorRequired] public RestoreTeamWorkflow Flow { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Loading is tested before Step, so while it is true only the placeholder shows, whatever
        // step Flow is on.
        if (Flow.Loading)
        {
                __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
                    __builder.OpenComponent<DsStateLoading>(2);
            __builder.AddComponentParameter(3, "Lines", (object?)(4));
            __builder.AddComponentParameter(4, "Label", (object?)("Reading what this team holds"));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        else if (Flow.Step == 1 && !Flow.SetsPrimary)
        {
                // Step 1 without SetsPrimary shows only the archive reason and a fixed
                // explanation. There are no buttons here, so nothing in Flow's candidate picks can
                // change from this view.
                __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "wf-sc");
            __builder.AddAttribute(7, "data-fill", "1");
                    __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "wf-hint");
            __builder.AddContent(10, 
                Flow.ArchiveReasonLine);
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n        ");
            __builder.AddMarkupContent(12, "<span class=\"wf-hint\">Setting primary teams needs Manage team members, which your position does not hold. The team comes back with its members, and nobody's primary team changes.</span>");
            __builder.CloseElement();
        }

        else if (Flow.Step == 1)
        {
                // Full step 1. It is reached only when SetsPrimary is true, because the branch
                // above already caught step 1 without it.
                __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "wf-sc");
            __builder.AddAttribute(15, "data-fill", "1");
                    __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "wf-hint");
            __builder.AddContent(18, 
                    Flow.ArchiveReasonLine);
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n        ");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "wf-bulk");
            __builder.AddMarkupContent(22, "<span class=\"wf-bl\">Select</span>\r\n            ");
            __builder.OpenElement(23, "button");
            __builder.AddAttribute(24, "type", "button");
            __builder.AddAttribute(25, "class", "wf-bb");
            // Each bulk button wraps a parameterless Flow method in an Action. Passing this as the
            // receiver makes Blazor re-render this component after the call, so the ticks below
            // refresh.
            __builder.AddAttribute<MouseEventArgs>(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new System.Action(
                        Flow.SelectAll)));
            __builder.AddContent(27, "All ");
            // The label counts every candidate, picked or not: with five candidates the button
            // reads "All 5".
            __builder.AddContent(28, 
                        Flow.Candidates.Count);
            __builder.CloseElement();
            // When PreviousCount is zero, the "who had it before" button is left out entirely
            // rather than shown disabled.
            if (Flow.PreviousCount > 0)
            {
                        __builder.OpenElement(29, "button");
                __builder.AddAttribute(30, "type", "button");
                __builder.AddAttribute(31, "class", "wf-bb");
                __builder.AddAttribute<MouseEventArgs>(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new System.Action(
                            Flow.SelectPrevious)));
                __builder.AddContent(33, "Only the ");
                __builder.AddContent(34, 
                            Flow.PreviousCount);
                __builder.AddContent(35, " who had it before");
                __builder.CloseElement();
            }
                    __builder.OpenElement(36, "button");
            __builder.AddAttribute(37, "type", "button");
            __builder.AddAttribute(38, "class", "wf-bb");
            __builder.AddAttribute<MouseEventArgs>(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new System.Action(
                        Flow.SelectNone)));
            __builder.AddContent(40, "None");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\r\n        ");
            __builder.OpenElement(42, "div");
            __builder.AddAttribute(43, "class", "wf-list");
            __builder.AddAttribute(44, "data-cards", "1");
            // The empty-list hint sits inside the list container. The foreach below then runs zero
            // times, so this hint is the list's only content.
            if (Flow.Candidates.Count == 0)
            {
                __builder.AddMarkupContent(45, "<span class=\"wf-hint\" style=\"padding:4px 6px\">Nobody is offered a primary team — the team had no current members when it was archived.</span>");
            }

            // Each candidate becomes a toggle button whose look and pressed state come from
            // row.IsPicked.
            foreach (var row in Flow.Candidates)
            {
                        __builder.OpenElement(46, "button");
                __builder.AddAttribute(47, "type", "button");
                __builder.AddAttribute(48, "class", "wf-prow");
                // data-on and aria-pressed both follow row.IsPicked, so the visual tick and the
                // accessible pressed state always agree.
                __builder.AddAttribute(49, "data-on", row.IsPicked ? "1" : "0");
                __builder.AddAttribute(50, "aria-pressed", row.IsPicked ? "true" : "false");
                // C# foreach variables are fresh on each iteration, so each lambda captures its
                // own row and a click toggles only that candidate.
                __builder.AddAttribute<MouseEventArgs>(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new System.Action(() =>
                        {
                            Flow.Toggle(row);
                            return;
                        })));
                __builder.AddMarkupContent(52, "<span class=\"wf-chk\" style=\"margin:0\"></span>\r\n                    ");
                __builder.OpenElement(53, "span");
                __builder.AddAttribute(54, "class", "wf-pn");
                        __builder.OpenElement(55, "span");
                __builder.AddAttribute(56, "class", "wf-pnm");
                __builder.AddContent(57, 
                                row.Name);
                __builder.CloseElement();
                        __builder.OpenElement(58, "span");
                __builder.AddAttribute(59, "class", "wf-pmeta");
                __builder.AddContent(60, 
                                row.CurrentLine);
                __builder.CloseElement();
                __builder.CloseElement();
                // The chip is added only for rows flagged WasPrimaryBefore; other rows end with
                // the name block.
                if (row.WasPrimaryBefore)
                {
                    __builder.AddMarkupContent(61, "<span class=\"wf-chip\">Was primary</span>");
                }
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(62, "\r\n        ");
            __builder.AddMarkupContent(63, "<span class=\"wf-hint\">Ticked people get the restored team back as their primary team. People who were with it before archiving are ticked already.</span>");
            __builder.CloseElement();
        }

        else if (Flow.Step == 2)
        {
                // Step 2 is read-only. None of the tiles or returning rows below has an event
                // handler.
                __builder.OpenElement(64, "div");
            __builder.AddAttribute(65, "class", "wf-sc");
            __builder.AddAttribute(66, "data-fill", "1");
                    __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "wf-two");
            // Each tile shows three parts in order: Key, then Value, then Note. Key and Note share
            // the wf-tk class.
            foreach (var t in Flow.Tiles)
            {
                        __builder.OpenElement(69, "span");
                __builder.AddAttribute(70, "class", "wf-tile");
                        __builder.OpenElement(71, "span");
                __builder.AddAttribute(72, "class", "wf-tk");
                __builder.AddContent(73, 
                                t.Key);
                __builder.CloseElement();
                        __builder.OpenElement(74, "span");
                __builder.AddAttribute(75, "class", "wf-tv");
                __builder.AddContent(76, 
                                t.Value);
                __builder.CloseElement();
                        __builder.OpenElement(77, "span");
                __builder.AddAttribute(78, "class", "wf-tk");
                __builder.AddContent(79, 
                                t.Note);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(80, "\r\n        ");
            __builder.OpenElement(81, "div");
            __builder.AddAttribute(82, "class", "wf-list");
            __builder.AddAttribute(83, "data-cards", "1");
            // Returning rows are divs, not buttons, and carry data-static, unlike the clickable
            // rows of step 1.
            foreach (var r in Flow.Returning)
            {
                        __builder.OpenElement(84, "div");
                __builder.AddAttribute(85, "class", "wf-prow");
                __builder.AddAttribute(86, "data-static", "1");
                        __builder.OpenElement(87, "span");
                __builder.AddAttribute(88, "class", "wf-av");
                __builder.AddContent(89, 
                                r.Abbr);
                __builder.CloseElement();
                __builder.AddMarkupContent(90, "\r\n                    ");
                        __builder.OpenElement(91, "span");
                __builder.AddAttribute(92, "class", "wf-pn");
                        __builder.OpenElement(93, "span");
                __builder.AddAttribute(94, "class", "wf-pnm");
                __builder.AddContent(95, 
                                r.Name);
                __builder.CloseElement();
                        __builder.OpenElement(96, "span");
                __builder.AddAttribute(97, "class", "wf-pmeta");
                __builder.AddContent(98, 
                                r.Role);
                __builder.CloseElement();
                __builder.CloseElement();
                // Tag is optional. The pattern binds it only when it is non-null, so rows without
                // a tag simply have no wf-oc span.
                if (r.Tag is { } tag)
                {
                            __builder.OpenElement(99, "span");
                    __builder.AddAttribute(100, "class", "wf-oc");
                    __builder.AddContent(101, 
                                    tag);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            __builder.CloseElement();
            // The Check warning box appears only when Flow supplies TerminatedCheckLine; when it
            // is null, nothing is rendered.
            if (Flow.TerminatedCheckLine is { } check)
            {
                        __builder.OpenElement(102, "div");
                __builder.AddAttribute(103, "class", "wf-warn");
                __builder.AddMarkupContent(104, "<span class=\"wf-tag\">Check</span>");
                        __builder.OpenElement(105, "span");
                __builder.AddContent(106, 
                            check);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        else
        {
                // Every step other than 1 and 2 falls through to this view, because no explicit
                // step number is checked here.
                __builder.OpenElement(107, "div");
            __builder.AddAttribute(108, "class", "wf-sc");
                    __builder.OpenElement(109, "div");
            __builder.AddAttribute(110, "class", "wf-f");
            __builder.AddMarkupContent(111, "<span>Sits under</span>\r\n            ");
                    __builder.OpenElement(112, "select");
            // The select shows the parent id as text, or an empty string when ParentId is null,
            // which lines up with the Top level option that carries no id.
            __builder.AddAttribute(113, "value", 
                    Flow.ParentId is { } id ? id.ToString() : "");
            // The chosen option's value goes through int.TryParse. An option valued "12" passes 12
            // to Flow.SetParent, while Top level has no number, so parsing fails and null is
            // passed, meaning no parent.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(114, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => { Flow.SetParent(int.TryParse(e.Value?.ToString(), out var pid) ? pid : (int?)null); }));
            __builder.AddAttribute(115, "aria-label", "Sits under");
                    __builder.OpenElement(116, "option");
            __builder.AddAttribute(117, "value");
            __builder.AddContent(118, "Top level");
            __builder.CloseElement();

            // After Top level, one option is added per entry in ParentTargets, with the entry's Id
            // as the value and its Name as the text.
            foreach (var a in Flow.ParentTargets)
            {
                        __builder.OpenElement(119, "option");
                __builder.AddAttribute(120, "value", 
                                a.Id);
                __builder.AddContent(121, 
                                a.Name);
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(122, "\r\n            ");
                    __builder.OpenElement(123, "span");
            __builder.AddAttribute(124, "class", "wf-hint");
            __builder.AddContent(125, 
                        Flow.ParentNote);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(126, "\r\n        ");
                    __builder.OpenElement(127, "div");
            __builder.AddAttribute(128, "class", "wf-dchg");
            // Each confirmation line shows its Kind as a sign, followed by its text.
            foreach (var line in Flow.ConfirmLines)
            {
                        __builder.OpenElement(129, "div");
                __builder.AddAttribute(130, "class", "wf-dline");
                        __builder.OpenElement(131, "span");
                // Only a Kind of exactly "+" gets the plus style. Any other Kind, not only "-", is
                // styled as a minus.
                __builder.AddAttribute(132, "class", line.Kind == "+" ? "wf-plus" : "wf-minus");
                __builder.AddContent(133, 
                                line.Kind);
                __builder.CloseElement();
                        __builder.OpenElement(134, "span");
                __builder.AddContent(135, 
                                line.Text);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(136, "\r\n        ");
            // The closing "After restoring" block is fixed text and does not depend on Flow.
            __builder.AddMarkupContent(137, "<div class=\"wf-will\"><span class=\"wf-wt\">After restoring</span>\r\n            <span class=\"wf-wl\"><span>›</span><span>The team reappears in the hierarchy, lists and team filters.</span></span>\r\n            <span class=\"wf-wl\"><span>›</span><span>Its history from before archiving is continuous, not restarted.</span></span></div>");
            __builder.CloseElement();
        }
    }
}
