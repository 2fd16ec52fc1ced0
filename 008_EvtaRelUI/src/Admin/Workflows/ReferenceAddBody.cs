/*
 * Renders the add form from a ReferenceAddWorkflow. It draws a required value input, then one
 * control for each shown entry of Flow.Fields, picked by the field's Kind, then the one-field
 * note, the duplicate warning and the effects of adding. Nothing is stored here: input goes to
 * Flow.SetName, SetField or Toggle, and values, visibility, errors and hints are read back from
 * Flow on each render. Errors only show once a field holds text; an empty field shows its ordinary
 * hint instead.
 */
using Raldalio.Application.DTOs.Admin;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// "Add to the list": the body of the flow, the fields laid out from the catalogues the
/// model carries rather than from this file. The shell it sits in brings the title and
/// the footer.
/// </summary>
public class ReferenceAddBody : ComponentBase
{
    /// <summary>
    /// The model that holds every value and decides validity. It must be set by the parent before
    /// the first render.
    /// </summary>
    [Parameter, EditorRequired] public ReferenceAddWorkflow Flow { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The value first, then the fields in the order the catalogue declares them.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "wf-sc");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "wf-f");
        // The red state needs both typed text and an error. For example, an empty Name with a
        // NameError stays "0", so a fresh form does not open in red.
        __builder.AddAttribute(4, "data-bad", Flow.Name.Length > 0 && Flow.NameError != null ? "1" : "0");
        __builder.AddMarkupContent(5, "<span>Value <span class=\"wf-req\">Required</span></span>\r\n        ");
        __builder.OpenElement(6, "input");
        __builder.AddAttribute(7, "type", "text");
        __builder.AddAttribute(8, "placeholder", Flow.Placeholder);
        __builder.AddAttribute(9, "value", Flow.Name);
        __builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Flow.SetName(e.Value?.ToString() ?? string.Empty)));
        __builder.AddAttribute(11, "aria-label", "Value");
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\r\n        ");
        __builder.OpenElement(13, "span");
        __builder.AddAttribute(14, "class", "wf-hint");
        // The error shows only if Name is non-empty and NameError is set; otherwise the ?? falls
        // back to AddHint. For example, Name "ab" with no error shows AddHint.
        __builder.AddContent(15, (Flow.Name.Length > 0 ? Flow.NameError : null) ?? Flow.AddHint);
        __builder.CloseElement();
        __builder.CloseElement();

        // Fields come in the catalogue's order; any field for which IsShown returns false is
        // skipped entirely, along with its error.
        foreach (var f in Flow.Fields)
        {
            if (!Flow.IsShown(f)) continue;
            var error = Flow.FieldError(f);
            // This is the same rule as the value: a field is marked bad only when it holds text
            // and FieldError returns something.
            var bad = Flow.Field(f.Column).Length > 0 && error != null;

            // Kind is matched as a string. Anything other than Toggle, Pick or Int, including an
            // unknown kind, is drawn as a plain text input.
            switch (f.Kind)
            {
                case "Toggle":
                    __builder.OpenElement(16, "button");
                    __builder.AddAttribute(17, "type", "button");
                    __builder.AddAttribute(18, "class", "wf-tog");
                    // Both data-on and aria-pressed read IsOn, so the look and the announced state
                    // agree. Toggles show no error text.
                    __builder.AddAttribute(19, "data-on", Flow.IsOn(f.Column) ? "1" : "0");
                    __builder.AddAttribute(20, "aria-pressed", Flow.IsOn(f.Column) ? "true" : "false");
                    __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.Toggle(f.Column)));
                    __builder.AddMarkupContent(22, "<span class=\"wf-chk\"></span>\r\n                    ");
                    __builder.OpenElement(23, "span");
                    __builder.AddAttribute(24, "class", "wf-pn");
                    __builder.OpenElement(25, "span");
                    __builder.AddAttribute(26, "class", "wf-ot");
                    __builder.AddContent(27, f.Label);
                    __builder.CloseElement();
                    // The pattern excludes both a null and an empty hint, so no empty span is
                    // drawn.
                    if (f.Hint is { Length: > 0 })
                    {
                        __builder.OpenElement(28, "span");
                        __builder.AddAttribute(29, "class", "wf-od");
                        __builder.AddContent(30, f.Hint);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                    break;

                case "Pick":
                    __builder.OpenElement(31, "div");
                    __builder.AddAttribute(32, "class", "wf-f");
                    __builder.AddAttribute(33, "data-in", f.Indent ? "1" : "0");
                    __builder.AddAttribute(34, "data-bad", bad ? "1" : "0");
                    __builder.OpenElement(35, "span");
                    __builder.AddContent(36, f.Label);
                    if (f.Required)
                    {
                        __builder.AddMarkupContent(37, "<span class=\"wf-req\">Required</span>");
                    }
                    __builder.CloseElement();
                    // A non-empty Gap replaces the select altogether, so there is nothing to pick;
                    // the hint line below is still drawn.
                    if (f.Gap is { Length: > 0 } gap)
                    {
                        // Nothing to pick among: the gap says why.
                        __builder.OpenElement(38, "span");
                        __builder.AddAttribute(39, "class", "adm-rf-gap");
                        __builder.AddContent(40, gap);
                        __builder.CloseElement();
                    }
                    else
                    {
                        // A select reports on change rather than on each input, and its current
                        // value is written back from Flow.Field each render.
                        __builder.OpenElement(41, "select");
                        __builder.AddAttribute(42, "value", Flow.Field(f.Column));
                        __builder.AddAttribute(43, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => Flow.SetField(f.Column, e.Value?.ToString() ?? string.Empty)));
                        __builder.AddAttribute(44, "aria-label", f.Label);
                        // Optional fields always get a "Not set" option with an empty value, so
                        // they can be cleared. Required fields get "Choose one" only while still
                        // empty, so once something is picked the blank choice disappears.
                        if (!f.Required)
                        {
                            __builder.OpenElement(45, "option");
                            __builder.AddAttribute(46, "value");
                            __builder.AddContent(47, "Not set");
                            __builder.CloseElement();
                        }
                        else if (Flow.Field(f.Column).Length == 0)
                        {
                            __builder.OpenElement(48, "option");
                            __builder.AddAttribute(49, "value");
                            __builder.AddContent(50, "Choose one");
                            __builder.CloseElement();
                        }
                        foreach (var o in f.Options)
                        {
                            __builder.OpenElement(51, "option");
                            __builder.AddAttribute(52, "value", o.Id);
                            __builder.AddContent(53, o.Label);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(54, "span");
                    __builder.AddAttribute(55, "class", "wf-hint");
                    // The text below shows the error when the field is bad, and the catalogue hint
                    // otherwise.
                    __builder.AddContent(56, bad ? error : f.Hint);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    break;

                case "Int":
                    // Whole numbers, keyed in as text with a numeric keypad.
                    __builder.OpenElement(57, "div");
                    __builder.AddAttribute(58, "class", "wf-f");
                    __builder.AddAttribute(59, "data-in", f.Indent ? "1" : "0");
                    __builder.AddAttribute(60, "data-bad", bad ? "1" : "0");
                    __builder.OpenElement(61, "span");
                    __builder.AddContent(62, f.Label);
                    if (f.Required)
                    {
                        __builder.AddMarkupContent(63, "<span class=\"wf-req\">Required</span>");
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(64, "\r\n                    ");
                    __builder.OpenElement(65, "input");
                    __builder.AddAttribute(66, "type", "text");
                    // The input is plain text with a numeric keypad hint, so any characters reach
                    // SetField; whether they form a whole number is for Flow.FieldError to judge.
                    __builder.AddAttribute(67, "inputmode", "numeric");
                    __builder.AddAttribute(68, "class", "adm-rf-int");
                    __builder.AddAttribute(69, "value", Flow.Field(f.Column));
                    __builder.AddAttribute(70, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => Flow.SetField(f.Column, e.Value?.ToString() ?? string.Empty)));
                    __builder.AddAttribute(71, "aria-label", f.Label);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(72, "\r\n                    ");
                    __builder.OpenElement(73, "span");
                    __builder.AddAttribute(74, "class", "wf-hint");
                    __builder.AddContent(75, bad ? error : f.Hint);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    break;

                default:
                    __builder.OpenElement(76, "div");
                    __builder.AddAttribute(77, "class", "wf-f");
                    __builder.AddAttribute(78, "data-in", f.Indent ? "1" : "0");
                    __builder.AddAttribute(79, "data-bad", bad ? "1" : "0");
                    __builder.OpenElement(80, "span");
                    __builder.AddContent(81, f.Label);
                    if (f.Required)
                    {
                        __builder.AddMarkupContent(82, "<span class=\"wf-req\">Required</span>");
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(83, "\r\n                    ");
                    __builder.OpenElement(84, "input");
                    __builder.AddAttribute(85, "type", "text");
                    // A null Gap falls back to Placeholder, but an empty Gap is used as it is,
                    // unlike the length check on Pick fields.
                    __builder.AddAttribute(86, "placeholder", f.Gap ?? f.Placeholder);
                    __builder.AddAttribute(87, "value", Flow.Field(f.Column));
                    __builder.AddAttribute(88, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => Flow.SetField(f.Column, e.Value?.ToString() ?? string.Empty)));
                    __builder.AddAttribute(89, "aria-label", f.Label);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(90, "\r\n                    ");
                    __builder.OpenElement(91, "span");
                    __builder.AddAttribute(92, "class", "wf-hint");
                    __builder.AddContent(93, bad ? error : f.Hint);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    break;
            }
        }

        // The chip and line show only when Flow.NameOnly is true.
        if (Flow.NameOnly)
        {
            __builder.OpenElement(94, "div");
            __builder.AddAttribute(95, "class", "wf-warn");
            __builder.AddAttribute(96, "data-plain", "1");
            __builder.OpenComponent<DsChip>(97);
            __builder.AddComponentParameter(98, "Label", "One field");
            __builder.CloseComponent();
            __builder.OpenElement(99, "span");
            __builder.AddContent(100, Flow.NameOnlyLine);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The duplicate warning is drawn on every render, whatever has been typed.
        __builder.OpenElement(101, "div");
        __builder.AddAttribute(102, "class", "wf-warn");
        __builder.AddMarkupContent(103, "<span class=\"wf-tag\">Check</span>");
        __builder.OpenElement(104, "span");
        __builder.AddContent(105, Flow.DupeWarning);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(106, "\r\n\r\n    ");

        // This block is always drawn: Flow.AddEffect, then a fixed line about the access log.
        __builder.OpenElement(107, "div");
        __builder.AddAttribute(108, "class", "wf-will");
        __builder.AddMarkupContent(109, "<span class=\"wf-wt\">On add</span>\r\n        ");
        __builder.OpenElement(110, "span");
        __builder.AddAttribute(111, "class", "wf-wl");
        __builder.AddMarkupContent(112, "<span>›</span>");
        __builder.OpenElement(113, "span");
        __builder.AddContent(114, Flow.AddEffect);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(115, "\r\n        ");
        __builder.AddMarkupContent(116, "<span class=\"wf-wl\"><span>›</span><span>The addition is logged against your name in the access log.</span></span>");
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
