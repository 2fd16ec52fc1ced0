/*
 * One certification held by one staff member, with its number, dates, issuer and status. It has
 * two flags that compare only the date parts of ExpiryDate with today's UTC date.
 */
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;
using System;

namespace Raldalio.Core.Entities.Tenant.Certifications;

public class StaffCertification
{
    public int Id { get; set; }

    public int StaffId { get; set; }
    public virtual Staff? Staff { get; set; }

    public int CertificationTypeId { get; set; }
    public virtual CertificationType? CertificationType { get; set; }

    public string? CertificationNumber { get; set; }
    public DateTime? IssuedDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string? IssuingAuthority { get; set; }

    public CertificationStatus Status { get; set; }

    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }

    // Computed properties
    public bool IsExpired => ExpiryDate.HasValue && ExpiryDate.Value.Date < DateTime.UtcNow.Date;
    /// <summary>
    /// Returns false when the CertificationType is not loaded or there is no expiry date. With 30
    /// warning days, an expiry 20 days away gives true. An expiry today also gives true, because
    /// IsExpired needs a date before today. An expiry yesterday gives false, because IsExpired is
    /// then true.
    /// </summary>
    public bool IsNearingExpiry => ExpiryDate.HasValue &&
        CertificationType != null &&
        ExpiryDate.Value.Date <= DateTime.UtcNow.AddDays(CertificationType.ExpiryWarningDays).Date &&
        !IsExpired;
}
