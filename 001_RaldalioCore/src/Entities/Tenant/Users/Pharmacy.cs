using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// A pharmacy person: the dispensers, section
/// heads and leaders who work tasks and hold the pharmacy access switches.
/// The pharmacy they belong to is PharmacyOrganizationId.
/// </summary>
public class Pharmacy : User
{
    public Pharmacy()
    {
        UserType = UserType.Pharmacy;
    }

    /// <summary>Null only for someone recorded before they are placed; every such row is surfaced as an orphan.</summary>
    public int? PharmacyOrganizationId { get; set; }

    public virtual Entities.Tenant.Pharmacies.PharmacyOrganization? PharmacyOrganization { get; set; }

    /// <summary>Section Head and Leader are administrative roles, not workload buckets.</summary>
    public PharmacyStaffRole StaffRole { get; set; }

    /// <summary>Displayed, and sits beside Position like the agency's record number does.</summary>
    public string? RegistrationNumber { get; set; }
}
