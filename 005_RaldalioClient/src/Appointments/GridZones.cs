namespace Raldalio.Client.Appointments;

/// <summary>How a zone's label is laid out on a grid card of a given height.</summary>
public static class GridZones
{
    public const int MaxLines = 3;

    /// <summary>The words of one zone, fitted to the lines its band's height allows.</summary>
    public static Words Of(RosterZones.Band band, double quarterPx, CardMetrics metrics)
    {
        (string main, string? tip) = Split(band.Label, band.Zone.Label);
        (string name, string? time) = TimeOf(main);
        int lines = Lines(band.HeightPx(quarterPx), metrics);
        // A state line takes one of the main lines, but the name always keeps at least one.
        return new(name, time, tip, lines, tip is null ? lines : Math.Max(1, lines - 1), band.Label);
    }

    /// <summary>Splits a trailing time range (the last word, holding an en dash and a digit) off the name.</summary>
    public static (string Name, string? Time) TimeOf(string main)
    {
        // TimeOf("Room 2 North 9:00–11:00") gives ("Room 2 North", "9:00–11:00").
        int at = main.LastIndexOf(' '); // the time trails - keep the LAST blank, for a name that itself has internal spaces
        if (at <= 0 || !main[(at + 1)..].Contains('–') || !main[(at + 1)..].Any(char.IsDigit))
        { return (main, null); } // no readable time - the whole label is name
        return (main[..at], main[(at + 1)..]);
    }

    public static (string Main, string? State) Split(string label, string name)
    {
        // When the label begins with the zone's own name, the separator search starts after that
        // name.
        int start = !string.IsNullOrWhiteSpace(name) && label.StartsWith(name.Trim(), StringComparison.Ordinal) ? name.Trim().Length : 0;
        int dot = label.IndexOf(" · ", start, StringComparison.Ordinal); // search past the zone's own name, so a separator inside it is not taken
        // A separator at index 0 is not treated as a split, so the whole label stays as the main
        // text.
        return dot > 0 ? (label[..dot], label[(dot + 1)..]) : (label, null);
    }

    /// <summary>
    /// With a height of 50 px, 8 px of padding and 14 px lines, (50 − 8) / 14 = 3 lines. The count
    /// is clamped to 1..MaxLines, so even a very short band shows one line.
    /// </summary>
    public static int Lines(double heightPx, CardMetrics metrics)
        => Math.Clamp((int)Math.Floor((heightPx - metrics.PadPx) / metrics.LinePx), 1, MaxLines);

    /// <summary>One fitted label. <c>Tip</c> is the full label; a state gives up one of the main lines.</summary>
    public sealed record Words(string? Name, string? Time, string? State, int Lines, int MainLines, string Tip)
    {
        public string? Main => Time is null ? Name : $"{Name} {Time}";
    }
}
