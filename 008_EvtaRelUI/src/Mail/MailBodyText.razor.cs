using Raldalio.Core.Comms;
using Raldalio.Core.Mail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The letter an email arrived as. Lines and runs are data until they are markup. Every run of
/// text goes to the renderer as a plain string, and only recognised web addresses become links.
/// </summary>
public sealed class MailBodyText : ComponentBase
{
    [Parameter] public string Body { get; set; } = default!;
    [Parameter] [EditorRequired] public string LinkClass { get; set; } = string.Empty;
    [Parameter] [EditorRequired] public string HiddenClass { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Unformatted bodies skip line parsing entirely and go straight to link splitting.
        if (!MailMarkup.IsFormatted(Body)) { Words(builder, Body); return; }
        var lines = MailMarkup.Lines(Body);
        int i = 0;
        var wrote = false;
        while (i < lines.Count)
        {
            var line = lines[i];
            if (line.IsList)
            {
                var kind = line.Kind;
                // Bullet and numbered lines share this branch. The tag follows the first line's
                // kind.
                builder.OpenElement(20, kind == LetterLineKind.Numbered ? "ol" : "ul");
                builder.AddAttribute(21, "class", "mb-list");
                // A list numbered from 1 needs no start attribute. Example: a list beginning at
                // item 4 gets start="4".
                if (kind == LetterLineKind.Numbered && line.Number > 1)
                    builder.AddAttribute(22, "start", line.Number);
                // Consecutive lines of the same kind share one list. A change of kind closes it,
                // and the outer loop opens the next list.
                while (i < lines.Count && lines[i].Kind == kind)
                {
                    builder.OpenElement(23, "li");
                    Spans(builder, lines[i]);
                    builder.CloseElement();
                    i++;
                }
                builder.CloseElement();
                wrote = false;
            }
            else if (line.Kind == LetterLineKind.Heading)
            {
                builder.OpenElement(24, "strong");
                builder.AddAttribute(25, "class", "mb-h");
                Spans(builder, line);
                builder.CloseElement();
                wrote = false;
                i++;
            }
            else
            {
                // Consecutive plain lines keep their break. A list or a heading ends the run.
                if (wrote) builder.AddContent(26, "\n");
                Spans(builder, line);
                wrote = true;
                i++;
            }
        }
    }

    private void Spans(RenderTreeBuilder builder, LetterLine line)
    {
        foreach (var span in line.Spans)
        {
            // Tags close in reverse order of opening, so a bold-italic span nests as b inside
            // i-free order: b, then i, closed i, then b.
            if (span.Bold) builder.OpenElement(30, "b");
            if (span.Italic) builder.OpenElement(31, "i");
            Words(builder, span.Run.Text);
            if (span.Italic) builder.CloseElement();
            if (span.Bold) builder.CloseElement();
        }
    }

    /// <summary>
    /// One run of text, split at its web addresses into plain words and plain links. When a
    /// link's text hides where it really goes, the host it goes to follows the link.
    /// </summary>
    private void Words(RenderTreeBuilder builder, string text)
    {
        foreach (var piece in MailWebAddresses.Split(text))
        {
            // Text outside an address goes in as plain content, which Blazor encodes, so mail text
            // never becomes markup.
            if (piece.Address is not { } address) { builder.AddContent(0, piece.Text); continue; }
            var host = MailWebAddresses.ShownHost(address);
            builder.OpenElement(1, "a");
            builder.AddAttribute(2, "class", LinkClass);
            // The href is always the parsed absolute address, never the shown text.
            builder.AddAttribute(3, "href", address.AbsoluteUri);
            builder.AddAttribute(4, "target", "_blank");
            builder.AddAttribute(5, "rel", "noopener noreferrer");
            builder.AddAttribute(6, "referrerpolicy", "no-referrer");
            builder.AddAttribute(7, "title", MailWords.OpensInBrowser(host));
            builder.AddContent(8, piece.Text);
            // The visually hidden span gives screen readers the destination. The visible "goes to"
            // note below is hidden from them so it is not read twice.
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", HiddenClass);
            builder.AddContent(11, MailWords.OpensInBrowserSpoken(host));
            builder.CloseElement();
            builder.CloseElement();
            if (MailWebAddresses.Disguised(address))
            {
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "aria-hidden", "true");
                builder.AddContent(14, " " + MailWords.GoesTo(host));
                builder.CloseElement();
            }
        }
    }
}
