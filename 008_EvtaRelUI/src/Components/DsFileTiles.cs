/*
 * Renders a labelled group holding one button per tile, in list order. Each button's body depends
 * on the tile: a preview image, a waiting word, or a mark. The name follows, then the size when
 * one is given. Clicking a button raises OnOpen with that tile's Key. SetKey lets the renderer
 * match buttons to tiles by key across renders, so the keys within one list must be distinct.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// A labelled row of file tiles: a picture shows its preview (or a waiting word until it has
/// one), any other file its mark and size. Choosing a tile hands its key to OnOpen.
/// </summary>
public sealed class DsFileTiles : ComponentBase
{
    /// <summary>One file's tile: its key, its name, and the words that say what opening it does.</summary>
    public sealed record Tile(string Key, string Name, string OpenLabel)
    {
        public bool Picture { get; init; }
        public string? Src { get; init; }
        public int? Width { get; init; }
        public int? Height { get; init; }
        public string? Waiting { get; init; }
        public string? Mark { get; init; }
        public string? Size { get; init; }
    }

    [Parameter] public string? Label { get; set; }

    [Parameter] public IReadOnlyList<Tile> Tiles { get; set; } = [];

    [Parameter] public EventCallback<string> OnOpen { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-file-tiles");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", Label);
        foreach (var tile in Tiles)
        {
            builder.OpenElement(4, "button");
            // Ties each button to its tile across re-renders. Two tiles with the same Key in one
            // list make the renderer throw.
            builder.SetKey(tile.Key);
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", tile.Picture ? "ds-file-tile ds-file-tile-pic" : "ds-file-tile");
            builder.AddAttribute(7, "title", tile.OpenLabel);
            builder.AddAttribute(8, "aria-label", tile.OpenLabel);
            // The lambda captures this pass's tile, and foreach gives each pass its own variable,
            // so every button reports its own key.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create(this, () => OnOpen.InvokeAsync(tile.Key)));
            // There are three cases. A picture with a source gets an img. A picture with no source
            // yet shows its Waiting text in that place. Any other file shows its Mark. A null
            // Width or Height leaves that attribute off the img.
            if (tile.Picture && tile.Src is not null)
            {
                builder.OpenElement(10, "img");
                builder.AddAttribute(11, "src", tile.Src);
                builder.AddAttribute(12, "alt", tile.Name);
                builder.AddAttribute(13, "width", tile.Width);
                builder.AddAttribute(14, "height", tile.Height);
                builder.CloseElement();
            }
            else if (tile.Picture)
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "ds-file-tile-wait");
                builder.AddContent(17, tile.Waiting);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "ds-file-tile-mark");
                builder.AddContent(20, tile.Mark);
                builder.CloseElement();
            }
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "ds-file-tile-name");
            builder.AddContent(23, tile.Name);
            builder.CloseElement();
            // A null Size writes no size span at all. An empty string still writes an empty span.
            if (tile.Size is not null)
            {
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "ds-file-tile-size");
                builder.AddContent(26, tile.Size);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
