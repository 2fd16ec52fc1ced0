using System.Text.Json;

using Raldalio.Core.Comms;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Comms;

/// <summary>
/// Draws a letter's merge segments: text, fields, blank fields and
/// pictures, either run on one after another or laid out as paragraphs,
/// headings, lists and buttons.
/// </summary>
public sealed class CommsRuns : ComponentBase
{
    /// <summary>
    /// Bases for the region sequence numbers: a line's region is twenty plus its kind, and each
    /// list item uses three.
    /// </summary>
    private const int LetterLineRow = 20;
    private const int LetterItemRow = 3;

    [Parameter, EditorRequired]
    public IReadOnlyList<MergeSegment> Runs { get; set; } = Array.Empty<MergeSegment>();

    /// <summary>Image id to the picture's source. A tag whose image is not here says so.</summary>
    [Parameter]
    public IReadOnlyDictionary<int, string>? Images { get; set; }

    /// <summary>
    /// Lay it out as it is meant to read - paragraphs, headings and the
    /// bullet and numbered lists the sender wrote - rather than as one
    /// run after another. This changes only how it is put on the screen.
    /// </summary>
    [Parameter]
    public bool Formatted { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!Formatted)
        {
            foreach (var run in Runs)
            {
                Run(b, run);
            }
            return;
        }

        var lines = LetterMarkup.Lines(Runs);
        // The list branch moves the index on by itself, so the loop leaves it alone.
        for (int i = 0; i < lines.Count;)
        {
            var line = lines[i];

            // Each line is its own region, so the sequence numbers inside it
            // climb from the start of the region.
            b.OpenRegion(LetterLineRow + (int)line.Kind);

            if (line.IsList)
            {
                bool numbered = line.Kind == LetterLineKind.Numbered;
                b.OpenElement(0, numbered ? "ol" : "ul");
                b.AddAttribute(1, "class", "cmr-list");

                // A numbered list that does not start at one says where it
                // starts.
                if (numbered && line.Number != 1)
                {
                    b.AddAttribute(2, "start", line.Number);
                }

                // Consecutive lines of the same list kind become items of one list; a line of
                // another kind ends the list.
                while (i < lines.Count && lines[i].Kind == line.Kind)
                {
                    b.OpenRegion(LetterItemRow);
                    b.OpenElement(0, "li");
                    Spans(b, lines[i].Spans);
                    b.CloseElement();
                    b.CloseRegion();
                    i++;
                }

                b.CloseElement();
                b.CloseRegion();
                continue;
            }

            // A button shows its text, with its link as the title.
            if (line.Kind == LetterLineKind.Button)
            {
                b.OpenElement(7, "span");
                b.AddAttribute(8, "class", "cmr-btn");
                b.AddAttribute(9, "title", line.Url);
                Spans(b, line.Spans);
                b.CloseElement();
                i++;
                b.CloseRegion();
                continue;
            }

            if (line.Kind == LetterLineKind.Heading)
            {
                b.OpenElement(4, "span");
                b.AddAttribute(5, "class", "cmr-h");
                Spans(b, line.Spans);
                b.CloseElement();
                i++;
                b.CloseRegion();
                continue;
            }

            // A plain line is followed by a line break only when the next
            // line is plain too.
            Spans(b, line.Spans);
            i++;
            // So the last plain line before a heading, list or the end gets no trailing break.
            if (i < lines.Count && lines[i].Kind == LetterLineKind.Plain)
            {
                b.AddContent(6, "\n");
            }

            b.CloseRegion();
        }
    }

    /// <summary>
    /// Each span in its own region, inside the region of its line.
    /// </summary>
    private void Spans(RenderTreeBuilder b, IReadOnlyList<LetterSpan> spans)
    {
        foreach (var span in spans)
        {
            // A region per span keeps the sequence numbers of Run the same from one span to the
            // next.
            b.OpenRegion(0);

            if (span.Bold)
            {
                b.OpenElement(1, "strong");
            }

            if (span.Italic)
            {
                b.OpenElement(2, "em");
            }

            Run(b, span.Run);

            // Closed in the reverse order they were opened, so em sits inside strong.
            if (span.Italic)
            {
                b.CloseElement();
            }

            if (span.Bold)
            {
                b.CloseElement();
            }

            b.CloseRegion();
        }
    }

    private void Run(RenderTreeBuilder b, MergeSegment run)
    {
        switch (run.Kind)
        {
            case MergeSegmentKind.Text:
                b.AddContent(0, run.Text);
                break;

            case MergeSegmentKind.Field:
                b.OpenElement(1, "span");
                b.AddAttribute(2, "class", "cmr-f");
                b.AddAttribute(3, "title", run.Label);
                b.AddContent(4, run.Text);
                b.CloseElement();
                break;

            case MergeSegmentKind.MissingField:
                b.OpenElement(5, "span");
                b.AddAttribute(6, "class", "cmr-miss");
                b.AddAttribute(7, "title", run.Label + " is blank for this person");
                b.AddContent(8, run.Text);
                b.CloseElement();
                break;

            case MergeSegmentKind.Image:
                {
                    // An image with no id, no map, or an id not in the map shows as removed.
                    if (run.ImageId is { } imageId
                        && Images is not null && Images.TryGetValue(imageId, out var source))
                    {
                        b.OpenElement(9, "img");
                        b.AddAttribute(10, "class", "cmr-img");
                        b.AddAttribute(11, "src", source);
                        b.AddAttribute(12, "alt", "Picture in the letter");
                        b.CloseElement();
                        break;
                    }

                    b.OpenElement(13, "span");
                    b.AddAttribute(14, "class", "cmr-miss");
                    b.AddContent(15, "Image removed");
                    b.CloseElement();
                    break;
                }
        }
    }
}
