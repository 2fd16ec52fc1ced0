using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json.Serialization;
using Raldalio.Core.Enums;
using Raldalio.Core.Entities.Tenant.Authorization;
using Raldalio.Core.Entities.Tenant.Clients;
using Raldalio.Core.People;
using Raldalio.Core.Entities.Tenant.Health;
using Raldalio.Core.Entities.Tenant.Lookups;
using Raldalio.Core.Entities.Tenant.Services;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Every concrete subtype has to be listed here with its discriminator. A subtype left off fails
/// polymorphic JSON serialization through User.
/// </summary>
[JsonDerivedType(typeof(Staff), "staff")]
[JsonDerivedType(typeof(ServiceClient), "serviceClient")]
[JsonDerivedType(typeof(Client), "client")]
[JsonDerivedType(typeof(global::Raldalio.Core.Entities.Tenant.Users.Contractor), "contractor")]
[JsonDerivedType(typeof(ContactPerson), "contactPerson")]
[JsonDerivedType(typeof(global::Raldalio.Core.Entities.Tenant.Users.Pharmacy), "pharmacy")]
public abstract class User
{
    public int Id { get; set; }
    
    public Guid? UserAccountId { get; set; }
    
    /// <summary>
    /// Set by each subtype's constructor, so it agrees with the JSON discriminator.
    /// </summary>
    public UserType UserType { get; set; }

    [Required]
    [MaxLength(100)]
    public string FirstName { get; set; } = string.Empty;

    [Required]
    [MaxLength(100)]
    public string LastName { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? MiddleName { get; set; }

    [MaxLength(100)]
    public string? PreferredName { get; set; }

    /// <summary>
    /// A surname in use instead of the one filed. Null means the surname
    /// on file is the one in use.
    /// </summary>
    [MaxLength(100)]
    public string? PreferredLastName { get; set; }

    /// <summary>
    /// All names by which this person is known, including combinations
    /// (e.g. married name), used for searches.
    /// </summary>
    [MaxLength(100)]
    public string? AlsoKnownAs { get; set; }

    /// <summary>
    /// Profile image URL or file path
    /// </summary>
    [MaxLength(500)]
    public string? ProfileImageUrl { get; set; }

    public Title? Title { get; set; }

    public Gender? Gender { get; set; }

    [MaxLength(200)]
    public string? OtherGender { get; set; }

    public DateTime? DateOfBirth { get; set; }

    /// <summary>
    /// How the person prefers to be reached.
    /// </summary>
    public PreferredCommunicationType? PreferredCommunication { get; set; }

    /// <summary>
    /// Cannot be called at all, whatever else says otherwise.
    /// </summary>
    public bool CannotReceiveCalls { get; set; }

    public bool IsNonVerbal { get; set; }

    public bool RequiresInterpreter { get; set; }

    // --- Contacting this person through someone else ---

    /// <summary>
    /// Whether this person is only to be contacted through their primary
    /// contact.
    /// </summary>
    public bool ContactViaPrimaryContactOnly { get; set; }

    public int? RegionId { get; set; }
    public virtual Region? Region { get; set; }

    public int? DistrictId { get; set; }
    public virtual District? District { get; set; }

    public int? OfficeId { get; set; }

    public DateTime? StartDate { get; set; }

    /// <summary>
    /// Nine characters at most. The Index column beside it holds the searchable form.
    /// </summary>
    [MaxLength(9)]
    public string? IRDNumber { get; set; }

    [MaxLength(200)]
    public string? IRDNumberIndex { get; set; }

    public ImmigrationStatus? ImmigrationStatus { get; set; }

    /// <summary>
    /// Whether the visa was ever *asked for* — so a citizen can stay
    /// "ask to confirm" rather than collapsing to "NZ citizen".
    /// </summary>
    public bool ImmigrationStatusRecorded { get; set; }

    /// <summary>
    /// Whether a salutation was ever *recorded* — so blank can still
    /// mean "unknown" rather than an active "no title" answer.
    /// </summary>
    public bool TitleRecorded { get; set; }

    /// <summary>
    /// Whether a recorded salutation means a specific gender.
    /// </summary>
    public bool GenderRecorded { get; set; }

    /// <summary>
    /// Whether a recorded <see cref="PreferredCommunication"/> means a specific
    /// channel. Used so blank/unknown isn't conflated with an explicit stored
    /// value when importing legacy person records or round-tripping data.
    /// </summary>
    public bool PreferredCommunicationRecorded { get; set; }

    public PoliceCheckStatus? PoliceCheckStatus { get; set; }

    [MaxLength(20)]
    public string? PoliceCheckReference { get; set; }

    [MaxLength(200)]
    public string? PoliceCheckReferenceIndex { get; set; }

    public DateTime? PoliceCheckDate { get; set; }

    /// <summary>
    /// Company (or other non-person) name, used when this row is an organisation
    /// rather than an individual (e.g. a building contractor). Null for people.
    /// </summary>
    [MaxLength(200)]
    public string? CompanyName { get; set; }

    /// <summary>
    /// Whether this record is an organisation rather than a person.
    /// </summary>
    public bool? IsOrganization { get; set; }

    public virtual ICollection<UserEthnicity> Ethnicities { get; set; } = new List<UserEthnicity>();

    /// <summary>
    /// User's (primary) email address
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string Email { get; set; } = string.Empty;

    public virtual ICollection<PhoneNumber> PhoneNumbers { get; set; } = new List<PhoneNumber>();

    public virtual ICollection<EmailAddress> EmailAddresses { get; set; } = new List<EmailAddress>();

    public virtual ICollection<MeetingPlace> MeetingPlaces { get; set; } = new List<MeetingPlace>();

    public virtual ICollection<Contact> Contacts { get; set; } = new List<Contact>();

    public virtual ICollection<UserLanguage> Languages { get; set; } = new List<UserLanguage>();

    public virtual ICollection<TeamMember> TeamMemberships { get; set; } = new List<TeamMember>();
    
    public virtual ICollection<Team> TeamsLed { get; set; } = new List<Team>();
    
    /// <summary>
    /// PreviousPrimaryTeamId keeps the last team when this one changes.
    /// </summary>
    public int? PrimaryTeamId { get; set; }
    public virtual Team? PrimaryTeam { get; set; }

    public int? PreviousPrimaryTeamId { get; set; }

    public AvailabilityStatus AvailabilityStatus { get; set; } = AvailabilityStatus.Active;

    /// <summary>
    /// Date this record was offboarded (still employed but moved to an "offboarding"
    /// list). Null if currently employed/onboarded.
    /// </summary>
    public DateTime? OffboardedAt { get; set; }

    /// <summary>
    /// Flags test/sample records so they can be filtered out of lists and
    /// reports (they are NOT hard-deleted).
    /// </summary>
    public bool IsTestUser { get; set; }

    /// <summary>
    /// Date the offboarding process was started from the list screen. Null until
    /// offboarding is started.
    /// </summary>
    public DateTime? OffboardingStartedAt { get; set; }

    /// <summary>
    /// Last working day recorded during the offboarding (exit) dialog.
    /// </summary>
    public DateTime? LastWorkingDay { get; set; }

    /// <summary>
    /// Date this person was marked inactive. Null if never marked inactive.
    /// </summary>
    public DateTime? InactivatedAt { get; set; }

    [MaxLength(500)]
    public string? TerminationReason { get; set; }

    public DateTime? TerminationDate { get; set; }

    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// A Guid account id, unlike the int ids used for audit fields elsewhere.
    /// </summary>
    public Guid CreatedBy { get; set; }

    public int RoleId { get; set; }

    /// <summary>
    /// NextRoleId has no navigation property. Only RoleId is loaded as Role.
    /// </summary>
    public int? NextRoleId { get; set; }
    public virtual Role Role { get; set; } = null!;
    public bool IsSuperAdmin { get; set; }
    public bool Administers { get; set; }

    /// <summary>
    /// The name to use when addressing this person directly ("Hi &lt;first&gt;").
    /// Preferred name wins when set, otherwise return the legal name. Use this
    /// everywhere a first name is displayed or used in a greeting - never
    /// FirstName directly, unless the legal record is explicitly needed.
    /// </summary>
    [NotMapped]
    public string DisplayFirstName =>
        !string.IsNullOrWhiteSpace(PreferredName) ? PreferredName! : FirstName;

    /// <summary>
    /// The surname to use when addressing this person: the preferred
    /// one when set, otherwise the legal one. Mirrors
    /// <see cref="DisplayFirstName"/>.
    /// </summary>
    [NotMapped]
    public string DisplayLastName =>
        !string.IsNullOrWhiteSpace(PreferredLastName) ? PreferredLastName! : LastName;

    /// <summary>
    /// Full display name. For an organisation row (e.g. a building contractor)
    /// returns the company name; for a person, "{DisplayFirstName} {DisplayLastName}".
    /// </summary>
    [NotMapped]
    public string FullName =>
        PersonNames.IsCompany(IsOrganization, CompanyName)
            ? CompanyName!.Trim()
            : $"{DisplayFirstName} {DisplayLastName}".Trim();

    /// <summary>
    /// Built from FirstName and LastName, not AlsoKnownAs or the preferred names.
    /// </summary>
    [NotMapped]
    public string LegalName => $"{FirstName} {LastName}".Trim();

    /// <summary>
    /// The comparison ignores case. PreferredName "ann" with FirstName "Ann" does not count as
    /// different.
    /// </summary>
    [NotMapped]
    public bool HasDifferentPreferredName =>
        (!string.IsNullOrWhiteSpace(PreferredName) && !PreferredName.Equals(FirstName, StringComparison.OrdinalIgnoreCase))
        || (!string.IsNullOrWhiteSpace(PreferredLastName) && !PreferredLastName.Equals(LastName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// True until the person is marked inactive. Derived from
    /// <see cref="InactivatedAt"/>, not <see cref="OffboardedAt"/>: offboarding
    /// leaves a person employed, so the two dates diverge.
    /// </summary>
    [NotMapped]
    public bool IsEmployed => InactivatedAt == null;

    /// <summary>
    /// Shared UI status derived from employment + rostering availability
    /// (Terminated / Active / On leave / …).
    /// </summary>
    [NotMapped]
    public UserStatus Status =>
        InactivatedAt != null
            ? UserStatus.Terminated
            : (UserStatus)AvailabilityStatus;

    /// <summary>
    /// Most important phone number - the primary one if any, else the
    /// first in display order.
    /// </summary>
    [NotMapped]
    public string? PrimaryPhone => PhoneNumbers
        .OrderByDescending(p => p.IsPrimary)
        .ThenBy(p => p.DisplayOrder)
        .FirstOrDefault()?.Number;

    /// <summary>
    /// Most important email address - the primary-row email if any, else
    /// the one held on the person record itself.
    /// </summary>
    [NotMapped]
    public string? PrimaryEmail
    {
        get
        {
            // The EmailAddresses row that sorts first is taken even if it is not primary. Only a
            // blank or missing row falls back to Email.
            var primary = EmailAddresses
                .OrderByDescending(e => e.IsPrimary)
                .ThenBy(e => e.DisplayOrder)
                .FirstOrDefault()?.Email;
            if (!string.IsNullOrWhiteSpace(primary))
                return primary;
            // A blank Email gives null rather than an empty string.
            return string.IsNullOrWhiteSpace(Email) ? null : Email;
        }
    }
}

public class UserEthnicity
{
    public int UserId { get; set; }
    public virtual User User { get; set; } = null!;

    public int EthnicityId { get; set; }
    public virtual EthnicityRef EthnicityRef { get; set; } = null!;
}

public class UserLanguage
{
    public int UserId { get; set; }
    public virtual User User { get; set; } = null!;

    public int LanguageId { get; set; }
    public virtual Language Language { get; set; } = null!;

    /// <summary>
    /// Single speaking/listening proficiency (no read/write split).
    /// </summary>
    public ProficiencyLevel ProficiencyLevel { get; set; }

    public bool IsInterpreterCertified { get; set; }

    [MaxLength(200)]
    public string? Notes { get; set; }
}

public class UserPreferences
{
    public int UserId { get; set; }
    public virtual User User { get; set; } = null!;

    [MaxLength(50)]
    public string Theme { get; set; } = "Calm";

    [MaxLength(20)]
    public string Language { get; set; } = "en-US";

    [MaxLength(20)]
    public string PrimaryColor { get; set; } = "#7C3AED";

    [MaxLength(50)]
    public string FontScale { get; set; } = "Medium";

    [MaxLength(50)]
    public string ContrastMode { get; set; } = "Normal";

    [MaxLength(50)]
    public string FontFamily { get; set; } = "SegoeUI";

    [MaxLength(50)]
    public string NavigationMode { get; set; } = "Rail";

    // Auto-save Settings
    public bool AutoSaveDrafts { get; set; } = true;
    /// <summary>
    /// With AutoSaveDrafts on, drafts are saved every 30 seconds by default.
    /// </summary>
    public int DraftAutoSaveIntervalSeconds { get; set; } = 30;

    [MaxLength(20)]
    public string? AccentName { get; set; }

    /// <summary>
    /// Comma-separated team IDs the calendar / roster should display by default.
    /// Null = show all teams.
    /// </summary>
    [MaxLength(500)]
    public string? SelectedTeamIds { get; set; }

    /// <summary>
    /// Whether the roster's "Add/Edit Shifts" right-side panel is open. Persisted so the
    /// user's preference survives across visits and sessions. Defaults to true (open).
    /// </summary>
    public bool RosterSidePanelOpen { get; set; } = true;

    // Notification preferences
    public bool EnableDesktopNotifications { get; set; } = true;
    public bool EnableNotificationSounds { get; set; } = true;

    /// <summary>
    /// Pipe-separated notification kinds the user has muted (e.g. "TaskUpdated|MentionTag").
    /// Null/empty = no preferences set, i.e. use each call site's own default.
    /// </summary>
    [MaxLength(1000)]
    public string? MutedNotificationKindsJson { get; set; }

    /// <summary>
    /// Days after which a reading stops counting as reviewed — null
    /// defers to the site default.
    /// </summary>
    public int? ReminderStaleDays { get; set; }

    /// <summary>
    /// No MaxLength, unlike the other JSON columns.
    /// </summary>
    public string? ViewReadingsJson { get; set; }

    /// <summary>
    /// Dashboard widget settings as JSON. Null = no preference.
    /// </summary>
    [MaxLength(15000)]
    public string? HomeWidgetsJson { get; set; }

    public string? RosterPicksJson { get; set; }

    /// <summary>
    /// Up-next buckets the person has opened, as a JSON array of
    /// bucket keys.
    /// </summary>
    [MaxLength(1000)]
    public string? UpNextPinsJson { get; set; }

    /// <summary>
    /// To-do list settings: history window, source switches and categories, as JSON.
    /// </summary>
    [MaxLength(4000)]
    public string? ToDoListSettingsJson { get; set; }

    public DateTime UpdatedAt { get; set; }
}
