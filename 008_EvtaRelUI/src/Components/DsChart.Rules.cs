namespace EvtaRel.UI.Components;

/// <summary>
/// Scaling and formatting rules shared by the chart family.
/// </summary>
public static class DsChart
{
    /// <summary>The series colours a chart can request, and the fallback.</summary>
    public static readonly IReadOnlySet<string> Tones = new HashSet<string>
    {
        "good", "warn", "bad", "info", "brand",
        "muted", "pale"
    };

    /// <summary>
    /// Rounds a raw step up to the next 1, 2 or 5 times a power of ten, so 37 gives 50 and 0.13
    /// gives 0.2.
    /// </summary>
    public static double Step(double raw)
    {
        // Zero or negative steps would make Log10 fail, so they fall back to 1.
        if (raw <= 0) return 1;
        var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        var fraction = raw / magnitude;
        return (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * magnitude;
    }

    /// <summary>The share a value takes of the axis ceiling, in percent and
    /// capped at 100; zero when either value or ceiling is not positive.</summary>
    public static double Share(double value, double max) =>
        max <= 0 || value <= 0 ? 0 : Math.Min(100, value / max * 100);

    /// <summary>
    /// Overlaid parts are measured by the largest one, stacked parts by their sum with negatives
    /// ignored; the marker still counts, and no bars give 0.
    /// </summary>
    public static double Max(IEnumerable<DsChartBar> bars, bool overlay) => bars
        .Select(b => Math.Max(
            overlay
                ? b.Parts.Select(p => p.Value).DefaultIfEmpty(0).Max()
                : b.Parts.Sum(p => Math.Max(0, p.Value)),
            b.Marker ?? 0))
        .DefaultIfEmpty(0).Max();

    /// <summary>
    /// Negative parts add nothing to the stack, and a line value above the stack raises the
    /// ceiling.
    /// </summary>
    public static double Max(IEnumerable<DsChartColumn> columns) => columns
        .Select(c => Math.Max(c.Parts.Sum(p => Math.Max(0, p.Value)), c.Line ?? 0))
        .DefaultIfEmpty(0).Max();

    /// <summary>Custom properties take invariant numbers.</summary>
    public static string Css(double share) => share.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>True when a strip is too narrow to print a figure in legibly.</summary>
    public static bool Thin(double share) => share < 8;

    /// <summary>
    /// A key that is missing or asks for a colour outside Tones gets "muted", so only permitted
    /// tones reach the markup.
    /// </summary>
    public static string Tone(IEnumerable<DsChartKey> keys, string key)
    {
        var tone = keys.FirstOrDefault(k => k.Key == key)?.Tone;
        return tone is not null && Tones.Contains(tone) ? tone : "muted";
    }
}
