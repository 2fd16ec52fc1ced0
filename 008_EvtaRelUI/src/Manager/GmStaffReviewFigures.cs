using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Core.StaffReviews;

namespace EvtaRel.UI.Manager;

/// <summary>Who is behind on their reviews, grouped by the person they work for, so that person can be asked. Source: GetStaffReviewDue, each row's support managers.</summary>
public static class GmStaffReviewFigures
{
    public const string TileKey = "reviews";
    public const string AreaTitle = "Staff reviews by support manager";
    public const string PeopleReviews = "Open People › Reviews";

    public const string FinalNote = "Staff whose probation ends soon, or has ended, with no decision recorded.";
    public const string OverdueNote = "Past their due date and not signed, most overdue first.";
    public const string SoonNote = "Due in the next 30 days, soonest first.";

    /// <summary>The section keys this class builds for a support manager's staff.</summary>
    public static bool IsStaffSection(string key) => key is "rvFinal" or "rvLate" or "rvSoon";

    /// <summary>Who a row is grouped under: its support manager and its primary team.</summary>
    public static string KeyOf(StaffReviewDueRowDto r) => $"{r.LeaderId}:{r.PrimaryTeamId}";

    public static GmTile Tile(IReadOnlyList<StaffReviewDueRowDto> rows, DateTime today, StaffPeriodTerm term = StaffPeriodTerm.Probation)
    {
        // The tile's number is the overdue count alone, and the tile is flagged only when that
        // count is above zero.
        int late = rows.Count(r => StaffReviewDueWords.IsOverdue(r, today));
        int finals = rows.Count(StaffReviewDueWords.IsFinal);
        // Soon leaves out final probation rows, so a person waiting on a final review is counted
        // under finals and never twice in the sub line.
        int soon = rows.Count(r => StaffReviewDueWords.IsSoon(r, today) && !StaffReviewDueWords.IsFinal(r));
        string sub = (late > 0 ? "Past their due date and not signed." : "None overdue.") + " " + FinalsAndSoon(finals, soon, term);
        return new GmTile(TileKey, late, "Staff reviews overdue", sub, late > 0, "Show staff reviews by support manager, in place of the support managers");
    }

    /// <summary>The two figures a support manager can act on beside the count, for the heading and the popup. Soon excludes probation, which is the other figure.</summary>
    public static string FinalsAndSoon(int finals, int soon, StaffPeriodTerm term = StaffPeriodTerm.Probation)
        => $"{finals:N0} waiting on {StaffPeriodWords.Apply("a final probation review", term)} · {soon:N0} {(soon == 1 ? "other" : "others")} due in the next 30 days.";

    /// <summary>One row per support manager: their staff, those waiting on a final probation review, those overdue and how long, and those due soon.</summary>
    public static IReadOnlyList<GmReviewRow> Rows(IReadOnlyList<StaffReviewDueRowDto> rows, DateTime today)
        => rows.GroupBy(KeyOf)
            .Select(g =>
            {
                // Every row in the group shares the same support manager and primary team, so the
                // first row's names stand for the whole group.
                StaffReviewDueRowDto first = g.First();
                // Sorted most overdue first, so late[0] is the longest overdue and gives both the
                // day count and the name below.
                IReadOnlyList<StaffReviewDueRowDto> late = OverdueFirst(g, today);
                string leaderName = first.LeaderName;
                return new GmReviewRow(
                    g.Key,
                    leaderName is { Length: > 0 } ? leaderName : "No team leader",
                    first.PrimaryTeamName ?? "No primary team",
                    Staff: g.Count(),
                    Finals: g.Count(StaffReviewDueWords.IsFinal),
                    Overdue: late.Count,
                    Soon: g.Count(r => StaffReviewDueWords.IsSoon(r, today) && !StaffReviewDueWords.IsFinal(r)),
                    LongestOverdueDays: late.Count == 0 ? 0 : -StaffReviewDueWords.DaysToDue(late[0], today),
                    LongestOverdueName: late.Count == 0 ? string.Empty : late[0].Name);
            })
            .OrderByDescending(r => r.Overdue)
            .ThenByDescending(r => r.Finals)
            .ThenByDescending(r => r.LongestOverdueDays)
            .ThenBy(r => r.SupportManager, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>The staff a support manager is asked about: the one review that waits on them, the ones behind, and the ones coming up — one group, because it is one person's staff.</summary>
    public static IReadOnlyList<GmDrillSection> Sections(IEnumerable<StaffReviewDueRowDto> mine, DateTime today, StaffPeriodTerm term = StaffPeriodTerm.Probation)
    {
        // The input is read once into a list because it is filtered three times below.
        List<StaffReviewDueRowDto> pool = mine.ToList();
        // Final probation rows are marked late even when their date has not passed, since the
        // decision itself is the thing waiting.
        List<GmDrillRow> finals = StaffReviewDueWords.Urgent(pool.Where(StaffReviewDueWords.IsFinal)).Select(r => Row(r, late: true)).ToList();
        List<GmDrillRow> late = OverdueFirst(pool, today).Select(r => Row(r, late: true)).ToList();
        List<GmDrillRow> soon = StaffReviewDueWords.Urgent(pool.Where(r => StaffReviewDueWords.IsSoon(r, today) && !StaffReviewDueWords.IsFinal(r))).Select(r => Row(r, late: false)).ToList();

        GmDrillRow Row(StaffReviewDueRowDto r, bool late) => new(r.UserId, r.Name, $"{r.ReviewName} · {DrillDue(r, today, term)}",
            late, StaffReviewDueWords.Route(r), "Open " + r.Name + "'s " + r.ReviewName.ToLowerInvariant());

        // Empty sections are left out, so a manager with nothing pending gets an empty list and
        // the drill shows its Empty text.
        List<GmDrillSection> sections = [];
        if (finals.Count > 0) sections.Add(new("rvFinal", StaffPeriodWords.Apply("Final probation reviews", term), StaffPeriodWords.Apply(FinalNote, term), finals));
        if (late.Count > 0) sections.Add(new("rvLate", "Staff reviews overdue", OverdueNote, late));
        if (soon.Count > 0) sections.Add(new("rvSoon", "Staff reviews due in 30 days", SoonNote, soon));
        return sections;
    }

    /// <summary>A staff row says what its review is called, but a probation review whose probation has ended reads as that: "Probation review · probation ended 2 days ago".</summary>
    public static string DrillDue(StaffReviewDueRowDto r, DateTime today, StaffPeriodTerm term = StaffPeriodTerm.Probation)
    {
        // Only a final probation review whose end date is already past gets the "ended" wording;
        // one ending today or later keeps its due word.
        if (StaffReviewDueWords.IsFinal(r) && r.ProbationEndsOn is { } ends && ends.Date < today.Date)
        {
            // Counted in whole dates, so an end on the 3rd read on the 5th gives 2 days ago
            // whatever the time of day.
            int late = (today.Date - ends.Date).Days;
            return StaffPeriodWords.Apply(late == 1 ? "probation ended 1 day ago" : $"probation ended {late:N0} days ago", term);
        }

        return Lower(r.DueWord);
    }

    /// <summary>
    /// Only the first letter is lowered, so the due word reads mid-sentence after the review name;
    /// an empty word is returned as is.
    /// </summary>
    private static string Lower(string word) => word.Length == 0 ? word : char.ToLowerInvariant(word[0]) + word[1..];

    /// <summary>One person's staff, in the office's own words.</summary>
    public static GmDrill Drill(GmReviewRow row, IReadOnlyList<StaffReviewDueRowDto> inScope, DateTime today, StaffPeriodTerm term = StaffPeriodTerm.Probation)
        => new(
            Key: "staff:" + row.Key,
            SupportManager: row.SupportManager,
            Sub: row.Team + " · " + StaffReviewDueWords.People(row.Staff),
            Sections: Sections(inScope.Where(r => KeyOf(r) == row.Key), today, term),
            EmptyNote: StaffPeriodWords.Apply("Every review is on time: nothing overdue, no final probation review next, nothing due in 30 days.", term),
            CaseloadLabel: PeopleReviews);

    // MARK: - Private

    private static List<StaffReviewDueRowDto> OverdueFirst(IEnumerable<StaffReviewDueRowDto> rows, DateTime today)
        => rows.Where(r => StaffReviewDueWords.IsOverdue(r, today))
            .OrderBy(r => StaffReviewDueWords.DaysToDue(r, today))
            .ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
}
