/*
 * Records one transition observation on an onboarding record: an area, an optional date, what was
 * learned and the action taken.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

public class OnboardingTransitionObservation
{
    public int Id { get; set; }
    public int OnboardingRecordId { get; set; }
    public DateTime? ObservationDate { get; set; }
    public OnboardingObservationArea Area { get; set; }
    public string? WhatWasLearned { get; set; }
    public string? ActionTaken { get; set; }

    public virtual OnboardingRecord Record { get; set; } = null!;
}
