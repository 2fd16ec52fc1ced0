using System.Collections.Generic;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams.Workflows
{
    public class CreateTeamBody : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Flow.Step == 1)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "wf-sc");
                __builder.AddAttribute(2, "data-fill", "1");
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "wf-f");
                __builder.AddAttribute(5, "data-bad", Flow.Name.Length > 0 && Flow.NameError != null ? "1" : "0");
                __builder.AddMarkupContent(6, "<span>Team name <span class=\"wf-req\">Required</span></span>\r\n            ");
                __builder.OpenElement(7, "input");
                __builder.AddAttribute(8, "type", "text");
                __builder.AddAttribute(9, "placeholder", "e.g. Coastal Night Support");
                __builder.AddAttribute(10, "value", Flow.Name);
                __builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Flow.SetName(e.Value?.ToString() ?? string.Empty)));
                __builder.AddAttribute(12, "aria-label", "Team name");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(13, "\r\n        ");
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "wf-f");
                __builder.AddMarkupContent(16, "<span>Description</span>\r\n            ");
                __builder.OpenElement(17, "input");
                __builder.AddAttribute(18, "type", "text");
                __builder.AddAttribute(19, "placeholder", "What this team is for");
                __builder.AddAttribute(20, "value", Flow.Description);
                __builder.AddAttribute(21, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Flow.SetDescription(e.Value?.ToString() ?? string.Empty)));
                __builder.AddAttribute(22, "aria-label", "Description");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(23, "\r\n        ");
                __builder.OpenElement(24, "div");
                __builder.AddAttribute(25, "class", "wf-f");
                __builder.AddMarkupContent(26, "<span>Team type</span>\r\n            ");
                __builder.OpenComponent<global::EvtaRel.UI.Components.DsSegment>(27);
                __builder.AddComponentParameter(28, "Fill", true);
                __builder.AddComponentParameter(29, "Options", TeamTypes);
                __builder.AddComponentParameter(30, "Value", Flow.IsCoordination ? "coordination" : "reporting");
                __builder.AddComponentParameter(31, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this,
                    v => Flow.SetType(v == "coordination" ? TeamType.Coordination : TeamType.Reporting))));
                __builder.AddComponentParameter(32, "AriaLabel", "Team type");
                __builder.CloseComponent();
                __builder.AddMarkupContent(33, "\r\n            ");
                __builder.OpenElement(34, "span");
                __builder.AddAttribute(35, "class", "wf-hint");
                __builder.AddContent(36, Flow.TypeConsequence);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(37, "\r\n        ");
                __builder.OpenElement(38, "div");
                __builder.AddAttribute(39, "class", "wf-f");
                __builder.AddMarkupContent(40, "<span>Sits under</span>\r\n            ");
                __builder.OpenElement(41, "select");
                __builder.AddAttribute(42, "value", Flow.ParentId?.ToString() ?? string.Empty);
                __builder.AddAttribute(43, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this,
                    e => Flow.SetParent(int.TryParse(e.Value?.ToString(), out var p) ? p : null)));
                __builder.AddAttribute(44, "aria-label", "Sits under");
                __builder.OpenElement(45, "option");
                __builder.AddAttribute(46, "value");
                __builder.AddContent(47, "Top level");
                __builder.CloseElement();
                foreach (var p in Flow.Parents)
                {
                    __builder.OpenElement(48, "option");
                    __builder.AddAttribute(49, "value", p.Id);
                    __builder.AddContent(50, p.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(51, "\r\n        ");
                __builder.OpenElement(52, "div");
                __builder.AddAttribute(53, "class", "wf-f");
                __builder.AddMarkupContent(54, "<span>Team leader <span class=\"wf-req\">Required</span></span>\r\n            ");
                __builder.OpenElement(55, "label");
                __builder.AddAttribute(56, "class", "wf-srch");
                __builder.AddMarkupContent(57, "<span>⌕</span>\r\n                ");
                __builder.OpenElement(58, "input");
                __builder.AddAttribute(59, "type", "search");
                __builder.AddAttribute(60, "placeholder", "Search staff by name or role");
                __builder.AddAttribute(61, "value", Flow.LeaderSearch);
                __builder.AddAttribute(62, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Flow.SetLeaderSearch(e.Value?.ToString() ?? string.Empty)));
                __builder.AddAttribute(63, "aria-label", "Search staff");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(64, "\r\n        ");
                __builder.OpenElement(65, "div");
                __builder.AddAttribute(66, "class", "wf-list");
                if (Flow.LeadersLoading)
                {
                    __builder.OpenComponent<global::EvtaRel.UI.Components.DsStateLoading>(67);
                    __builder.AddComponentParameter(68, "Lines", 3);
                    __builder.AddComponentParameter(69, "Label", "Loading staff");
                    __builder.CloseComponent();
                }
                else if (Flow.Leaders.Count == 0)
                {
                    __builder.AddMarkupContent(70, "<span class=\"wf-hint\" style=\"padding:4px 6px\">Nobody matches. Keep typing, or clear the search.</span>");
                }
                foreach (var l in Flow.Leaders)
                {
                    __builder.OpenElement(71, "button");
                    __builder.AddAttribute(72, "type", "button");
                    __builder.AddAttribute(73, "class", "wf-prow");
                    __builder.AddAttribute(74, "data-on", Flow.Leader?.UserId == l.UserId ? "1" : "0");
                    __builder.AddAttribute(75, "aria-pressed", Flow.Leader?.UserId == l.UserId ? "true" : "false");
                    __builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.PickLeader(l)));
                    __builder.OpenElement(77, "span");
                    __builder.AddAttribute(78, "class", "wf-av");
                    __builder.AddContent(79, l.Abbr);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(80, "\r\n                    ");
                    __builder.OpenElement(81, "span");
                    __builder.AddAttribute(82, "class", "wf-pn");
                    __builder.OpenElement(83, "span");
                    __builder.AddAttribute(84, "class", "wf-pnm");
                    __builder.AddContent(85, l.Name);
                    __builder.CloseElement();
                    __builder.OpenElement(86, "span");
                    __builder.AddAttribute(87, "class", "wf-pmeta");
                    __builder.AddContent(88, l.Role);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(89, "div");
                __builder.AddAttribute(90, "class", "wf-sc");
                __builder.OpenElement(91, "div");
                __builder.AddAttribute(92, "class", "wf-sum");
                __builder.OpenElement(93, "div");
                __builder.AddAttribute(94, "class", "wf-sr");
                __builder.AddMarkupContent(95, "<span class=\"wf-sk\">Name</span>");
                __builder.OpenElement(96, "span");
                __builder.AddAttribute(97, "class", "wf-sv");
                __builder.AddContent(98, Flow.Name.Trim());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(99, "\r\n            ");
                __builder.OpenElement(100, "div");
                __builder.AddAttribute(101, "class", "wf-sr");
                __builder.AddMarkupContent(102, "<span class=\"wf-sk\">Description</span>");
                __builder.OpenElement(103, "span");
                __builder.AddAttribute(104, "class", "wf-sv");
                __builder.AddContent(105, Flow.Description.Trim().Length == 0 ? "None" : Flow.Description.Trim());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(106, "\r\n            ");
                __builder.OpenElement(107, "div");
                __builder.AddAttribute(108, "class", "wf-sr");
                __builder.AddMarkupContent(109, "<span class=\"wf-sk\">Type</span>");
                __builder.OpenElement(110, "span");
                __builder.AddAttribute(111, "class", "wf-sv");
                __builder.AddContent(112, Flow.TypeSummary);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(113, "\r\n            ");
                __builder.OpenElement(114, "div");
                __builder.AddAttribute(115, "class", "wf-sr");
                __builder.AddMarkupContent(116, "<span class=\"wf-sk\">Sits under</span>");
                __builder.OpenElement(117, "span");
                __builder.AddAttribute(118, "class", "wf-sv");
                __builder.AddContent(119, Flow.ParentName);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(120, "\r\n            ");
                __builder.OpenElement(121, "div");
                __builder.AddAttribute(122, "class", "wf-sr");
                __builder.AddMarkupContent(123, "<span class=\"wf-sk\">Leader</span>");
                __builder.OpenElement(124, "span");
                __builder.AddAttribute(125, "class", "wf-sv");
                __builder.AddContent(126, Flow.Leader?.Name ?? "Not chosen");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(127, "\r\n        ");
                __builder.OpenElement(128, "div");
                __builder.AddAttribute(129, "class", "wf-will");
                __builder.AddMarkupContent(130, "<span class=\"wf-wt\">On create</span>");
                foreach (var line in Flow.OnCreateLines)
                {
                    __builder.OpenElement(131, "span");
                    __builder.AddAttribute(132, "class", "wf-wl");
                    __builder.AddMarkupContent(133, "<span>›</span>");
                    __builder.OpenElement(134, "span");
                    __builder.AddContent(135, line);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

    /// <summary>Reporting and coordination.</summary>
    private static readonly IReadOnlyList<DsSegment.Option> TeamTypes =
    [
        new DsSegment.Option("reporting", "Reporting"),
        new DsSegment.Option("coordination", "Coordination")
    ];

        [Parameter, EditorRequired] public CreateTeamWorkflow Flow { get; set; } = null!;
    }
}
