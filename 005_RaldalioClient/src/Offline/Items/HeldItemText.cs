namespace Raldalio.Client.Offline.Items;

/// <summary>
/// Fits a held item's note into one line. A summary shows in a list,
/// where a row that overflows its own space spills over the rows beside it.
/// </summary>
/// <remarks>
/// What is flattened here is a display hazard, not a security one. These
/// are the person's own words — a note, a journal entry — and line breaks
/// and control characters are turned into plain spaces so a row stays one row.
/// </remarks>
public static class HeldItemText
{
    /// <summary>
    /// The longest a single line is kept before it is cut.
    /// </summary>
    public const int MaxLine = 200;

    /// <summary>What a held journal entry is told, summed.</summary>
    public static string JournalSummary(string whose, string entryType, string goal, int photos = 0)
    {
        // Zero or negative counts give null, which Line turns into an empty part that the filter
        // below drops, so no photo count is shown.
        string camera = photos > 0 ? photos == 1 ? "1 photo" : $"{photos} photos" : null;

        string detail = string.Join(
            Separator,
            new[] { entryType, goal, camera }.Select(Line).Where(part => part.Length > 0));

        return Summary(whose, detail.Length > 0 ? detail : null);
    }

    /// <summary>The categories a note was filed under, for one line.</summary>
    public static string NoteSummary(string whose, string category, string tier)
    {
        string detail = string.Join(
            Separator,
            new[] { category, tier }.Select(Line).Where(part => part.Length > 0));

        return Summary(whose, detail.Length > 0 ? detail : null);
    }

    /// <summary>Two things said on one line, apart.</summary>
    public const string Separator = " · ";

    /// <summary>The row's state line, while the thing it belongs to waits.</summary>
    public const string HeldForItsPart = "Held until that part of Raldalio is switched on again";

    /// <summary>
    /// A held item's two lines, together — whose record it is on one and
    /// what it was about on the other.
    /// </summary>
    /// <remarks>
    /// A detail that flattens to nothing leaves the first line on its own.
    /// </remarks>
    public static string Summary(string whose, string detail)
    {
        string noteLine = Line(whose);

        // A summary without its first line could not be split back into the right halves, so an
        // empty or all-whitespace owner is refused.
        if (noteLine.Length == 0)
            throw new ArgumentException("A held item names whose record it is.", nameof(whose));

        string line = Line(detail);

        // A bare "\n" joins the two lines because Line has already turned every break inside
        // either part into a space, so Split finds the one boundary.
        return line.Length > 0 ? noteLine + "\n" + line : noteLine;
    }

    /// <summary>
    /// The same two lines back, non-null only where a line was said.
    /// </summary>
    public static (string Note, string Detail) Split(string summary)
    {
        if (string.IsNullOrWhiteSpace(summary))
            return (null, null);

        int break_ = summary.IndexOf('\n');

        if (break_ < 0)
            return (Line(summary), null);

        // The detail is everything after the first break, flattened, so any later breaks in it
        // become spaces rather than a third line.
        string detail = Line(summary[(break_ + 1)..]);

        return (Line(summary[..break_]), detail.Length > 0 ? detail : null);
    }

    /// <summary>
    /// What kind of thing a held item is, said as a person would say it.
    /// </summary>
    public static string KindWord(string kind) => kind switch
    {
        "note-add" => "Note",
        "journal-add" => "Journal entry",
        null => string.Empty,
        _ => kind,
    };

    /// <summary>A title, or an item's first line of its body.</summary>
    public static string FirstLine(string title, string body)
    {
        string heading = Line(title);

        if (heading.Length > 0)
            return heading;

        // Lines that are empty or only whitespace are skipped; a body with none left gives null.
        foreach (string line in (body ?? string.Empty).Split('\n'))
        {
            string flat = Line(line);

            if (flat.Length > 0)
                return flat;
        }

        return null;
    }

    /// <summary>
    /// Whether a held item is one Raldalio kept because the service for
    /// what it is part of was off, and the time it was held until has not
    /// passed.
    /// </summary>
    public static bool HeldForPart(HeldItemView item, DateTime nowUtc)
        => NamesItsPart(item) && nowUtc < item.EndsAtUtc;

    /// <summary>
    /// Whether a held item is one Raldalio kept because the service for
    /// what it is part of was off, and the server named that part.
    /// </summary>
    public static bool NamesItsPart(HeldItemView item)
    {
        ArgumentNullException.ThrowIfNull(item);

        if (item.State != HeldItemState.WaitingForRaldalio)
            return false;

        HeldServerSaid said = item.LastServerSaid;

        // Both a matching code and a non-empty module name are needed; a waiting state without a
        // named part does not count as held for its part.
        return said?.Code == "WAITING_FOR_RALDALIO" && said.Module?.Length > 0;
    }

    /// <summary>
    /// One line of a person's text: flattened where a person read it, and
    /// cut where no person could fit it.
    /// </summary>
    /// <remarks>
    /// Flattened rather than removed — line breaks become spaces, so a
    /// person's paragraphs do not run together where they are shown.
    /// </remarks>
    public static string Line(string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        var line = new System.Text.StringBuilder(Math.Min(text.Length, MaxLine));

        // A run of white space is one space, not none — "a\nb" reads as two words.
        bool gap = false;

        foreach (char next in text)
        {
            if (char.IsControl(next) || char.IsWhiteSpace(next))
            {
                // Nothing has been kept yet, so the gap is not between
                // words — this is what turns a line that begins with its
                // own indentation back into a line, and is what stops the
                // join below from padding it.
                gap = line.Length > 0;

                continue;
            }

            if (gap)
            {
                // Kept whole or not at all: a line is not left ending in
                // a space.
                if (line.Length + 1 >= MaxLine)
                    break;

                line.Append(' ');
                gap = false;
            }

            if (line.Length >= MaxLine)
                break;

            line.Append(next);
        }

        // Cutting at MaxLine can stop between the two halves of a surrogate pair; a lone high
        // surrogate left at the end is dropped so the row never ends in half a character.
        if (line.Length > 0 && char.IsHighSurrogate(line[^1]))
            line.Length--;

        // The surrogate drop above can leave a trailing space, which is trimmed here.
        return line.ToString().TrimEnd();
    }
}
