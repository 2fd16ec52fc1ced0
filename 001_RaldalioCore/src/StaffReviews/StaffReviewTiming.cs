namespace Raldalio.Core.StaffReviews;

/// <summary>
/// The durations a staff member's review is timed by: the probation length in days and how many
/// days before its end the final review is due, for either a probation or a trial period.
/// </summary>
/// <remarks>
/// A fresh record starts at 90 and 14; <see cref="Default"/> is that. A trial period may run
/// <b>up to 90 days</b> (<see cref="StaffReviewSettingsRules.TrialMaxDays"/>), so for a trial the
/// probation length is capped at 90 by <see cref="Capped"/>.
/// </remarks>
public sealed record StaffReviewTiming(
    int ProbationDays,
    int FinalLeadDays,
    StaffPeriodTerm Term = StaffPeriodTerm.Probation)
{
    /// <summary>The durations a record starts with: 90 days of probation and a final review 14 days before it ends.</summary>
    public static StaffReviewTiming Default { get; } = new(90, 14);

    /// <summary>
    /// Caps the probation length at the trial maximum for a trial. The <see cref="Term"/> is left as given.
    /// </summary>
    public StaffReviewTiming Capped() => Term == StaffPeriodTerm.TrialPeriod && ProbationDays > StaffReviewSettingsRules.TrialMaxDays
        ? this with { ProbationDays = StaffReviewSettingsRules.TrialMaxDays }
        : this;
}
