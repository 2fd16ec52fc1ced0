/*
 * Checks OnboardingRules for the safety section. Building the save request for another part of the
 * record must still carry the safety values across. The safety cards may change only while the
 * critical-alerts check is unticked and the record is unpublished.
 */
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.UI.Profile;

/// <summary>The onboarding safety section saves with the record (job 24).</summary>
public class OnboardingSafetyTests
{
    [Fact]
    public void Saving_another_part_of_the_record_keeps_the_safety_section()
    {
        var record = new OnboardingRecordDto { Safety = { DistressSigns = "Paces the hall", PeepActive = YesNoUnknown.Yes } };
        // The request is built for the entry part with its tick set to true. The entry publish
        // check follows that value, and the safety values must pass through unchanged.
        var request = OnboardingRules.RecordRequest(record, "entry", true);
        Assert.True(request.PublishCheckEntryRequirementsMet);
        Assert.Equal("Paces the hall", request.Safety.DistressSigns);
        Assert.Equal(YesNoUnknown.Yes, request.Safety.PeepActive);
    }

    /// <summary>
    /// Either the ticked critical-alerts check or a published status is enough on its own to lock
    /// the cards.
    /// </summary>
    [Theory]
    [InlineData(false, false, true)]
    [InlineData(true, false, false)]   // the critical-alerts check locks the safety cards
    [InlineData(false, true, false)]   // and so does publishing
    public void The_safety_cards_change_only_while_open(bool alertsTicked, bool published, bool expected)
    {
        // An unpublished record uses the enum's default status.
        var record = new OnboardingRecordDto
        {
            PublishCheckCriticalAlertsClear = alertsTicked,
            PublishStatus = published ? OnboardingPublishStatus.Published : default,
        };
        Assert.Equal(expected, OnboardingRules.CanChange(record, OnboardingRules.Safety, true));
    }
}
