using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

/// <summary>
/// Shows what a person typed as they typed it: as text, never as markup, with their line breaks kept.
/// </summary>
public static class Navigator
{
    /// <summary>The text, line by line; nothing for blank text.</summary>
    public static RenderFragment UserFragment(string? text) => builder =>
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var lines = text.Replace("\r\n", "\n").Split('\n');
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "jr-user-text");
        for (var i = 0; i < lines.Length; i++)
        {
            if (i > 0)
            {
                builder.AddMarkupContent(2, "<br>");
            }

            builder.AddContent(3, lines[i]);
        }

        builder.CloseElement();
    };
}
