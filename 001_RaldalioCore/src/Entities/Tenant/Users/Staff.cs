using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Entities.Tenant.Certifications;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

public class Staff : User
{
    public Staff()
    {
        // Set here, so a new staff row already carries the right UserType discriminator.
        UserType = UserType.Staff;
    }

    [MaxLength(20)]
    public string? EmployeeId { get; set; }

    [MaxLength(200)]
    public string? WorkEmail { get; set; }

    [MaxLength(200)]
    public string? JobTitle { get; set; }

    public EmploymentType? EmploymentType { get; set; }

    /// <summary>
    /// How the worker is paid for the reporting side (time sheets and
    /// CMAs): by the hour as rostered, or a fixed per-shift amount
    /// whatever the roster says.
    /// </summary>
    public PayBasis PayBasis { get; set; } = PayBasis.VariedHours;

    /// <summary>
    /// The three hours fields are floats and may be null, meaning not recorded.
    /// </summary>
    public float? AvailableHours { get; set; }

    public float? GuaranteedHours { get; set; }

    public float? FourWeekAverage { get; set; }

    /// <summary>
    /// Where this person came from when they were recruited.
    /// </summary>
    public RecruitmentSource? HiredFrom { get; set; }

    public DriversLicenceType DriversLicenceType { get; set; }

    [MaxLength(20)]
    public string? DriversLicenceNumber { get; set; }

    /// <summary>
    /// A searchable form of the licence number, kept next to the raw value like the other Index
    /// columns.
    /// </summary>
    [MaxLength(200)]
    public string? DriversLicenceNumberIndex { get; set; }

    public DateTime? DriversLicenceExpiry { get; set; }

    [MaxLength(20)]
    public string? PassportNumber { get; set; }

    [MaxLength(200)]
    public string? PassportNumberIndex { get; set; }

    public IdentityDocumentType? IdentityDocumentType { get; set; }

    /// <summary>
    /// Birth certificate number when the person holds one in place of
    /// a passport, which is the difference between this and the
    /// passport number field above it.
    /// </summary>
    [MaxLength(32)]
    public string? BirthCertificateNumber { get; set; }

    [MaxLength(200)]
    public string? BirthCertificateNumberIndex { get; set; }

    [MaxLength(100)]
    public string? IdentityDocumentCountry { get; set; }

    public DateTime? IdentityDocumentIssued { get; set; }

    public DateTime? IdentityDocumentExpiry { get; set; }

    public DateTime? VisaExpiry { get; set; }

    public DateTime? HealthSafetyInductionDate { get; set; }

    [MaxLength(20)]
    public string? TaxCode { get; set; }

    [MaxLength(20)]
    public string? BankAccountNumber { get; set; }

    [MaxLength(200)]
    public string? BankAccountNumberIndex { get; set; }

    [MaxLength(200)]
    public string? BankAccountName { get; set; }

    public KiwiSaverStatus? KiwiSaverStatus { get; set; }

    /// <summary>
    /// Nullable decimal. Null means no rate is recorded.
    /// </summary>
    public decimal? KiwiSaverContributionRate { get; set; }

    public bool? OnPhonePlan { get; set; }

    public virtual ICollection<StaffCertification> Certifications { get; set; } = new List<StaffCertification>();
}
