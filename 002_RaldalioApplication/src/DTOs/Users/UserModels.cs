using Raldalio.Core.Enums;
using Raldalio.Core.Offline.Copy;
using System.Linq;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Full read model of a person; the sub-detail objects left null are the ones that do not apply to
/// this user type.
/// </summary>
public class UserDetailDto
{
    public int Id { get; set; }
    public Guid? UserAccountId { get; set; }
    public UserType UserType { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string? MiddleName { get; set; }
    public string LastName { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;

    // Preferred name and Also known as
    public string? PreferredName { get; set; }
    public string? AlsoKnownAs { get; set; }
    public bool IsCompany { get; set; }
    public Title? Title { get; set; }
    public Gender? Gender { get; set; }
    public string? OtherGender { get; set; }
    public DateTime? DateOfBirth { get; set; }
    /// <summary>
    /// Email is never null here but may be empty; the Emails list holds every address with type and
    /// primary flag.
    /// </summary>
    public string Email { get; set; } = string.Empty;
    public List<EmailAddressDto> Emails { get; set; } = [];
    public List<PhoneNumberDto> PhoneNumbers { get; set; } = [];
    public string? PrimaryPhone { get; set; }
    public PreferredCommunicationType? PreferredCommunication { get; set; }
    public bool CannotReceiveCalls { get; set; }
    public bool IsNonVerbal { get; set; }
    public bool RequiresInterpreter { get; set; }
    public bool ContactViaPrimaryContactOnly { get; set; }
    public string? MailMerges { get; set; }

    // Emergency contact details (top-level fields, matching language structure)
    public string? EmergencyContactName { get; set; }
    public string? EmergencyContactPhone { get; set; }
    public string? EmergencyContactRelationship { get; set; }

    /// <summary>
    /// LanguageIds feed the edit form and Languages gives the matching display names; the same
    /// pairing is used for ethnicity.
    /// </summary>
    public List<int> LanguageIds { get; set; } = [];  // For form editing
    public List<string> Languages { get; set; } = [];  // Display names
    public List<UserLanguageDto> LanguageDetails { get; set; } = [];

    // Ethnicity
    public List<int> EthnicityIds { get; set; } = [];  // For form editing
    public List<string> Ethnicities { get; set; } = [];  // Display names

    public List<UserTeamDto> Teams { get; set; } = [];

    // Operational structure
    public int? RegionId { get; set; }
    public string? RegionName { get; set; }
    public int? DistrictId { get; set; }
    public string? DistrictName { get; set; }
    public int? OfficeId { get; set; }
    public string? OfficeName { get; set; }
    public int? PreviousPrimaryTeamId { get; set; }
    public int? SupervisorId { get; set; }
    public string? SupervisorName { get; set; }
    public string? SupervisorPhone { get; set; }
    public string? SupervisorEmail { get; set; }
    public string? SupervisorRole { get; set; }
    public bool SupervisorOpens { get; set; }

    /// <summary>
    /// NeverOffline marks identity and payroll values that must not be kept in an offline copy; any
    /// new sensitive field needs the same attribute.
    /// </summary>
    [NeverOffline] public string? IRDNumber { get; set; }
    [NeverOffline] public ImmigrationStatus? ImmigrationStatus { get; set; }

    // Common fields
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;

    // Staff-specific details
    public StaffDetailsDto? StaffDetails { get; set; }

    // ServiceClient-specific details
    public ServiceClientDetailsDto? ServiceClientDetails { get; set; }

    // Client-specific details
    public ClientDetailsDto? ClientDetails { get; set; }

    // Contractor-specific details
    public ContractorDetailsDto? ContractorDetails { get; set; }

    // ContactPerson-specific details
    public ContactPersonDetailsDto? ContactPersonDetails { get; set; }

    // Contacts (for client users only)
    public List<ContactDto> Contacts { get; set; } = [];

    /// <summary>
    /// The channel messages to this client are routed to — mobile phone unless the client has
    /// opted out of contact, in which case the primary contact's details. Only populated where
    /// the caller asked for mobile identity (ClientIdentityMode.Mobile / LiteMobile, and only
    /// for the client themselves or staff). Null means the client's own mobile on record, or
    /// nothing is on record at all — see <see cref="IsContactRerouted"/>.
    /// </summary>
    public string? EffectivePhone { get; set; }
    public string? EffectiveEmail { get; set; }

    /// <summary>"Contact" or "Support person" — whose details <see cref="EffectivePhone"/> / <see cref="EffectiveEmail"/> came from. Null when no reroute happened.</summary>
    public string? EffectiveContactLabel { get; set; }
    public string? EffectiveContactName { get; set; }
    /// <summary>True when <see cref="EffectivePhone"/> / <see cref="EffectiveEmail"/> are the primary contact's rather than this client's own — also covers the case where the client has no mobile on record and the support person's is used instead. When true with both Effective fields null, nothing usable is on record.</summary>
    public bool IsContactRerouted { get; set; }
    /// <summary>
    /// ContactWithheld and DateOfBirthWithheld flag details left out for this caller, so an empty
    /// value is not read as nothing on record.
    /// </summary>
    public bool ContactWithheld { get; set; }
    public bool DateOfBirthWithheld { get; set; }
    public bool IsActive { get; set; }
    public bool IsTestUser { get; set; }
    public UserStatus Status { get; set; }
    public DateTime? TerminatedAt { get; set; }
    public string? TerminationReason { get; set; }
    public DateTime? TerminationDate { get; set; }
    public DateTime? StartDate { get; set; }
    /// <summary>
    /// Set by the server from role permissions; a client cannot grant itself edit rights by sending
    /// it back.
    /// </summary>
    public bool CanEdit { get; set; }  // Calculated based on role permissions
    // Company fields (for contractor users)
    public string? CompanyName { get; set; }

    public DateTime CreatedAt { get; set; }

    /// <summary>The name as shown: the company for a company, else the preferred first name
    /// where set and the last name.</summary>
    public string ShownName() =>
        Raldalio.Core.People.PersonNames.Of(FirstName, LastName, PreferredName, null, IsCompany, CompanyName);
}

public class ContactDto
{
    /// <summary>
    /// This is the Contact table's Id, not the ClientContact link row, so it is not the key for the
    /// link.
    /// </summary>
    public int Id { get; set; }  // Contact table ID (not ClientContact)
    public string? Name { get; set; }
    public RelationshipType Relationship { get; set; }
    public string? RelationshipOther { get; set; }
    public string? Email { get; set; }
    public string? MobilePhone { get; set; }
    public string? WorkPhone { get; set; }
    public string? HomePhone { get; set; }
    public bool HasDecisionMakingAuthority { get; set; }
    public bool IsEmergencyContact { get; set; }
    public bool IsPrimaryContact { get; set; }
    public bool IsSelf { get; set; }  // True when the contact IS the client (relationship = Self,
                                      // or the contact's linked user account is the same User).
                                      // Widget renders such rows as "Client (Self)" instead of "Self".
    public string? Notes { get; set; }
    public string? MailMerges { get; set; }
    /// <summary>
    /// Unspecified gives null so the widget shows nothing rather than a placeholder; any other
    /// value is formatted with RelationshipOther, which matters for a free-text relationship.
    /// </summary>
    public string? RelationshipDisplay => Relationship == RelationshipType.Unspecified ? null
        : Relationship.Display(RelationshipOther);
}

public class UserLanguageDto
{
    public int LanguageId { get; set; }
    public string Name { get; set; } = string.Empty;
    public ProficiencyLevel ProficiencyLevel { get; set; }
    public bool IsInterpreterCertified { get; set; }
}

// ---------------------------------------------------------------------------
// Client alerts / safety plan (App_UserAlerts)
// ---------------------------------------------------------------------------

public record UserAlertDto(
    int Id,
    AlertType AlertType,
    string Note,
    bool IsActive,
    int DisplayOrder,
    DateTime? ExpiresAt,
    string? PlanLabel = null,
    string? PlanSteps = null,
    string? StaffDirective = null)
{
    /// <summary>
    /// Bullet steps of the plan, the plan text being newline-separated. Doubles as the "is this a
    /// plan or a plain alert" test — an alert with no steps renders the way alerts always have.
    /// </summary>
    public IReadOnlyList<string> PlanStepLines =>
        (PlanSteps ?? string.Empty)
        .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(line => line.TrimStart('-', '•', '*', ' '))
        .Where(line => line.Length > 0)
        .ToList();

    /// <summary>True when the alert carries a structured plan rather than free text alone.</summary>
    public bool HasPlan => PlanStepLines.Count > 0;

    /// <summary>True when a do-this line for staff ("trigger: co-work…") is set.</summary>
    public bool HasDirective => StaffDirective?.Length > 0;

    /// <summary>
    /// An alert with no ExpiresAt never expires. The check compares against DateTime.UtcNow, so
    /// ExpiresAt must be stored in UTC or it will expire hours early or late.
    /// </summary>
    public bool IsExpired => ExpiresAt.HasValue && ExpiresAt.Value < DateTime.UtcNow;
    /// <summary>
    /// An active alert stops showing once it expires, with no change to stored data; IsActive alone
    /// is not enough for display.
    /// </summary>
    public bool ShouldDisplay => IsActive && !IsExpired;

    /// <summary>
    /// An AlertType value not listed here shows as "Unknown", so a new enum member needs an entry.
    /// </summary>
    public string AlertTypeName => AlertType switch
    {
        AlertType.Medical => "Medical",
        AlertType.Behavioural => "Behavioral",
        AlertType.ContactRestriction => "Contact Restriction",
        AlertType.Safety => "Safety",
        AlertType.Deescalation => "De-escalation",
        AlertType.Other => "Other",
        _ => "Unknown"
    };
}

/// <summary>
/// Result of checking a user code; Suggestion holds an alternative code, and it is empty unless one
/// was worked out.
/// </summary>
public class UserCodeAvailability
{
    public string Code { get; set; } = string.Empty;
    public bool IsInUse { get; set; }
    public string Suggestion { get; set; } = string.Empty;
}

public class PhoneNumberDto
{
    public int Id { get; set; }
    public string Number { get; set; } = string.Empty;
    public PhoneNumberType Type { get; set; }
    public bool IsPrimary { get; set; }
    public string? Label { get; set; }
    public int DisplayOrder { get; set; }
}

public class EmailAddressDto
{
    public int Id { get; set; }
    public string Email { get; set; } = string.Empty;
    public EmailAddressType Type { get; set; }
    public bool IsPrimary { get; set; }
    public string? Label { get; set; }
    public int DisplayOrder { get; set; }
}

public class StaffDetailsDto
{
    public string? EmployeeId { get; set; }
    public string? WorkEmail { get; set; }
    public string? JobTitle { get; set; }
    public EmploymentType? EmploymentType { get; set; }
    /// <summary>
    /// Contracted hours at this provider, distinct from the guaranteed floor.
    /// </summary>
    public float? AvailableHours { get; set; }
    public float? GuaranteedHours { get; set; }
    /// <summary>How GuaranteedHours is counted for compliance - per week or per fortnight. Null where nothing is guaranteed.</summary>
    public PayBasis? PayBasis { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }

    // Compliance

    public RecruitmentSource? HiredFrom { get; set; }

    // identity

    public DriversLicenceType DriversLicenceType { get; set; }
    /// <summary>
    /// The licence type is not nullable while its number and expiry are, so a missing type binds as
    /// the enum's default value.
    /// </summary>
    [NeverOffline] public string? DriversLicenceNumber { get; set; }
    public DateTime? DriversLicenceExpiry { get; set; }
    public PoliceCheckStatus? PoliceCheckStatus { get; set; }
    [NeverOffline] public string? PoliceCheckReference { get; set; }
    public DateTime? PoliceCheckDate { get; set; }
    public DateTime? PoliceCheckExpiry { get; set; }

    [NeverOffline] public string? PassportNumber { get; set; }
    public IdentityDocumentType? IdentityDocumentType { get; set; }
    [NeverOffline] public string? BirthCertificateNumber { get; set; }
    public string? IdentityDocumentCountry { get; set; }
    public DateTime? IdentityDocumentIssued { get; set; }
    public DateTime? IdentityDocumentExpiry { get; set; }

    [NeverOffline] public ImmigrationStatus? ImmigrationStatus { get; set; }
    [NeverOffline] public DateTime? VisaExpiry { get; set; }
    public DateTime? HealthSafetyInductionDate { get; set; }

    [NeverOffline] public string? TaxCode { get; set; }
    [NeverOffline] public string? BankAccountNumber { get; set; }
    [NeverOffline] public string? BankAccountName { get; set; }
    [NeverOffline] public KiwiSaverStatus? KiwiSaverStatus { get; set; }
    [NeverOffline] public decimal? KiwiSaverContributionRate { get; set; }
    /// <summary>
    /// The default is 3 when nothing sets it. Example: a police check done on 1 March with 3 years
    /// would fall due three years later, though the expiry itself is kept in PoliceCheckExpiry.
    /// </summary>
    public int PoliceCheckYears { get; set; } = 3;
    /// <summary>
    /// Informational 4-week worked average — not a contractual commitment.
    /// </summary>
    public float? FourWeekAverage { get; set; }
    public bool? OnPhonePlan { get; set; }
}
