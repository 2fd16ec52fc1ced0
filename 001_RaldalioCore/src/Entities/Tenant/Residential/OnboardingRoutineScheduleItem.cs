/*
 * One routine-schedule row on an onboarding record; TimeOfDay is free text, not a time value,
 * alongside text for what happens, the support needed and preferences.
 */
namespace Raldalio.Core.Entities.Tenant.Residential;

public class OnboardingRoutineScheduleItem
{
    public int    Id                 { get; set; }
    public int    OnboardingRecordId { get; set; }
    public string? TimeOfDay          { get; set; }
    public string? WhatCurrentlyHappens { get; set; }
    public string? WhatPersonDoes       { get; set; }
    public string? SupportRequired      { get; set; }
    public string? PreferencesRisks     { get; set; }

    public virtual OnboardingRecord Record { get; set; } = null!;
}
