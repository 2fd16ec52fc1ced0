using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// DsSegmentScope — inline segmented control. A
/// controlled (ValueChanged — the scope belongs to the caller) set of small adjacent buttons.
/// Optional per-segment count chip. NOT a page-level tab strip
/// and NOT a pill/chip filter row.
/// </summary>
public class DsSegmentScope : ComponentBase
{
    /// <summary>One segment. Count is optional (real count, real fetch — never an
    /// invented 0). Flag/CountText/Tone are opt-in decorations — leave null for the
    /// plain segmented control.</summary>
    public sealed record Segment(
        string Key,
        string Label,
        int? Count = null,
        string? CountNote = null,
        string? Flag = null,
        string? CountText = null,
        string? Tone = null);

    /// <summary>Controlled: caller owns the current key and reacts to ValueChanged.</summary>
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    [Parameter, EditorRequired] public IReadOnlyList<Segment> Segments { get; set; } = Array.Empty<Segment>();

    /// <summary>aria-label for the group; defaults to "Scope".</summary>
    [Parameter] public string AriaLabel { get; set; } = "Scope";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // An empty list renders nothing at all, not even the labelled group, so a caller never
        // gets an empty focusable-less group.
        if (Segments.Count == 0) return;
        __builder.OpenElement(0, "span"); // ds-seg
        __builder.AddAttribute(1, "class", "ds-seg");
        __builder.AddAttribute(2, "role", "group");
        __builder.AddAttribute(3, "aria-label", AriaLabel);
        foreach (var segment in Segments)
        {
            // Ordinal string comparison; a null Value matches no segment, so nothing is pressed.
            var on = segment.Key == Value;
            __builder.OpenElement(4, "button"); // ds-seg-b
            __builder.AddAttribute(5, "class", "ds-seg-b");
            __builder.AddAttribute(6, "type", "button");
            __builder.AddAttribute(7, "aria-pressed", on ? "true" : "false");
            __builder.AddAttribute(8, "data-on", on ? "1" : "0");
            // The callback only reports the clicked key; Value changes only when the caller writes
            // it back, so a caller that ignores ValueChanged leaves the pressed state unchanged.
            __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ValueChanged.InvokeAsync(segment.Key)));

            __builder.OpenElement(10, "span");
            __builder.AddContent(11, segment.Label);
            __builder.CloseElement();

            if (segment.Count is { } count)
            {
                __builder.OpenElement(12, "span"); // ds-seg-n
                __builder.AddAttribute(13, "class", "ds-seg-n");
                // "N0" uses the current culture's group separator, e.g. 12345 renders as "12,345"
                // under en-US.
                __builder.AddContent(14, count.ToString("N0"));
                // CountNote is appended after a space only when non-empty, e.g. Count 3 and note
                // "new" give "3 new".
                __builder.AddContent(15, !string.IsNullOrEmpty(segment.CountNote) ? " " + segment.CountNote : null);
                __builder.CloseElement();
            }

            __builder.CloseElement(); // button
        }
        __builder.CloseElement(); // group span
    }
}
