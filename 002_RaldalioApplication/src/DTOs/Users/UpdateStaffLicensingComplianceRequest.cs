/*
 * Carries a staff member's driver licence, police check, passport or other identity document, and
 * immigration and visa fields as one flat payload, with free-text numbers and references kept
 * beside their dates.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Request DTO for updating a staff member's NZ licensing, credential and compliance fields.
/// </summary>
public class UpdateStaffLicensingComplianceRequest
{
    /// <summary>
    /// The only non-nullable field here, so a request that leaves it out still carries the enum's
    /// default value rather than null.
    /// </summary>
    public DriversLicenceType DriversLicenceType { get; set; }
    public string? DriversLicenceNumber { get; set; }
    public DateTime? DriversLicenceExpiry { get; set; }
    public PoliceCheckStatus? PoliceCheckStatus { get; set; }
    public string? PoliceCheckReference { get; set; }
    public DateTime? PoliceCheckDate { get; set; }
    public string? PassportNumber { get; set; }
    public IdentityDocumentType? IdentityDocumentType { get; set; }
    public string? BirthCertificateNumber { get; set; }
    public string? IdentityDocumentCountry { get; set; }
    public DateTime? IdentityDocumentIssued { get; set; }
    public DateTime? IdentityDocumentExpiry { get; set; }
    public ImmigrationStatus? ImmigrationStatus { get; set; }
    public DateTime? VisaExpiry { get; set; }
}
