/*
 * A kind of certification staff can hold. It says whether the kind is required, whether and how
 * often it must be renewed, and how early expiry warnings begin. StaffCertification rows point to
 * it.
 */
using System;
using System.Collections.Generic;

namespace Raldalio.Core.Entities.Tenant.Certifications;

public class CertificationType
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }  // e.g., "Clinical", "Safety", "Governance"
    public string? Module { get; set; }    // e.g., "hands-module", "shifts-module"

    public bool IsRequired { get; set; } = false;
    /// <summary>
    /// StaffCertification.IsNearingExpiry reads this. With the default 30, a certificate that
    /// expires within the next 30 days counts as nearing expiry.
    /// </summary>
    public int ExpiryWarningDays { get; set; } = 30;
    public bool RequiresRenewal { get; set; } = false;
    /// <summary>
    /// Nullable, so a kind can have no interval.
    /// </summary>
    public int? RenewalIntervalMonths { get; set; }

    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }

    // Navigation properties
    public virtual ICollection<StaffCertification> StaffCertifications { get; set; } = new List<StaffCertification>();
}
