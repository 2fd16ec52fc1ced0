/*
 * One self-care row on an onboarding record, tied to an OnboardingSelfCareArea, with free text for
 * ability, support, preferences and consent, and risks or equipment.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

public class OnboardingSelfCareItem
{
    public int Id { get; set; }
    public int OnboardingRecordId { get; set; }
    public OnboardingSelfCareArea Area { get; set; }
    public string? CurrentAbility { get; set; }
    public string? SupportRequired { get; set; }
    public string? PreferencesConsent { get; set; }
    public string? RisksEquipment { get; set; }

    public virtual OnboardingRecord Record { get; set; } = null!;
}
