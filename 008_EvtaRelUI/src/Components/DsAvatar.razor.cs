using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// <b>An initials avatar</b> — a circle, or a rounded square, showing a person's initials or their photo.
/// With a name it is an image to assistive technology, labelled with the name.
/// </summary>
public class DsAvatar : ComponentBase
{
    /// <summary>Who the avatar stands for; with no photo — see <see cref="ImageSrc"/> — the initials are
    /// derived from it.</summary>
    [Parameter] public string? Name { get; set; }
    /// <summary>Overrides the derived initials. Empty shows none at all.</summary>
    [Parameter] public int Size { get; set; } = 34;
    /// <summary>Diameter in CSS pixels.</summary>
    [Parameter] public string? Initials { get; set; }
    /// <summary>Draws the avatar in the muted tone.</summary>
    [Parameter] public bool Muted { get; set; }
    /// <summary>Draws a rounded square instead of a circle.</summary>
    [Parameter] public bool Square { get; set; }
    /// <summary>The words a pointer gets from resting on it, already composed by the caller.</summary>
    [Parameter] public string? Title { get; set; }
    /// <summary>The image to draw instead of the initials, in the same shape.</summary>
    [Parameter] public string? ImageSrc { get; set; }

    /// <summary>The first letter of each of the first two words, uppercased — so a one-word name gives a
    /// one-letter monogram.</summary>
    private static string InitialsOf(string? name) =>
        string.Concat((name ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Take(2)
            .Select(w => char.ToUpperInvariant(w[0])));

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "ds-avatar");
        // Size is written both as a data attribute and as a CSS pixel variable: 34 gives
        // "--ds-avatar-size:34px".
        __builder.AddAttribute(2, "data-size", Size);
        __builder.AddAttribute(3, "data-muted", Muted ? "true" : "false");
        __builder.AddAttribute(4, "style", $"--ds-avatar-size:{Size}px");
        __builder.AddAttribute(5, "data-shape", Square ? "square" : null);
        __builder.AddAttribute(6, "title", Title);
        __builder.AddAttribute(7, "aria-label", Name);
        // The span is an image to assistive technology only when there is a name to label it.
        __builder.AddAttribute(8, "role", string.IsNullOrEmpty(Name) ? null : "img");
        __builder.AddAttribute(9, "data-photo", ImageSrc is null ? null : "1");
        if (ImageSrc is { } src)
        {
            __builder.OpenElement(10, "img");
            __builder.AddAttribute(11, "src", src);
            // The alt text is left empty because the span's label already names the person, so the
            // name is not read twice.
            __builder.AddAttribute(12, "alt");
            __builder.CloseElement();
        }
        else
        {
            // A null Initials falls back to the ones derived from Name, while an empty string
            // shows none. "Ana Maria Lopez" gives "AM".
            __builder.AddContent(13, Initials ?? InitialsOf(Name));
        }
        __builder.CloseElement();
    }
}
