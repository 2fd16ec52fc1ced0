using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.StaffReviews;

/// <summary>
/// The rules the staff review settings apply before any review date is computed - held here so
/// every organisation gets the same values.
/// </summary>
public static class StaffReviewSettingsRules
{
    /// <summary>
    /// Ascending order; ProbationDayChoicesFor filters this list in place order, and ProbationLabel
    /// has its own wording only for these three values.
    /// </summary>
    public static IReadOnlyList<int> ProbationDayChoices { get; } = [90, 120, 180];

    /// <summary>
    /// All multiples of 7, so LeadLabel always writes these in weeks: 21 becomes "3 weeks before it
    /// ends".
    /// </summary>
    public static IReadOnlyList<int> FinalLeadDayChoices { get; } = [7, 14, 21, 28];

    /// <summary>
    /// The probation-length choices for a review term. A <see cref="StaffPeriodTerm.TrialPeriod"/>
    /// is offered only the choices no greater than <see cref="TrialMaxDays"/>.
    /// </summary>
    public static IReadOnlyList<int> ProbationDayChoicesFor(StaffPeriodTerm term) => term == StaffPeriodTerm.TrialPeriod
        ? ProbationDayChoices.Where(d => d <= TrialMaxDays).ToList()
        : ProbationDayChoices;

    /// <summary>
    /// The longest a trial review may span, in days.
    /// </summary>
    public const int TrialMaxDays = 90;

    /// <summary>
    /// The competency sets a review may follow, each with its key and its display name.
    /// </summary>
    public static IReadOnlyList<(string Key, string Name)> Sets { get; } =
    [
        ("residential", "Residential Support Worker"),
        ("community", "Community Support Worker")
    ];

    /// <summary>A competency set's display name, or null when the key is not one we know.</summary>
    public static string SetName(string key) => Sets.FirstOrDefault(s => s.Key == key).Name;

    /// <summary>True when <paramref name="key"/> is a competency set we know.</summary>
    public static bool IsSet(string key) => key is not null && Sets.Any(s => s.Key == key);

    /// <summary>A probation length the way the page writes it ("90 days (about 3 months)").</summary>
    public static string ProbationLabel(int days) => days switch
    {
        90 => "90 days (about 3 months)",
        120 => "120 days (about 4 months)",
        180 => "180 days (about 6 months)",
        _ => $"{days} days"
    };

    /// <summary>The final-review lead in the way the page writes it ("14 days before it ends", "1 week…").</summary>
    public static string LeadLabel(int days) => days % 7 == 0
        ? days == 7 ? "1 week before it ends" : $"{days / 7} weeks before it ends"
        : $"{days} days before it ends";

    /// <summary>
    /// Why the settings cannot be saved, written the way the page puts it, or null when they can. A
    /// probation length must be one of the choices, and so must the final-review lead.
    /// For a <see cref="StaffPeriodTerm.TrialPeriod"/> the probation length is also held to
    /// <see cref="TrialMaxDays"/>.
    /// </summary>
    public static string? Refusal(int probationDays, int finalLeadDays, IEnumerable<string> setKeys,
        StaffPeriodTerm term = StaffPeriodTerm.Probation)
    {
        // Each check returns at once, so only the first failing rule is reported; the order
        // decides which refusal is shown when several apply.
        if (!ProbationDayChoices.Contains(probationDays)) return "That probation length is not one of the choices.";
        // All shown choices are at least 90, so for a trial only 90 passes both this and the line
        // above, as ProbationDayChoicesFor offers.
        if (term == StaffPeriodTerm.TrialPeriod && probationDays > TrialMaxDays)
            return "A trial period is at most 90 days.";
        if (!FinalLeadDayChoices.Contains(finalLeadDays)) return "That is not one of the choices for when the final probation review is due.";
        // A null key is passed over here rather than refused, while an unknown non-null key
        // refuses the whole set; an empty list passes.
        if (setKeys.Any(k => k is not null && !IsSet(k))) return "One of the competency sets is not one Raldalio knows.";
        return null;
    }
}
