/*
 * Pairs a summary label with a display value; Of formats an integer with thousands separators.
 */
namespace EvtaRel.UI.Admin;

public sealed record StripStat(string Value, string Label, string? Tone = null, string? Title = null)
{
    public static StripStat Of(int value, string label, string? tone = null) =>
        new(value.ToString("N0"), label, tone);
}
