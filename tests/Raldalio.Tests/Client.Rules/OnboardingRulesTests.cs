/*
 * Checks the onboarding rules for a resident's record: which sections can still be changed, when
 * the record can be published, and how a stored review state is read against today. A helper
 * builds records from three switches, and each theory walks a table of those switches to an
 * expected answer.
 */
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Client.Rules;

/// <summary>A resident's onboarding record: what may still change, when it may be published, when reviews fall due (job 24).</summary>
public class OnboardingRulesTests
{
    /// <summary>
    /// When "published" is false the publish status is the enum default. "consentTicked" ticks only
    /// the consent check, while "allTicked" ticks all seven publish checks, including consent.
    /// </summary>
    private static OnboardingRecordDto Record(bool published = false, bool consentTicked = false, bool allTicked = false) => new()
    {
        PublishStatus = published ? OnboardingPublishStatus.Published : default,
        PublishCheckConsentRecorded = consentTicked || allTicked,
        PublishCheckEntryRequirementsMet = allTicked,
        PublishCheckAboutPersonRecorded = allTicked,
        PublishCheckMedicationInstructionsAvailable = allTicked,
        PublishCheckCriticalAlertsClear = allTicked,
        PublishCheckRoutineRecorded = allTicked,
        PublishCheckStaffBriefed = allTicked,
    };

    /// <summary>
    /// A section stays open only for a user who can manage and only while the record is
    /// unpublished. Ticking a section's own check locks it, but ticking consent leaves Health open.
    /// Reviews stay open even after publishing, and Publish itself does not.
    /// </summary>
    [Theory]
    [InlineData(false, false, OnboardingRules.Consent, true, true)]
    [InlineData(false, true, OnboardingRules.Consent, true, false)]    // its own check ticked locks it
    [InlineData(false, true, OnboardingRules.Health, true, true)]
    [InlineData(true, false, OnboardingRules.Health, true, false)]     // published closes every section
    [InlineData(true, false, OnboardingRules.Reviews, true, true)]     // but reviews
    [InlineData(true, false, OnboardingRules.Publish, true, false)]
    [InlineData(false, false, OnboardingRules.Consent, false, false)]  // only a manager changes anything
    public void A_section_changes_only_while_open(bool published, bool consentTicked, string section, bool canManage, bool expected) =>
        Assert.Equal(expected, OnboardingRules.CanChange(Record(published, consentTicked), section, canManage));

    /// <summary>
    /// Publishing is allowed only when every check is ticked and the record is not already
    /// published. With all seven ticked but the record published, the answer is false.
    /// </summary>
    [Theory]
    [InlineData(false, true, true)]
    [InlineData(false, false, false)]
    [InlineData(true, true, false)]
    public void Publishing_needs_every_check_and_happens_once(bool published, bool allTicked, bool expected) =>
        Assert.Equal(expected, OnboardingRules.CanPublish(Record(published, allTicked: allTicked)));

    /// <summary>
    /// A NotDue review five days ahead stays NotDue, and one due today turns Due. A Completed
    /// review stays Completed even three days past its date.
    /// </summary>
    [Theory]
    [InlineData(OnboardingReviewStatus.NotDue, 5, OnboardingReviewStatus.NotDue)]
    [InlineData(OnboardingReviewStatus.NotDue, 0, OnboardingReviewStatus.Due)]
    [InlineData(OnboardingReviewStatus.Completed, -3, OnboardingReviewStatus.Completed)]
    public void A_review_falls_due_on_its_day(OnboardingReviewStatus stored, int daysUntilDue, OnboardingReviewStatus expected)
    {
        // The due date is "today" plus the row's day count, so 0 means the review falls due today.
        var today = new DateTime(2026, 3, 10);
        Assert.Equal(expected, OnboardingRules.ReviewState(stored, today.AddDays(daysUntilDue), today));
    }
}
