using System.Globalization;

namespace Raldalio.Client.Import;

/// <summary>
/// What holds an NHI, written as words to go after its name.
/// </summary>
public static class HolderDetail
{
    /// <summary>The noun that goes with a client.</summary>
    public const string Client = "client";

    /// <summary>The noun that goes with an employed staff member.</summary>
    public const string StaffMember = "staff member";

    /// <summary>The noun that goes with a contractor.</summary>
    public const string Contractor = "contractor";

    /// <summary>
    /// "a current {kind} on {team} since {date}" / "who was a {kind} on {team} from {date}".
    /// The team and date parts are left out when unknown. Null when there is no kind, so
    /// nothing is appended.
    /// </summary>
    public static string? Clause(string kind, bool isCurrent, string? team = null, DateTime? since = null)
    {
        var noun = (kind ?? string.Empty).Trim();
        // An empty kind gives null rather than an empty string, so the caller can skip the clause
        // entirely.
        if (noun.Length == 0) return null;

        var name = (team ?? string.Empty).Trim();
        // Placeholder dates are dropped here so both branches leave the date part out alike.
        var date = Real(since);
        var sb = new System.Text.StringBuilder();

        if (isCurrent)
        {
            sb.Append("a current ").Append(noun);
            if (name.Length > 0) sb.Append(" on ").Append(name);
            // "a current client on Team A since 15 Mar 2018"; without team or date it is just "a
            // current client".
            if (date is { } now) sb.Append(" since ").Append(Day(now));
        }
        else
        {
            sb.Append("who was a ").Append(noun);
            if (name.Length > 0) sb.Append(" on ").Append(name);
            // Past holders read "who was a contractor on Team A from 15 Mar 2018".
            if (date is { } end) sb.Append(" from ").Append(Day(end));
        }

        return sb.ToString();
    }

    /// <summary>Drops placeholder dates from 1900 or earlier, which would print as nonsense.</summary>
    private static DateTime? Real(DateTime? date) =>
        date is { Year: > 1900 } d ? d : null;

    /// <summary>“15 Mar 2018” — the page's own date shape, never the current culture's.</summary>
    private static string Day(DateTime date) => date.ToString("d MMM yyyy", CultureInfo.InvariantCulture);
}
