/*
 * Reports whether a submission is still pending, with its tenant, submission time, the applicant's
 * name, contact, birth date and address fields, and user type and role names.
 */
namespace Raldalio.Application.DTOs.InvitationCodes;

public record PendingActivationStatusDto(
    bool IsStillPending,
    string? TenantName,
    Guid TenantId,
    DateTime SubmittedAt,
    string FirstName,
    string LastName,
    string? Email,
    string? Phone,
    DateTime? DateOfBirth,
    string? AddressStreetNumber,
    string? AddressStreetName,
    string? AddressSuburb,
    string? AddressCity,
    string? AddressPostCode,
    string? UserTypeName,
    string? RoleName);
