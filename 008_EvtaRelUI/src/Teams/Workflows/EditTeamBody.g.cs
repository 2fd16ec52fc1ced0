using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams.Workflows
{
    public class EditTeamBody : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "wf-f");
            __builder.AddAttribute(4, "data-bad", Flow.NameError == null ? "0" : "1");
            __builder.AddMarkupContent(5, "<span>Team name <span class=\"wf-req\">Required</span></span>\r\n        ");
            __builder.OpenElement(6, "input");
            __builder.AddAttribute(7, "type", "text");
            __builder.AddAttribute(8, "value", Flow.Name);
            __builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetName(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(10, "aria-label", "Team name");
            __builder.CloseElement();
            if (Flow.NameError is { } nameError)
            {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "dbad");
                __builder.AddContent(13, nameError);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n\r\n    ");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "wf-f");
            __builder.AddMarkupContent(17, "<span>Description</span>\r\n        ");
            __builder.OpenElement(18, "textarea");
            __builder.AddAttribute(19, "value", Flow.Description);
            __builder.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetDescription(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(21, "aria-label", "Description");
            __builder.CloseElement();
            __builder.AddMarkupContent(22, "\r\n        ");
            __builder.OpenComponent<global::EvtaRel.UI.Components.DsGrammar>(23);
            __builder.AddComponentParameter(24, "Value", Flow.Description);
            __builder.AddComponentParameter(25, "Label", "Team description");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(26, "\r\n\r\n    ");
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "wf-f");
            __builder.AddAttribute(29, "data-bad", Flow.BadgeError == null ? "0" : "1");
            __builder.AddMarkupContent(30, "<span>Badge</span>\r\n        ");
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "wf-badgerow");
            __builder.OpenElement(33, "span");
            __builder.AddAttribute(34, "class", "wf-bpv");
            __builder.AddAttribute(35, "data-accent", Flow.ColourId);
            __builder.AddContent(36, Flow.BadgePreview);
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\r\n            ");
            __builder.OpenElement(38, "span");
            __builder.AddAttribute(39, "style", "flex:1;min-width:0;display:grid;gap:6px");
            __builder.OpenElement(40, "input");
            __builder.AddAttribute(41, "type", "text");
            __builder.AddAttribute(42, "maxlength", "3");
            __builder.AddAttribute(43, "style", "width:88px");
            __builder.AddAttribute(44, "value", Flow.BadgeText);
            __builder.AddAttribute(45, "disabled", Flow.BadgeFromName);
            __builder.AddAttribute(46, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetBadgeText(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(47, "aria-label", "Badge initials");
            __builder.CloseElement();
            __builder.AddMarkupContent(48, "\r\n                ");
            __builder.AddMarkupContent(49, "<span class=\"wf-hint\">One to three characters.</span>");
            __builder.CloseElement();
            __builder.CloseElement();
            if (Flow.BadgeError is { } badgeError)
            {
                __builder.OpenElement(50, "span");
                __builder.AddAttribute(51, "class", "dbad");
                __builder.AddContent(52, badgeError);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(53, "\r\n    ");
            __builder.OpenElement(54, "button");
            __builder.AddAttribute(55, "type", "button");
            __builder.AddAttribute(56, "class", "wf-tog");
            __builder.AddAttribute(57, "data-on", Flow.BadgeFromName ? "1" : "0");
            __builder.AddAttribute(58, "aria-pressed", Flow.BadgeFromName ? "true" : "false");
            __builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Flow.ToggleBadgeFromName));
            __builder.AddMarkupContent(60, "<span class=\"wf-chk\"></span>\r\n        ");
            __builder.OpenElement(61, "span");
            __builder.AddAttribute(62, "style", "display:grid;gap:2px");
            __builder.AddMarkupContent(63, "<span class=\"wf-ot\">Take the badge from the team name</span>");
            __builder.OpenElement(64, "span");
            __builder.AddAttribute(65, "class", "wf-od");
            __builder.AddContent(66, Flow.BadgeFromNameLine);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(67, "\r\n\r\n    ");
            __builder.OpenElement(68, "div");
            __builder.AddAttribute(69, "class", "wf-f");
            __builder.AddMarkupContent(70, "<span>Colour</span>\r\n        ");
            __builder.OpenElement(71, "div");
            __builder.AddAttribute(72, "class", "wf-swatches");
            __builder.AddAttribute(73, "role", "radiogroup");
            __builder.AddAttribute(74, "aria-label", "Team colour");
            foreach (var hue in EditTeamWorkflow.Hues)
            {
                __builder.OpenElement(75, "button");
                __builder.AddAttribute(76, "type", "button");
                __builder.AddAttribute(77, "class", "wf-sw");
                __builder.AddAttribute(78, "data-accent", hue);
                __builder.AddAttribute(79, "data-on", Flow.ColourId == hue ? "1" : "0");
                __builder.AddAttribute(80, "role", "radio");
                __builder.AddAttribute(81, "aria-checked", Flow.ColourId == hue ? "true" : "false");
                __builder.AddAttribute(82, "title", Capital(hue));
                __builder.AddAttribute(83, "aria-label", Capital(hue));
                __builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.PickColour(hue)));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            if (Flow.ColourId != Flow.OriginalColourId)
            {
                __builder.OpenElement(85, "div");
                __builder.AddAttribute(86, "class", "wf-was");
                __builder.AddMarkupContent(87, "<span class=\"wf-glab\">Now</span>\r\n            ");
                __builder.OpenElement(88, "span");
                __builder.AddAttribute(89, "class", "wf-bpv2");
                __builder.AddAttribute(90, "data-accent", Flow.OriginalColourId);
                __builder.AddContent(91, Flow.BadgePreview);
                __builder.CloseElement();
                __builder.AddMarkupContent(92, "\r\n            ");
                __builder.AddMarkupContent(93, "<span class=\"wf-arrow\">→</span>\r\n            ");
                __builder.OpenElement(94, "span");
                __builder.AddAttribute(95, "class", "wf-bpv2");
                __builder.AddAttribute(96, "data-accent", Flow.ColourId);
                __builder.AddContent(97, Flow.BadgePreview);
                __builder.CloseElement();
                __builder.AddMarkupContent(98, "\r\n            ");
                __builder.OpenElement(99, "span");
                __builder.AddAttribute(100, "class", "wf-hint");
                __builder.AddAttribute(101, "style", "flex:1");
                __builder.AddContent(102, Flow.ColourId == null ? "The theme's own brand colour" : Capital(Flow.ColourId) + ", in every theme that takes an accent.");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(103, "<div class=\"wf-will\"><span class=\"wf-wt\">On save</span>\r\n        <span class=\"wf-wl\"><span>›</span><span>Name, description, badge and colour are written to the team.</span></span>\r\n        <span class=\"wf-wl\"><span>›</span><span>Membership, hierarchy and grants are untouched.</span></span>\r\n        <span class=\"wf-wl\"><span>›</span><span>The change is logged against your name.</span></span></div>");
            __builder.CloseElement();
        }

    private static string Capital(string s) =>
        s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

        [Parameter, EditorRequired] public EditTeamWorkflow Flow { get; set; } = null!;
    }
}
