namespace EvtaRel.UI.Platform;

using Raldalio.Application.DTOs.Management;

/// <summary>
/// What <see cref="FaultWatcher"/> says, decided apart from who asked.
/// </summary>
/// <remarks>
/// Holds no Blazor type and reaches over no link.
/// </remarks>
public static class FaultWatchRules
{
    /// <summary>True when the watch was cut short, or any of <paramref name="watch"/>'s reports is of
    /// <paramref name="selection"/>'s sources; a selection without sources takes every report.</summary>
    public static bool TouchesSelection(FaultWatch watch, FaultSelection selection) =>
        watch.Truncated
        || watch.Rows.Any(r =>
        {
            // A selection without sources, such as Everything, takes every row.
            System.Collections.Generic.IReadOnlyList<string>? want = selection.Sources;
            // A null source is compared as empty text, so it never matches a named source and
            // Contains is never given null.
            return want is not { Count: > 0 } || want.Contains(r.Source ?? string.Empty, StringComparer.OrdinalIgnoreCase);
        });

    /// <summary>The rows this app reported.</summary>
    public static IReadOnlyList<FaultWatchRow> AppRows(FaultWatch watch)
    {
        var mine = new List<FaultWatchRow>();
        // Source names are matched to this app's two without regard to case, and blank sources are
        // left out.
        mine.AddRange(watch.Rows.Where(r => FaultRules.IsAppSource(r.Source)));
        return mine;
    }
}
