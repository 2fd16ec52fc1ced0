using Raldalio.Application.DTOs.Admin;
using Raldalio.Core.Time;

namespace Raldalio.Client.Admin;

/// <summary>
/// Admin activity's figures, and its note about the limits of the log, pure so the screen's reading is
/// checked without a page.
/// </summary>
public static class AdminActivityRules
{
    /// <summary>What the log records and how long it is kept.</summary>
    public const string Note =
        "Resets, keys, devices, sessions and accounts gained and lost; positions, bundles, record access, note tiers, reference lists and parts of Raldalio switched by ValraNix. Kept 7 years. Changes to a person's own record are logged in the People centre, team changes in Teams. Sign-ins are not recorded here yet.";

    /// <summary>Whether a row is one the selection reads — the whole log, or the rows of one area.</summary>
    public static bool Matches(AdminActivityDto row, AdminActivityKind kind) => kind switch
    {
        AdminActivityKind.Access => row.Area == "Access",
        AdminActivityKind.Configuration => row.Area == "Configuration",
        _ => true,
    };

    /// <summary>The screen's headline, one per selection.</summary>
    public static string Title(AdminActivityKind kind) => kind switch
    {
        AdminActivityKind.Access => "Access activity",
        AdminActivityKind.Configuration => "Configuration changes",
        _ => "Admin activity",
    };

    /// <summary>
    /// The stat tiles a selection carries, each a number and its reading, computed over the loaded rows.
    /// Day and week boundaries are New Zealand's.
    /// </summary>
    public static IReadOnlyList<(int Number, string Label)> Stats(
        IReadOnlyList<AdminActivityDto> rows, AdminActivityKind kind, DateTime today)
    {
        // Six days back plus today is seven calendar days. If today is the 10th, the week starts
        // on the 4th, inclusive.
        var week = today.AddDays(-6);
        // Rows are moved to New Zealand time before the date is taken, and today is compared by
        // date, so it should be a New Zealand date with no time part. A time part would match no
        // row.
        var today_ = rows.Count(r => NzClock.ToNz(r.OccurredAt).Date == today);
        // There is no upper bound, so a row dated after today still counts for the week.
        var thisWeek = rows.Count(r => NzClock.ToNz(r.OccurredAt).Date >= week);

        // The two time tiles come first in every selection, and the extra tiles follow in a fixed
        // order.
        var stats = new List<(int, string)> { (today_, "today"), (thisWeek, "in the last 7 days") };

        if (kind == AdminActivityKind.Access)
        {
            // All counts run over the rows passed in; if the caller has not filtered them by
            // Matches first, the tiles cover the whole loaded log.
            stats.Add((rows.Count(r => r.ByAdministrator), "by an administrator"));
        }
        else if (kind == AdminActivityKind.Configuration)
        {
            // Category strings must match the logged values exactly, case included; a row of
            // another category counts in no tile here.
            stats.Add((rows.Count(r => r.Category == "RecordAccess"), "record access"));
            stats.Add((rows.Count(r => r.Category == "NoteTiers"), "note tiers"));
            stats.Add((rows.Count(r => r.Category == "Positions"), "positions and bundles"));
            stats.Add((rows.Count(r => r.Category == "Reference"), "reference data"));
        }
        else
        {
            // The whole-log selection shows how many rows are configuration changes beside the
            // time counts.
            stats.Add((rows.Count(r => r.Area == "Configuration"), "configuration changes"));
            stats.Add((rows.Count(r => r.ByAdministrator), "by an administrator"));
        }

        return stats;
    }
}
