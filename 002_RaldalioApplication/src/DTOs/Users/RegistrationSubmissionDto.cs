using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// A registration submission prepared for the staff Pending Registrations management page.
/// </summary>
public record RegistrationSubmissionDto(
    int Id,
    DateTime SubmittedAt,
    string FirstName,
    string LastName,
    string PreferredName,
    string Phone,
    DateTime? DateOfBirth,
    Gender? Gender,
    PreferredCommunicationType? PreferredCommunication,
    string AddressStreetNumber,
    string AddressStreetName,
    string AddressLine2,
    string AddressSuburb,
    string AddressCity,
    string AddressPostCode,
    List<int> LanguageIds,
    List<string> LanguageNames,
    string NhiNumber,
    string BusinessName,
    string IrdNumber);
