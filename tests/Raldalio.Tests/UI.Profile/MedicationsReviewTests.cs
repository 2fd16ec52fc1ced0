/*
 * Checks the MedicationChartRules helpers used on the Medications tab. They cover the review text
 * added after a dosage, which review outcomes ask for a reason field, and the default date of the
 * next review.
 */
using Raldalio.Application.DTOs.Medications;
using Raldalio.Client.Profile;
using Raldalio.Core.Medications;

namespace Raldalio.Tests.UI.Profile;

/// <summary>A medicine's review on the profile's Medications tab (job 23).</summary>
public class MedicationsReviewTests
{
    /// <summary>
    /// A fixed today keeps the expected texts independent of the clock.
    /// </summary>
    private static readonly DateTime Today = new(2026, 3, 10);

    /// <summary>
    /// One day before today reads as overdue since that day, and five days after reads as due on
    /// that day. Both follow the dosage after a middle dot.
    /// </summary>
    [Theory]
    [InlineData(-1, " · review overdue since 9 Mar 2026")]
    [InlineData(5, " · review due 15 Mar 2026")]
    public void The_review_sheet_says_when_the_review_is_overdue(int days, string expected)
    {
        var m = new ChartMedicineDto { Dosage = "500 mg", IsActive = true, NextReviewOn = Today.AddDays(days) };
        Assert.Equal("500 mg" + expected, MedicationChartRules.ReviewMeta(m, Today));
    }

    /// <summary>
    /// Stop and RePrescribed each get a field with its own label. Continue gets no field, so the
    /// label read through it is null.
    /// </summary>
    [Theory]
    [InlineData(ReviewOutcome.Stop, "Why it stops")]
    [InlineData(ReviewOutcome.RePrescribed, "What changes")]
    [InlineData(ReviewOutcome.Continue, null)]
    public void Only_a_stop_or_a_change_asks_for_its_reasoning(ReviewOutcome outcome, string? label) =>
        Assert.Equal(label, MedicationChartRules.WhatField(outcome)?.Label);

    /// <summary>
    /// The default is three calendar months on. The 15 hours added to today do not show, so the
    /// time of day is dropped.
    /// </summary>
    [Fact]
    public void The_next_review_defaults_to_three_months_on() =>
        Assert.Equal(new DateTime(2026, 6, 10), MedicationChartRules.DefaultNextReview(Today.AddHours(15)));
}
