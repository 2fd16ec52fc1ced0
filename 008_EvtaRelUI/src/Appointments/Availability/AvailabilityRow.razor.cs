/*
 * Renders one item of an availability list as a Blazor component whose render tree is built by
 * hand. The outer listitem div holds a header bar and, only when Problem is non-null, an alert div
 * below it. The header's face is built by the Face fragment: a zone swatch, a bold title and
 * optional text spans. It sits inside a clickable button when CanOpen is true, or a plain span
 * otherwise. Selection and zone key reach styling only through data attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;

namespace EvtaRel.UI.Appointments.Availability;

public class AvailabilityRow : ComponentBase
{
    [Parameter]
    public string RowKey { get; set; }

    /// <summary>
    /// If the parent passes nothing, "unav" is what ends up in the swatch's data-zk attribute.
    /// </summary>
    [Parameter, EditorRequired]
    public string ZoneKey { get; set; } = "unav";

    [Parameter, EditorRequired]
    public string Title { get; set; } = "";

    [Parameter]
    public string Line { get; set; }

    [Parameter]
    public IReadOnlyList<string> Later { get; set; }

    [Parameter]
    public string Meta { get; set; }

    [Parameter]
    public bool MetaWarn { get; set; }

    [Parameter]
    public bool Selected { get; set; }

    [Parameter]
    public bool CanOpen { get; set; }

    [Parameter]
    public EventCallback OnOpen { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public string Problem { get; set; }

    /// <summary>
    /// The renderer diffs frames by these fixed sequence numbers. The button branch (7–12) and the
    /// span branch (13–15) use separate ranges, so flipping CanOpen replaces the element rather
    /// than patching it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "abl-row");
        __builder.AddAttribute(2, "role", "listitem");
        __builder.AddAttribute(3, "data-row", RowKey);
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "abl-br");
        // data-on is always present, as "1" or "0", so styles can match either state.
        __builder.AddAttribute(6, "data-on", Selected ? "1" : "0");
        if (CanOpen)
        {
            __builder.OpenElement(7, "button");
            __builder.AddAttribute(8, "type", "button");
            __builder.AddAttribute(9, "class", "abl-bsel");
            __builder.AddAttribute(10, "data-act", "open");
            // A click forwards to the parent's OnOpen callback; the span branch has no handler, so
            // the row cannot be opened there.
            __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpen));
            __builder.AddContent(12, Face);
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(13, "span");
            __builder.AddAttribute(14, "class", "abl-bsel");
            __builder.AddContent(15, Face);
            __builder.CloseElement();
        }
        // A null ChildContent drops the actions span entirely instead of rendering it empty.
        if (ChildContent != null)
        {
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "abl-bacts");
            __builder.AddContent(18, ChildContent);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // Only null suppresses the alert; an empty string still renders an empty role=alert div.
        if (Problem != null)
        {
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "derr abl-prob");
            __builder.AddAttribute(21, "role", "alert");
            __builder.AddContent(22, Problem);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Face is a property, so each read makes a new fragment that reads the current parameter
    /// values when rendered.
    /// </summary>
    private RenderFragment Face => __builder2 =>
    {
        __builder2.AddMarkupContent(23, "\r\n        ");
        __builder2.OpenElement(24, "span");
        __builder2.AddAttribute(25, "class", "abl-bsw");
        __builder2.AddAttribute(26, "data-zk", ZoneKey);
        __builder2.AddAttribute(27, "aria-hidden", "true");
        __builder2.CloseElement();
        __builder2.AddMarkupContent(28, "\r\n        ");
        __builder2.OpenElement(29, "span");
        __builder2.AddAttribute(30, "class", "abl-bt");
        __builder2.OpenElement(31, "b");
        __builder2.AddContent(32, Title);
        __builder2.CloseElement();
        if (!string.IsNullOrEmpty(Line))
        {
            __builder2.OpenElement(33, "span");
            __builder2.AddAttribute(34, "class", "abl-k");
            __builder2.AddContent(35, Line);
            __builder2.CloseElement();
        }
        // A null Later renders nothing. Each entry gets its own span, and with no keys the entries
        // are matched to earlier ones by position.
        foreach (string L in Later ?? System.Array.Empty<string>())
        {
            __builder2.OpenElement(36, "span");
            __builder2.AddAttribute(37, "class", "abl-k");
            __builder2.AddAttribute(38, "data-later", "1");
            __builder2.AddContent(39, L);
            __builder2.CloseElement();
        }
        if (!string.IsNullOrEmpty(Meta))
        {
            __builder2.OpenElement(40, "span");
            __builder2.AddAttribute(41, "class", "abl-k");
            // MetaWarn has no effect unless Meta is non-empty.
            __builder2.AddAttribute(42, "data-w", MetaWarn ? "1" : "0");
            __builder2.AddContent(43, Meta);
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
        __builder2.AddMarkupContent(44, "\r\n    ");
    };
}
