using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace EvtaRel.UI.Appointments.Feedback;
/// <summary>
/// One of the five feedback faces, drawn as scalable vector art.
/// </summary>
/// <remarks>
/// One vector path per face, inside one stroked circle, so the mouth is the whole difference
/// between them.
/// </remarks>
public class FeedbackFace : ComponentBase
{
    /// <summary>
    /// Everything shares a 48-unit box. The ring (radius 21) and both eyes are the same for every
    /// rating.
    /// </summary>
    private const string Features =
        "<circle cx=\"24\" cy=\"24\" r=\"21\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\"></circle>"
        + "<circle cx=\"17\" cy=\"19\" r=\"2.5\" fill=\"currentColor\"></circle>"
        + "<circle cx=\"31\" cy=\"19\" r=\"2.5\" fill=\"currentColor\"></circle>";

    /// <summary>1-5. Below three the mouth is a sag, above it a smile.</summary>
    [Parameter, EditorRequired] public int Rating { get; set; }

    /// <summary>Pixels - the width and height of the face.</summary>
    [Parameter] public int Size { get; set; } = 40;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "viewBox", "0 0 48 48");
        builder.AddAttribute(2, "width", Size);
        builder.AddAttribute(3, "height", Size);
        builder.AddAttribute(4, "aria-hidden", "true");
        builder.AddAttribute(5, "focusable", "false");
        builder.AddMarkupContent(6, Features);
        builder.OpenElement(7, "path");
        builder.AddAttribute(8, "d", Mouth);
        builder.AddAttribute(9, "fill", "none");
        builder.AddAttribute(10, "stroke", "currentColor");
        builder.AddAttribute(11, "stroke-width", "2.5");
        builder.AddAttribute(12, "stroke-linecap", "round");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The control point of each curve sets its bend. For rating 1 it sits above the ends (25
    /// against 35) and the mouth sags. For rating 5 it sits below (39 against 28) and the mouth
    /// smiles. Any value other than 1 to 4 draws the widest smile.
    /// </summary>
    private string Mouth => Rating switch
    {
        1 => "M14 35 Q24 25 34 35",
        2 => "M16 33 Q24 28 32 33",
        3 => "M16 31 L32 31",
        4 => "M16 29 Q24 35 32 29",
        _ => "M14 28 Q24 39 34 28",
    };
}
