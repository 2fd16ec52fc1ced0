using Raldalio.Core.Comms;

namespace Raldalio.Core.Mail;

/// <summary>The rows a message's body is laid out in - a line apiece: bullets, numbered items,
/// headings, and bold and italic runs, read with the letter markup and given back as rows, as
/// plain words or as editor HTML.
///
/// <para>
/// An empty line is one row like any other, and a line the letter markup reads as a button is
/// kept as its plain words.
/// </para></summary>
public static class MailMarkup
{
    /// <summary>A message's body's rows.</summary>
    public static List<LetterLine> Lines(string? body)
    {
        var lines = new List<LetterLine>();
        // Windows line endings are made single first, so no row is left with a stray "\r".
        foreach (var raw in (body ?? "").Replace("\r\n", "\n").Split('\n'))
        {
            // An empty line skips the parse and becomes an empty paragraph, so blank lines stay in
            // place.
            var first = raw.Length == 0 ? null
                : LetterMarkup.Lines([new MergeSegment(MergeSegmentKind.Text, raw)]).FirstOrDefault();
            if (first is null) { lines.Add(new LetterLine(LetterLineKind.Paragraph, [], 0)); continue; }
            // A button row is turned back into its raw text as plain words, so mail never shows a
            // button.
            lines.Add(first.Kind == LetterLineKind.Button
                ? new(LetterLineKind.Paragraph,
                    [new(new MergeSegment(MergeSegmentKind.Text, raw), false, false)], 0)
                : first);
        }
        return lines;
    }

    /// <summary>Whether a body carries any formatting: a marker, a bullet, or a number list.</summary>
    public static bool IsFormatted(string? body)
    {
        if (string.IsNullOrEmpty(body)) return false;
        // no marker, bullet, dash, or digit can read as one of these rows without at least one
        // of these, which is only the cost Lines would otherwise pay to find out nothing
        if (body.IndexOf('*') < 0 && body.IndexOf('#') < 0 && body.IndexOf('-') < 0
            && body.IndexOf('•') < 0 && !body.Any(char.IsDigit)) return false;
        // Paragraph rows count as formatted only when they carry bold or italic.
        return Lines(body).Any(l => l.Kind != LetterLineKind.Paragraph
            || l.Spans.Any(s => s.Bold || s.Italic));
    }

    /// <summary>A row's own words, without its prefix.</summary>
    public static string Words(LetterLine line) =>
        string.Concat(line.Spans.Select(s => s.Run.Text));

    /// <summary>A body as plain words, the way a program without rich editing shows it.
    /// <para>
    /// A plain body is returned as written. What is lost in a formatted one is the formatting,
    /// not the letters, and a bullet or a number is carried as what a reader sees.
    /// </para></summary>
    public static string Plain(string? body)
    {
        // An unformatted body comes back exactly as written, line endings included; a formatted
        // one comes back with "\n" between lines.
        if (!IsFormatted(body)) return body ?? "";
        var out_ = new System.Text.StringBuilder();
        var lines = Lines(body);
        for (var i = 0; i < lines.Count; i++)
        {
            if (i > 0) out_.Append('\n');
            out_.Append(Prefix(lines[i])).Append(Words(lines[i]));
        }
        return out_.ToString();
    }

    /// <summary>A row's prefix, as a reader sees it: a bullet, a number, or none.</summary>
    public static string Prefix(LetterLine line) => line.Kind switch
    {
        LetterLineKind.Bullet => "• ",
        LetterLineKind.Numbered => line.Number.ToString(System.Globalization.CultureInfo.InvariantCulture) + ". ",
        _ => "",
    };

    /// <summary>A body as the HTML an editor is given.
    /// <para>
    /// Kept here rather than in the page, because the editor only shows formatting it is given as
    /// HTML.
    /// </para></summary>
    public static string EditorHtml(string? body)
    {
        if (string.IsNullOrEmpty(body)) return "";
        var out_ = new System.Text.StringBuilder();
        string? list = null;           // the <ul>/<ol> the open row is in, if any
        foreach (var line in Lines(body))
        {
            var wrap = line.Kind switch
            {
                LetterLineKind.Bullet => "ul",
                LetterLineKind.Numbered => "ol",
                _ => null,
            };
            // A list is closed and reopened only when the list kind changes, so consecutive
            // bullets share one <ul>.
            if (wrap != list)
            {
                if (list != null) out_.Append("</").Append(list).Append('>');
                if (wrap != null)
                {
                    out_.Append('<').Append(wrap);
                    // An ordered list starting past 1 keeps its numbering through start.
                    if (wrap == "ol" && line.Number > 1)
                        out_.Append(" start=\"").Append(line.Number.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('"');
                    out_.Append('>');
                }
                list = wrap;
            }
            var block = line.Kind switch
            {
                LetterLineKind.Heading => "h4",
                LetterLineKind.Bullet or LetterLineKind.Numbered => "li",
                _ => "div",
            };
            out_.Append('<').Append(block).Append('>');
            // An empty row gets a <br> so the editor still shows the blank line.
            if (line.Spans.Count == 0) out_.Append("<br>");
            foreach (var span in line.Spans)
            {
                if (span.Bold) out_.Append("<b>");
                if (span.Italic) out_.Append("<i>");
                // The text is HTML-encoded, so what a person wrote can never add tags; only the
                // tags written here appear.
                out_.Append(System.Net.WebUtility.HtmlEncode(span.Run.Text));
                if (span.Italic) out_.Append("</i>");
                if (span.Bold) out_.Append("</b>");
            }
            out_.Append("</").Append(block).Append('>');
        }
        if (list != null) out_.Append("</").Append(list).Append('>');
        return out_.ToString();
    }
}
