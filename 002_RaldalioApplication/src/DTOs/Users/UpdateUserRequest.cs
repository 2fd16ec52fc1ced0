/*
 * Carries the body of a user update, with data-annotation attributes on the properties that limit
 * text length and check email, phone and the NHI number (via [Nhi]). Staff fields, client fields
 * and the assignment lists all sit on one flat object, so a single request can hold both kinds.
 * Most properties are nullable, so anything left out binds as null. What null means for the stored
 * record is left to the code that applies the request.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Validation;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Users;

public class UpdateUserRequest
{
    /// <summary>
    /// [Required] rejects an empty string by default, so the string.Empty initialiser does not
    /// satisfy it, and a request with no first name fails validation.
    /// </summary>
    [Required]
    [StringLength(100)]
    public string FirstName { get; set; } = string.Empty;

    [Required]
    [StringLength(100)]
    public string LastName { get; set; } = string.Empty;

    [StringLength(100)]
    public string? MiddleName { get; set; }

    [StringLength(100)]
    public string? PreferredName { get; set; }

    [StringLength(100)]
    public string? AlsoKnownAs { get; set; }

    public Title? Title { get; set; }
    public Gender? Gender { get; set; }

    [StringLength(100)]
    public string? OtherGender { get; set; }

    /// <summary>
    /// [EmailAddress] and [StringLength] both accept null, so these rules only run when a value is
    /// sent. The single Email sits alongside the Emails list below.
    /// </summary>
    [EmailAddress]
    [StringLength(255)]
    public string? Email { get; set; }

    public List<EmailAddressUpdateDto>? Emails { get; set; }

    public List<PhoneNumberUpdateDto>? PhoneNumbers { get; set; }

    /// <summary>
    /// [Phone] passes null. The 20-character cap counts formatting characters such as spaces and
    /// brackets.
    /// </summary>
    [Phone]
    [StringLength(20)]
    public string? MobilePhone { get; set; }

    [Phone]
    [StringLength(20)]
    public string? HomePhone { get; set; }

    [Phone]
    [StringLength(20)]
    public string? WorkPhone { get; set; }

    public int? RegionId { get; set; }
    public int? DistrictId { get; set; }
    public int? OfficeId { get; set; }
    public bool? IsCompany { get; set; }

    [StringLength(200)]
    public string? CompanyName { get; set; }

    /// <summary>
    /// Legacy activation flag. Ignored by PUT api/users/{id}. Activation changes only through the lifecycle endpoints.
    /// </summary>
    [Obsolete("Ignored by PUT api/users/{id}. Activation changes only through the lifecycle endpoints.")]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// The int is never null, so [Required] cannot fail here. An omitted RoleId binds as 0.
    /// </summary>
    [Required]
    public int RoleId { get; set; }

    // Staff-specific fields
    [StringLength(50)]
    public string? EmployeeId { get; set; }

    [StringLength(100)]
    public string? JobTitle { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public EmploymentType? EmploymentType { get; set; }
    public float? AvailableHours { get; set; }
    public float? GuaranteedHours { get; set; }
    /// <summary>
    /// Unlike the nullable flags, this bool cannot be left unset. Omitting it binds false.
    /// </summary>
    public bool GuaranteedHoursSent { get; set; }
    public PayBasis? PayBasis { get; set; }

    [StringLength(15)]
    public string? IRDNumber { get; set; }
    public RecruitmentSource? HiredFrom { get; set; }
    public ImmigrationStatus? ImmigrationStatus { get; set; }
    public DriversLicenceType? DriversLicenceType { get; set; }

    [StringLength(50)]
    public string? DriversLicenceNumber { get; set; }
    public DateTime? DriversLicenceExpiry { get; set; }
    public PoliceCheckStatus? PoliceCheckStatus { get; set; }

    [StringLength(50)]
    public string? PoliceCheckReference { get; set; }
    public DateTime? PoliceCheckDate { get; set; }

    [StringLength(50)]
    public string? PassportNumber { get; set; }
    public IdentityDocumentType? IdentityDocumentType { get; set; }

    [StringLength(50)]
    public string? BirthCertificateNumber { get; set; }

    /// <summary>
    /// [StringLength(3)] sets only a maximum, so one or two characters also pass.
    /// </summary>
    [StringLength(3)]
    public string? IdentityDocumentCountry { get; set; }
    public DateTime? IdentityDocumentIssued { get; set; }
    public DateTime? IdentityDocumentExpiry { get; set; }
    public DateTime? VisaExpiry { get; set; }
    public DateTime? HealthSafetyInductionDate { get; set; }

    [StringLength(10)]
    public string? TaxCode { get; set; }

    [StringLength(32)]
    public string? BankAccountNumber { get; set; }

    [StringLength(100)]
    public string? BankAccountName { get; set; }
    public KiwiSaverStatus? KiwiSaverStatus { get; set; }

    /// <summary>
    /// Both bounds of [Range] are inclusive and null passes. For example, 0 and 100 are accepted
    /// and 100.5 is rejected.
    /// </summary>
    [Range(0, 100)]
    public decimal? KiwiSaverContributionRate { get; set; }
    public bool? OnPhonePlan { get; set; }

    // Client-specific fields
    [Nhi]
    public string? NHINumber { get; set; }

    [StringLength(50)]
    public string? SWNNumber { get; set; }

    [StringLength(100)]
    public string? ExternalReference { get; set; }
    public PreferredCommunicationType? PreferredCommunication { get; set; }
    public bool? CannotReceiveCalls { get; set; }
    public bool? IsNonVerbal { get; set; }
    public bool? RequiresInterpreter { get; set; }
    public bool? ContactViaPrimaryContactOnly { get; set; }

    [StringLength(20)]
    public string? MailMerges { get; set; }
    public DateTime? DateOfBirth { get; set; }

    // Emergency contact details
    [StringLength(100)]
    public string? EmergencyContactName { get; set; }

    [Phone]
    [StringLength(20)]
    public string? EmergencyContactPhone { get; set; }

    [StringLength(50)]
    public string? EmergencyContactRelationship { get; set; }

    // Language assignments
    public List<int>? LanguageIds { get; set; }
    public List<UserLanguageInput>? LanguageDetails { get; set; }

    // Ethnicity assignments
    public List<int>? EthnicityIds { get; set; }

    // Disability assignments
    public int? PrimaryDisabilityId { get; set; }
    /// <summary>
    /// DisabilityIds and DisabilityComments pair up by position. For example, DisabilityComments[1]
    /// is the note for DisabilityIds[1].
    /// </summary>
    public List<int>? DisabilityIds { get; set; }
    /// <summary>The note on each disability, in the order of DisabilityIds.</summary>
    public List<string>? DisabilityComments { get; set; }

    // Health condition assignments
    public List<int>? ConditionIds { get; set; }

    // Mental health assignments
    public List<int>? MentalHealthIds { get; set; }

    // Allergy assignments
    public List<ClientAllergyInput>? Allergies { get; set; }
    /// <summary>
    /// This flag is separate from the Allergies list, so an empty or null list alone does not say
    /// whether none are known.
    /// </summary>
    public bool? AllergiesNoneKnown { get; set; }

    // Mobility flags (clients)
    public bool? HasTotalMobilityCard { get; set; }
}

/// <summary>
/// Describes one language entry for LanguageDetails. LanguageId is a plain int and binds as 0 when
/// omitted, while the proficiency and certification values may be left null.
/// </summary>
public class UserLanguageInput
{
    public int LanguageId { get; set; }
    public ProficiencyLevel? ProficiencyLevel { get; set; }
    public bool? IsInterpreterCertified { get; set; }
}
