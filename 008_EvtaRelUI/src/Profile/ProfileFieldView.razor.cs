using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile;

/// <summary>One labelled fact: the label over its value, an optional badge or
/// <c>HR</c> pill beside the label, an optional suffix after the value, and the copy
/// glyph on a recorded value. A schema gap reads as a field awaiting data, not a
/// blank.</summary>
public class ProfileFieldView : ComponentBase
{
    /// <summary>
    /// The badge text "HR" is matched exactly and drawn as its own pill; any other non-empty badge
    /// is toned by ProfileTileView.Tone.
    /// </summary>
    [Parameter, EditorRequired] public ProfileField Field { get; set; } = null!;

    // Hand-built: the badge or "HR" pill on the label row, and the suffix between
    // the value and the glyph, contextual to the value and not copied with it.
    // A plain span.pfield-val so the suffix flows inline rather than wrapping down
    // a grid column.
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div"); builder.AddAttribute(1, "class", "pfield ds-copy-host");
        builder.OpenElement(2, "span"); builder.AddAttribute(3, "class", "pfield-lab");
        builder.OpenElement(4, "span"); builder.AddContent(5, Field.Label); builder.CloseElement();
        // Checked before the general badge so "HR" never renders as an ordinary toned tag; a null
        // or empty badge draws nothing.
        if (Field.Badge == "HR")
            builder.AddMarkupContent(6, "<span class=\"rotag\">HR</span>");
        else if (Field.Badge is { Length: > 0 })
        {
            builder.OpenElement(7, "span"); builder.AddAttribute(8, "class", "ptag");
            builder.AddAttribute(9, "data-tone", ProfileTileView.Tone(Field.BadgeTone, Field.Badge)); builder.AddContent(10, Field.Badge);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n    ");

        builder.OpenElement(12, "span"); builder.AddAttribute(13, "class", "pfield-val-row");
        builder.OpenElement(14, "span"); builder.AddAttribute(15, "class", "pfield-val");
        // Styling hook telling a recorded value from placeholder text, so both can share one span.
        builder.AddAttribute(16, "data-recorded", Field.IsRecorded ? "1" : "0");
        builder.AddContent(17, Field.Value);
        builder.CloseElement();
        if (Field.Suffix is { Length: > 0 })
        {
            builder.OpenElement(18, "span"); builder.AddAttribute(19, "class", "pfield-suffix");
            builder.AddContent(20, Field.Suffix); builder.CloseElement();
        }
        // Only a recorded value gets the glyph, so placeholder text is never copied; the suffix
        // sits outside the copied value.
        if (Field.IsRecorded)
        {
            builder.OpenComponent<DsCopyGlyph>(21);
            builder.AddComponentParameter(22, nameof(DsCopyGlyph.Value), Field.Value);
            builder.AddComponentParameter(23, nameof(DsCopyGlyph.Title), "Copy " + Field.Label);
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (Field.Hint is { Length: > 0 })
        {
            builder.OpenElement(24, "span"); builder.AddAttribute(25, "class", "pfield-hint"); builder.AddContent(26, Field.Hint); builder.CloseElement();
        }
        // Shown alongside any hint, not instead of it, so a field can carry both lines.
        if (Field.IsSchemaGap)
        {
            builder.OpenElement(27, "span"); builder.AddAttribute(28, "class", "pfield-hint pfield-gap"); builder.AddContent(29, "No field for this yet"); builder.CloseElement();
        }

        builder.CloseElement();
    }
}
