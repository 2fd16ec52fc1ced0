using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Audit
{
    /// <summary>
    /// Where a field sits in the profile, and whether the edit dialog asks about it.
    /// </summary>
    /// <param name="Area">The profile area that owns the field, shown against the edit.</param>
    /// <param name="Label">The words a person knows the field by — "Support workers", not
    /// "StaffTypeBreakdown".</param>
    /// <param name="IsQuiet">True for fields nothing ever sets by hand — amounts a calculation
    /// writes, figures a system derives. They belong in the history against the profile that
    /// prompted them, but the edit dialog never asks after them.</param>
    public readonly record struct ProfileField(
        ProfileArea Area,
        string      Label,
        bool        IsQuiet = false);

    /// <summary>
    /// The properties of the client, staff and department records that are data about
    /// somebody rather than the system working. Every one maps to where it sits in the
    /// profile and the words the edit dialog uses; an unmapped one is answered as not
    /// recorded, so a new property has to be thought about at the moment it is added.
    /// </summary>
    /// <remarks>
    /// The record shapes share properties by name — <c>Email</c> means something on a
    /// client and a staff member — so the map answers by the property's name alone.
    /// </remarks>
    public static class ProfileFieldMap
    {
        /// <summary>
        /// What is said of a property that is not mapped.
        /// </summary>
        public static readonly ProfileField Unknown = new(
            ProfileArea.Unrecorded, "Field not recorded");

        /// <summary>
        /// The mapped fields. A property absent here resolves to <see cref="Unknown"/>.
        /// </summary>
        private static readonly Dictionary<string, ProfileField> Fields =
            new(System.StringComparer.Ordinal)
            {
                // Information
                ["FirstName"]                    = new(ProfileArea.Information, "First name"),
                ["LastName"]                     = new(ProfileArea.Information, "Last name"),
                ["MiddleName"]                   = new(ProfileArea.Information, "Middle name"),
                ["PreferredName"]                = new(ProfileArea.Information, "Preferred name"),
                ["ProfilePhoto"]                 = new(ProfileArea.Information, "Photo"),
                ["PreferredLastName"]            = new(ProfileArea.Information, "Preferred last name"),
                ["AlsoKnownAs"]                  = new(ProfileArea.Information, "Legal name"),
                ["Title"]                        = new(ProfileArea.Information, "Title"),
                ["Gender"]                       = new(ProfileArea.Information, "Gender"),
                ["OtherGender"]                  = new(ProfileArea.Information, "Gender"),
                ["DateOfBirth"]                  = new(ProfileArea.Information, "Date of birth"),
                ["ProfileImageUrl"]              = new(ProfileArea.Information, "Profile photo"),
                ["Email"]                        = new(ProfileArea.Information, "Email"),
                ["MobilePhone"]                  = new(ProfileArea.Information, "Mobile number"),
                ["Address"]                      = new(ProfileArea.Information, "Address"),
                ["PreferredCommunication"]       = new(ProfileArea.Information, "Preferred communication"),
                ["CannotReceiveCalls"]           = new(ProfileArea.Information, "Cannot receive calls"),
                ["IsNonVerbal"]                  = new(ProfileArea.Information, "Non-verbal"),
                ["RequiresInterpreter"]          = new(ProfileArea.Information, "Requires interpreter"),
                ["ContactViaPrimaryContactOnly"] = new(ProfileArea.Information, "Contact via primary contact only"),
                ["RegionId"]                     = new(ProfileArea.Information, "Region"),
                ["DistrictId"]                   = new(ProfileArea.Information, "District"),
                ["OfficeId"]                     = new(ProfileArea.Information, "Office"),
                ["AvailabilityStatus"]           = new(ProfileArea.Information, "Availability"),
                ["CompanyName"]                  = new(ProfileArea.Information, "Company"),
                ["ClientNumber"]                 = new(ProfileArea.Information, "Client number"),
                ["NHINumber"]                    = new(ProfileArea.Information, "NHI"),
                ["ExternalReference"]            = new(ProfileArea.Information, "External reference"),
                ["SWNNumber"]                    = new(ProfileArea.Information, "SWN number"),
                ["LeadSupportWorkerId"]          = new(ProfileArea.Information, "Lead support worker"),
                ["PrimaryTeamId"]                = new(ProfileArea.Information, "Primary team"),
                ["HasTotalMobilityCard"]         = new(ProfileArea.Information, "Total Mobility card"),

                // Health — the alert is the client's note and its type together.
                ["AlertType"]             = new(ProfileArea.Health, "Client alert"),
                ["AlertNote"]             = new(ProfileArea.Health, "Client alert"),
                ["PrimaryDisabilityId"]   = new(ProfileArea.Health, "Primary disability"),
                ["AllergiesNoneKnown"]    = new(ProfileArea.Health, "Allergies, none known"),
                ["Disability"]            = new(ProfileArea.Health, "Disability"),
                ["MedicalCondition"]      = new(ProfileArea.Health, "Medical condition"),
                ["Allergy"]               = new(ProfileArea.Health, "Allergy"),
                ["HealthNotes"]           = new(ProfileArea.Health, "Health notes"),

                // Human resources
                ["EmployeeId"]                = new(ProfileArea.HumanResources, "Staff ID"),
                ["WorkEmail"]                 = new(ProfileArea.HumanResources, "Work email"),
                ["JobTitle"]                  = new(ProfileArea.HumanResources, "Job title"),
                ["EmploymentType"]            = new(ProfileArea.HumanResources, "Employment type"),
                ["AvailableHours"]            = new(ProfileArea.HumanResources, "Expected hours"),
                ["GuaranteedHours"]           = new(ProfileArea.HumanResources, "Guaranteed hours", IsQuiet: true),
                ["IsSalaried"]                = new(ProfileArea.HumanResources, "Salaried"),
                ["PayBasis"]                  = new(ProfileArea.HumanResources, "Pay basis"),
                ["FourWeekAverage"]           = new(ProfileArea.HumanResources, "Four-week average"),
                ["HiredFrom"]                 = new(ProfileArea.HumanResources, "Hired from"),
                ["StartDate"]                 = new(ProfileArea.HumanResources, "Start date"),
                ["DriversLicenceType"]        = new(ProfileArea.HumanResources, "Driver's licence type"),
                ["DriversLicenceNumber"]      = new(ProfileArea.HumanResources, "Driver's licence number"),
                ["DriversLicenceExpiry"]      = new(ProfileArea.HumanResources, "Driver's licence expiry"),
                ["PoliceCheckStatus"]         = new(ProfileArea.HumanResources, "Police check"),
                ["PoliceCheckReference"]      = new(ProfileArea.HumanResources, "Police check reference"),
                ["PoliceCheckDate"]           = new(ProfileArea.HumanResources, "Police check date"),
                ["PassportNumber"]            = new(ProfileArea.HumanResources, "Passport number", IsQuiet: true),
                ["IdentityDocumentType"]      = new(ProfileArea.HumanResources, "Identity document"),
                ["BirthCertificateNumber"]    = new(ProfileArea.HumanResources, "Birth certificate number", IsQuiet: true),
                ["IdentityDocumentCountry"]   = new(ProfileArea.HumanResources, "Identity document country"),
                ["IdentityDocumentIssued"]    = new(ProfileArea.HumanResources, "Identity document issued"),
                ["IdentityDocumentExpiry"]    = new(ProfileArea.HumanResources, "Passport expiry"),
                ["VisaExpiry"]                = new(ProfileArea.HumanResources, "Visa expiry"),
                ["ImmigrationStatus"]         = new(ProfileArea.HumanResources, "Immigration status"),
                ["HealthSafetyInductionDate"] = new(ProfileArea.HumanResources, "Health and safety induction"),
                ["OnPhonePlan"]               = new(ProfileArea.HumanResources, "On the phone plan"),
                ["HRNotes"]                   = new(ProfileArea.HumanResources, "HR notes"),
                ["TerminationReason"]         = new(ProfileArea.HumanResources, "Termination reason"),
                ["TerminationDate"]           = new(ProfileArea.HumanResources, "Termination date"),
                ["LastWorkingDay"]            = new(ProfileArea.HumanResources, "Last working day"),
                ["OffboardingStartedAt"]      = new(ProfileArea.HumanResources, "Offboarding started"),
                ["OffboardedAt"]              = new(ProfileArea.HumanResources, "Offboarding finished"),
                ["InactivatedAt"]             = new(ProfileArea.HumanResources, "Deactivated"),

                // Payroll
                ["IRDNumber"]                  = new(ProfileArea.Payroll, "IRD number", IsQuiet: true),
                ["BankAccountNumber"]          = new(ProfileArea.Payroll, "Bank account", IsQuiet: true),
                ["TaxCode"]                    = new(ProfileArea.Payroll, "Tax code"),
                ["KiwiSaverStatus"]            = new(ProfileArea.Payroll, "KiwiSaver"),
                ["BankAccountName"]            = new(ProfileArea.Payroll, "Account name"),
                ["KiwiSaverContributionRate"]  = new(ProfileArea.Payroll, "KiwiSaver rate"),
            };

        /// <summary>
        /// Properties of the record that are not the profile at all — its bookkeeping, its
        /// links to other rows, and whether it is a test user.
        /// </summary>
        private static readonly HashSet<string> Ignored = new(System.StringComparer.Ordinal)
        {
            "Id", "CreatedAt", "CreatedBy", "ModifiedAt", "ModifiedBy",
            "UserAccountId", "PreviousPrimaryTeamId",
            "IsTestUser",
        };

        /// <summary>
        /// Whether the history keeps this property at all. The system's own bookkeeping on a
        /// row answers no.
        /// </summary>
        public static bool IsAudited(string propertyName) => !Ignored.Contains(propertyName);

        /// <summary>The mapping for a property, or <see cref="Unknown"/> where it has none.</summary>
        public static ProfileField For(string propertyName) =>
            propertyName is not null && Fields.TryGetValue(propertyName, out var field)
                ? field
                : Unknown;

        /// <summary>
        /// Whether a property is one of the ways a person is reached: email or mobile.
        /// </summary>
        public static bool IsContactDetail(string propertyName) =>
            propertyName == nameof(Core.Entities.Tenant.Users.Client.Email)
            || propertyName == "MobilePhone";

        /// <summary>
        /// The same question posed by the label a field carries, for edits where only the
        /// label remains.
        /// </summary>
        public static bool IsContactDetailLabel(string? label) =>
            label is not null
            && (label == For(nameof(Core.Entities.Tenant.Users.Client.Email)).Label
                || label == For("MobilePhone").Label);

        /// <summary>
        /// Whether a property is written back on the screen as entered, rather than tidied
        /// into a list — notes, where the punctuation and the paragraphs are the point.
        /// </summary>
        public static bool IsVerbatim(string propertyName) =>
            propertyName == nameof(Core.Entities.Tenant.Users.ServiceClient.AlertNote)
            || propertyName == "HealthNotes"
            || propertyName == "HRNotes";

        /// <summary>
        /// The label a heading is known by.
        /// </summary>
        public static string AreaLabel(ProfileArea area) => area switch
        {
            ProfileArea.Information      => "Information",
            ProfileArea.Health           => "Health",
            ProfileArea.HumanResources   => "Human resources",
            ProfileArea.Payroll          => "Payroll",
            _                            => "Not recorded"
        };

        /// <summary>
        /// The headings of the menu a person sees, in the order they are shown. A user's
        /// rights decide which appear — Payroll only for those with the bank detail to see,
        /// so a profile of the same person reads differently depending on who opens it — and
        /// the not-recorded heading is there only for a user who sees every other heading.
        /// </summary>
        /// <param name="holds">Whether a right is held, for the area the module guards with
        /// exactly one.</param>
        public static IReadOnlyList<ProfileArea> VisibleAreas(System.Func<string, bool> holds)
        {
            // Information is always the first heading, so every user who can open a profile sees
            // at least one heading. The headings are added in the order the menu shows them.
            var visible = new List<ProfileArea> { ProfileArea.Information };
            // Each right is asked about once and adds at most one heading. The list can therefore
            // reach four entries only when all three rights are held.
            if (holds("USERS_VIEW_ALERTS"))      visible.Add(ProfileArea.Health);
            if (holds("USERS_VIEW_HR_INFO"))     visible.Add(ProfileArea.HumanResources);
            if (holds("USERS_VIEW_BANK_DETAILS")) visible.Add(ProfileArea.Payroll);
            // A count of four means Information plus all three guarded headings. Only a user who
            // sees everything else is given the not-recorded heading, where unmapped fields fall.
            if (visible.Count == 4)              visible.Add(ProfileArea.Unrecorded);
            // The return is a fresh list on every call, so one caller's copy never reaches another
            // caller.
            return visible;
        }
    }
}
