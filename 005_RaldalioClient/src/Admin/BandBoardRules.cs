/*
 * Builds the band board's rows and text from a PermissionEditorDto without any screen. Rows walks
 * a fixed band order. For each level it matches bands and positions by mapping their level names
 * through AuthorityOption.For, then measures how far each position's permission keys stand from
 * its band's default keys. The string helpers read only the finished BandRow and BandDiffer
 * values.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Admin;

/// <summary>
/// The pure rules of the band board, apart from the screen and so testable
/// without one. The subline of a band comes from its level.
/// </summary>
public static class BandBoardRules
{
    /// <summary>
    /// Board order from top to bottom. Only these six levels get a row, so Unspecified and any
    /// unlisted level never appear, and neither do positions whose level name maps to one of them.
    /// </summary>
    private static readonly AuthorityLevel[] Order =
    [
        AuthorityLevel.SeniorManagement, AuthorityLevel.Management,
        AuthorityLevel.Supervisor, AuthorityLevel.Staff,
        AuthorityLevel.Contractor, AuthorityLevel.Client,
    ];

    public const string OffDefaults = "Positions no longer on these defaults";

    public const string Note =
        "A band's defaults are every permission a new position in it starts with. They are " +
        "copied when the position is made, so changing them later changes no position. Open a " +
        "band to edit its defaults.";

    public const string Foot =
        "Administration is Raldalio's band. Positions sit in it, but it has no defaults. When a " +
        "position is moved to another band, saving it asks whether to keep its permissions or " +
        "start again from the new band's defaults.";

    /// <summary>
    /// One row per band, in board order.
    /// </summary>
    public static IReadOnlyList<BandRow> Rows(PermissionEditorDto editor)
    {
        // The size of the whole permission list, shared by every row for its "of" count.
        var total = editor.Permissions.Count;
        var rows = new List<BandRow>();

        foreach (var level in Order)
        {
            // First throws if AuthorityOption.All lacks a level in Order, so the two must stay in
            // step.
            var option = AuthorityOption.All.First(a => a.Level == level);
            var defaults = editor.Bands.FirstOrDefault(b => Same(b.AuthorityLevel, level));
            // Highest rank first, which also sets the order of the differs list.
            var positions = editor.Positions
                .Where(p => Same(p.AuthorityLevel, level))
                .OrderByDescending(p => p.Rank)
                .ToList();
            // A band without a defaults record gets an empty key set. Its differs list then stays
            // empty and CanEdit falls to false, so such a band shows no gaps.
            var defaultKeys = defaults?.Keys.ToHashSet(StringComparer.Ordinal) ?? [];

            // Extra counts distinct position keys outside the defaults, and Missing counts default
            // keys the position lacks; both comparisons are case-sensitive. For example, defaults
            // {a,b,c} and keys {a,a,d} give Extra 1 and Missing 2. Positions that match exactly
            // are dropped.
            var differs = defaults is null ? [] : positions
                .Select(p => new BandDiffer(
                    p.RoleId,
                    p.RoleName,
                    p.HolderCount,
                    p.Keys.Distinct(StringComparer.Ordinal).Count(k => !defaultKeys.Contains(k)),
                    defaultKeys.Count(k => !p.Keys.Contains(k, StringComparer.Ordinal))))
                .Where(d => d.Extra > 0 || d.Missing > 0)
                .ToList();

            rows.Add(new BandRow(
                AuthorityLevel: level.ToString(),
                Label: option.Label,
                Sub: Sub(level),
                Ranks: Ranks(level),
                Positions: positions.Count,
                People: positions.Sum(p => p.HolderCount),
                Defaults: defaultKeys.Count,
                Total: total,
                Differs: differs,
                CanEdit: defaults?.CanEdit ?? false));
        }

        return rows;
    }

    /// <summary>
    /// The band's defaults as their permission keys, or none where it has
    /// none.
    /// </summary>
    public static IReadOnlySet<string> DefaultKeys(PermissionEditorDto editor, BandRow row) =>
        editor.Bands.FirstOrDefault(b => AuthorityOption.For(b.AuthorityLevel).Level.ToString() == row.AuthorityLevel)?
            .Keys.ToHashSet(StringComparer.Ordinal)
            ?? new HashSet<string>(StringComparer.Ordinal);

    /// <summary>The subline under the label.</summary>
    public static string SideLine(BandRow row) =>
        $"{row.Sub ?? "Ranks " + row.Ranks} · {Count(row.Positions, "position", "positions")}";

    /// <summary>The line under the heading.</summary>
    public static string HeadLine(BandRow row) =>
        $"{row.Sub ?? "Ranks " + row.Ranks} · {Count(row.People, "person", "people")} · " +
        $"a new position here starts with {StartsLine(row)}";

    /// <summary>
    /// Among the levels in Order only Client gets a subline. The rest return null, and SideLine and
    /// HeadLine then show the rank span instead.
    /// </summary>
    public static string? Sub(AuthorityLevel level) =>
        level switch
        {
            AuthorityLevel.Unspecified => "Not on the rank scale",
            AuthorityLevel.Client => "A client's own sign-in",
            _ => null,
        };

    /// <summary>
    /// A dash for levels off the rank scale. Otherwise the minimum and maximum rank, with group
    /// separators from the current culture.
    /// </summary>
    public static string Ranks(AuthorityLevel level) =>
        level is AuthorityLevel.Unspecified or AuthorityLevel.Client
            ? "–"
            : $"{level.GetMinRank():N0} – {level.GetMaxRank():N0}";

    /// <summary>
    /// Defaults is the count of distinct default keys, giving for example "12 of 40 permissions".
    /// </summary>
    public static string StartsLine(BandRow row) => $"{row.Defaults} of {row.Total} permissions";

    /// <summary>
    /// Guards zero positions, so an empty band reads "No positions yet" rather than "0 of 0
    /// differ".
    /// </summary>
    public static string DifferLine(BandRow row) =>
        row.Positions != 0 ? $"{row.Differs.Count} of {row.Positions} differ" : "No positions yet";

    /// <summary>A position's gap from its defaults, in full.</summary>
    public static string DeltaLine(BandDiffer d) =>
        string.Join(" · ", new[]
        {
            d.Extra > 0 ? $"{Count(d.Extra, "permission", "permissions")} the defaults do not give" : null,
            d.Missing > 0 ? $"{Count(d.Missing, "default", "defaults")} it does not hold" : null,
        }.OfType<string>());

    /// <summary>A position's gap from its defaults, short.</summary>
    public static string ShortDelta(BandDiffer d) =>
        string.Join(" · ", new[]
        {
            d.Extra > 0 ? $"{d.Extra:N0} more" : null,
            d.Missing > 0 ? $"{d.Missing:N0} fewer" : null,
        }.OfType<string>());

    /// <summary>
    /// Footer totals across all rows; positions in levels without a row are not counted.
    /// </summary>
    public static string CountLine(IReadOnlyList<BandRow> rows) =>
        $"{Count(rows.Count, "band", "bands")} · {Count(rows.Sum(r => r.Positions), "position", "positions")}";

    public static string DifferNote(BandRow row) =>
        $@"A difference is often on purpose. To bring one position back in line, open its " +
        $@"permissions, pick {row.Label} defaults in Compare with and press Copy theirs.";

    /// <summary>
    /// Only exactly 1 takes the singular: 0 positions, 1 position, 2 positions.
    /// </summary>
    public static string Count(int n, string one, string many) => $"{n:N0} {(n == 1 ? one : many)}";

    /// <summary>
    /// Compares through AuthorityOption.For, so any names it maps to the same level count as one
    /// band.
    /// </summary>
    private static bool Same(string name, AuthorityLevel level) => AuthorityOption.For(name).Level == level;
}
