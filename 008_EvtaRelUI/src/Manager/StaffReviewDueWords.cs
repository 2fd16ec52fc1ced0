using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Core.StaffReviews;

namespace EvtaRel.UI.Manager;

/// <summary>The staff reviews due across the people you lead; the whole roster behind "Everyone".</summary>
public static class StaffReviewDueWords
{
    /// <summary>The Final state's word.</summary>
    public const string Final = "final";

    /// <summary>The Overdue filter's word.</summary>
    public const string Overdue = "late";

    /// <summary>The Due-soon filter's word.</summary>
    public const string Soon = "soon";

    /// <summary>The link text onward to the full roster.</summary>
    public const string Everyone = "Everyone ›";
    /// <summary>Whole days to the day the review is due; the same day is zero.</summary>
    public static int DaysToDue(StaffReviewDueRowDto r, DateTime today) => r.DueOn is DateTime due ? (due.Date - today.Date).Days : int.MaxValue;

    /// <summary>Whether the row is a final review.</summary>
    public static bool IsFinal(StaffReviewDueRowDto r) => r.State == Final;

    /// <summary>Past its due day.</summary>
    public static bool IsOverdue(StaffReviewDueRowDto r, DateTime today) => r.DueOn is not null && DaysToDue(r, today) < 0;

    /// <summary>Due today or within 30 days.</summary>
    public static bool IsSoon(StaffReviewDueRowDto r, DateTime today)
    {
        // A row with no due date gives int.MaxValue here, so it is never soon.
        var days = DaysToDue(r, today);
        // Both ends count: due today is 0 and due in exactly 30 days is still soon.
        return days >= 0 && days <= 30;
    }

    /// <summary>This row, under the card's chip filter: the empty chip is all of it; any other is that one kind or that one when.</summary>
    public static bool Matches(StaffReviewDueRowDto r, string? filter, DateTime today) => filter switch
    {
        Final => IsFinal(r),
        Overdue => IsOverdue(r, today),
        Soon => IsSoon(r, today),
        _ => true,
    };

    /// <summary>Due: final, overdue, or due soon. The roster behind it carries the rest.</summary>
    public static bool IsDue(StaffReviewDueRowDto r, DateTime today) => IsFinal(r) || IsOverdue(r, today) || IsSoon(r, today);

    /// <summary>The rows by rank, then by name.</summary>
    public static IReadOnlyList<StaffReviewDueRowDto> Urgent(IEnumerable<StaffReviewDueRowDto> rows) => rows.OrderBy(r => r.Rank).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>The chip's label; the final-review label is worded under the organisation's term.</summary>
    public static string Label(string? filter, StaffPeriodTerm term = StaffPeriodTerm.Probation) => filter switch
    {
        Final => StaffPeriodWords.Apply("Final probation reviews", term),
        Overdue => "Reviews overdue",
        Soon => "Due in 30 days",
        _ => "Staff reviews",
    };

    /// <summary>The page title for a chip filter.</summary>
    public static string Title(string? filter, StaffPeriodTerm term = StaffPeriodTerm.Probation) => filter switch
    {
        Soon => "Reviews due in 30 days",
        null or "" => "Staff reviews",
        _ => Label(filter, term),
    };

    /// <summary>The card's own count label above the number, so the tile reads "review due" or "reviews due" as it counts.</summary>
    public static string CardLabel(int n) => n == 1 ? "Staff review due" : "Staff reviews due";

    /// <summary>The page's subtitle: behind a filter, the people shown; otherwise the people you lead and how many are in probation, under the organisation's term.</summary>
    public static string Sub(int shown, int all, int inProbation, string? filter, StaffPeriodTerm term = StaffPeriodTerm.Probation) => !string.IsNullOrEmpty(filter)
        ? People(shown) + ", most urgent first"
        : StaffPeriodWords.Apply(People(all) + " in the teams you lead · " + inProbation.ToString("N0") + " in probation, ", term) + (term == StaffPeriodTerm.TrialPeriod ? "the 90 day review first" : "the final review first");

    /// <summary>Whether the row's probation word places it in the probation period.</summary>
    public static bool InPeriod(StaffReviewDueRowDto r)
    {
        // Normalising under the default term lets the match below hold whichever term the row's
        // word was written in.
        var word = StaffPeriodWords.Apply(r.ProbationWord ?? "", StaffPeriodTerm.Probation);
        // Only these three words count as in the period; a missing word becomes empty and never
        // matches.
        return word is "In probation" or "Extended" or "Ended, no decision";
    }

    /// <summary>The empty final-review chip's text, under the organisation's term.</summary>
    public static string NoFinal(StaffPeriodTerm term) => StaffPeriodWords.Apply("Nobody's final probation review is next.", term);

    /// <summary>"1 staff member", "12 staff members".</summary>
    public static string People(int n) => n == 1 ? "1 staff member" : n.ToString("N0") + " staff members";

    /// <summary>Which page the row's link goes to: its own review when it has one, the person's reviews tab until it does.</summary>
    public static string Route(StaffReviewDueRowDto r) => r.ReviewId is int id ? "/people/" + r.UserId + "/reviews/" + id + "?from=dashboard" : "/people/" + r.UserId + "?tab=hr";

    /// <summary>A bar width out of 20 for n of a total, at least 1 when there is any; zero otherwise.</summary>
    public static int Width(int n, int of) => n > 0 && of > 0 ? Math.Clamp((int)Math.Round((double)n / of * 20), 1, 20) : 0;
}
