/*
 * Builds the read-only model for a staff profile's human resources tab from a user DTO and a staff
 * DTO. Build gathers the employment rows and one right-to-work row. It then adds four credential
 * cards in a fixed order (immigration, driver licence, police check, identity document) and
 * attaches a display name. ImmigrationCard and IdentityCard build two of those cards. ExpiryStatus
 * and ExpiryStatusTone turn an optional expiry date into badge text and tone against
 * DateTime.Today, using the same day count, so the wording and colour always agree. EngagementLine
 * formats one past employment period and is not called by Build.
 */
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.People;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The Human resources tab of a profile: employment details and right to work on one side, and the
/// credential cards (immigration status, driver licence, police check and identity document) on the other.
///
/// Dates are shown as recorded. The police check is the one status that is re-derived, with
/// <see cref="PoliceCheckRules.StatusOn"/>, from the recorded status and its expiry date.
/// </summary>
public sealed record ProfileHumanResources(
    IReadOnlyList<ProfileField> EmploymentFields,
    IReadOnlyList<ProfileField> RightToWorkFields,
    IReadOnlyList<CredentialCard> Credentials,
    string GivenName)
{
    /// <summary>
    /// A police check, visa, licence or identity document that lapses within this many days is warned.
    /// </summary>
    public const int ExpiryWarningDays = 56;

    /// <summary>
    /// Defaults to 3, but Build always overwrites it with staff.PoliceCheckYears; nothing in this
    /// record reads it.
    /// </summary>
    public int PoliceCheckYears { get; init; } = 3;

    /// <summary>Cards under "Employment and right to work".</summary>
    public int EmploymentRecordCount => EmploymentFields.Count + RightToWorkFields.Count;

    /// <summary>Every record, for the tab marker.</summary>
    public int TabCount => EmploymentRecordCount + Credentials.Count;

    /// <param name="administrator">
    ///  Managers and administrators see the guaranteed hours figure.  The Me display is shown to the user, and
    ///  asking them to review it should not disclose a figure they are not entitled to see.
    /// </param>
    public static ProfileHumanResources Build(UserDetailDto user, StaffDetailsDto staff, bool administrator = false)
    {
        // ---- Employment -------------------------------------------------------------------------

        var employment = new List<ProfileField>
        {
            new("Staff ID", ProfileFormat.Text(staff.EmployeeId), IsRecorded: staff.EmployeeId is { Length: > 0 }, Hint: "Assigned on creation"),
            ProfileFormat.Field("Role", user.RoleName),
            ProfileFormat.Field("Employment type",
                staff.EmploymentType is { } type ? ProfileFormat.Humanize(type.ToString()) : null),
            ProfileFormat.Field("Pay basis",
                staff.PayBasis is { } basis ? ProfileFormat.Humanize(basis.ToString()) : null),

            staff.AvailableHours is { } hours and > 0
                ? new ProfileField("Expected hours", $"{hours:0.#} per week", IsRecorded: true)
                : new ProfileField("Expected hours", "Not recorded", IsRecorded: false),

            ProfileFormat.Field("Start date",
                (ProfileFormat.RealDate(staff.StartDate) ?? ProfileFormat.RealDate(user.StartDate)) is { } start
                    ? ProfileFormat.Day(start) : null),
            ProfileFormat.Field("Recruitment source",
                staff.HiredFrom is { } recruitment and not RecruitmentSource.Unknown
                    ? ProfileFormat.Humanize(recruitment.ToString()) : null),
        };

        // The Last day and Reason rows are placed straight after the row labelled Start date. If
        // no row carries that label, FindIndex gives -1, so at becomes 0 and the rows go first.
        if (ProfileFormat.RealDate(user.TerminationDate) is { } lastDay)
        {
            // A requested end that is not yet approved is shown, and marked as such.

            var at = employment.FindIndex(f => f.Label == "Start date") + 1;
            // Only the Terminated status gets the plain hint; every other status with a
            // termination date reads as a pending request.
            employment.Insert(at, new ProfileField("Last day", ProfileFormat.Day(lastDay), IsRecorded: true,
                Hint: user.Status == Raldalio.Core.Enums.UserStatus.Terminated ? "Terminated" : "Termination requested, not yet approved"));
            // Inserted at at + 1 so the reason sits directly below Last day.
            employment.Insert(at + 1, ProfileFormat.Field("Reason for leaving", user.TerminationReason));
        }

        // Guaranteed hours are shown to administrators only; a promise of none is shown as None.

        if (administrator)
        {
            // The index is looked up again rather than reused, because the termination rows may
            // already have shifted the list. The Expected hours row is always present with that
            // label, so Guaranteed hours lands right after it.
            var at = employment.FindIndex(f => f.Label == "Expected hours") + 1;
            // There are three cases. Null reads Not recorded and is unrecorded. Zero reads None
            // and counts as recorded. Any other value uses the 0.# format, so 37.5 gives "37.5 per
            // week" and 40 gives "40 per week". Expected hours, by contrast, treats 0 as not
            // recorded.
            employment.Insert(at, staff.GuaranteedHours is { } guaranteed
                ? guaranteed == 0
                    ? new ProfileField("Guaranteed hours", "None", IsRecorded: true)
                    : new ProfileField("Guaranteed hours", $"{guaranteed:0.#} per week", IsRecorded: true)
                : new ProfileField("Guaranteed hours", "Not recorded", IsRecorded: false));
        }

        // ---- Right to work ----------------------------------------------------------------------

        var rightToWork = new List<ProfileField>
        {
            ProfileFormat.RealDate(staff.HealthSafetyInductionDate) is { } induction
                ? ProfileFormat.Field("H&S induction", ProfileFormat.Day(induction))
                : ProfileFormat.Gap("H&S induction"),
        };

        // ---- Credentials ------------------------------------------------------------------------

        var visa = ProfileFormat.RealDate(staff.VisaExpiry);
        var licenceExpiry = ProfileFormat.RealDate(staff.DriversLicenceExpiry);
        // The staff record's immigration status wins, and the user's is only a fallback.
        var immigration = staff.ImmigrationStatus ?? user.ImmigrationStatus;
        var held = IdentityDocumentRules.Held(staff);
        // An expiry is passed on only for a passport. For any other document type, or none,
        // IdentityCard receives null.
        var identityExpiry = held == IdentityDocumentType.Passport ? ProfileFormat.RealDate(staff.IdentityDocumentExpiry) : null;

        // A licence type of None leaves the class out of the card's sub-heading.
        var licence = staff.DriversLicenceType == Raldalio.Core.Enums.DriversLicenceType.None
            ? null
            : ProfileFormat.Humanize(staff.DriversLicenceType.ToString());

        var policeExpiry = ProfileFormat.RealDate(staff.PoliceCheckExpiry);
        // StatusOn combines the recorded status, the expiry and today's date, and its result may
        // be null. Everything about the police card below reads this derived value, not the raw
        // one.
        var policeStatus = PoliceCheckRules.StatusOn(staff.PoliceCheckStatus, policeExpiry, DateTime.Today);
        var police = policeStatus is { } known ? ProfileFormat.Humanize(known.ToString()) : null;
        // Only a current check with a known expiry uses the shared expiry wording and tone. Every
        // other case shows the derived status word, or Not recorded when there is none.
        var policeHeld = policeStatus == PoliceCheckStatus.Current && policeExpiry is not null;

        // Cards are added in display order, so rearranging the Add calls reorders the tab.
        var credentials = new List<CredentialCard>();

        credentials.Add(ImmigrationCard(immigration, visa, staff.PassportNumber));

        // Reference and expiry of the licence; the class, when known, goes in the sub-heading.

        credentials.Add(new CredentialCard(
            "Driver licence",
            ExpiryStatus(licenceExpiry),
            ExpiryStatusTone(licenceExpiry),
            "credLicence",
            [
                new CredentialCell(ProfileFormat.Field("Reference", staff.DriversLicenceNumber)),
                new CredentialCell(ProfileFormat.Field("Expires", licenceExpiry is { } expires ? ProfileFormat.Day(expires) : null)),
            ],
            "DriverLicence")
        { Sub = licence is { } licenceClass ? $"Waka Kotahi · Class {licenceClass}" : "Waka Kotahi" });

        // A check with no status reads Not recorded. A current or expired check without an expiry
        // date says so on its Expires row.

        credentials.Add(new CredentialCard(
            "Police check",
            policeHeld ? ExpiryStatus(policeExpiry) : police ?? "Not recorded",
            policeHeld ? ExpiryStatusTone(policeExpiry)
                : policeStatus is PoliceCheckStatus.Current ? BadgeTone.Success
                : policeStatus is PoliceCheckStatus.Expired or PoliceCheckStatus.Flagged ? BadgeTone.Error
                : BadgeTone.Neutral,
            "credPolice",
            [
                new CredentialCell(ProfileFormat.Field("Reference", staff.PoliceCheckReference)),
                new CredentialCell(ProfileFormat.Field("Checked", ProfileFormat.RealDate(staff.PoliceCheckDate) is { } checkedOn ? ProfileFormat.Day(checkedOn) : null)),
                new CredentialCell(policeExpiry is { } installed ? ProfileFormat.Field("Expires", ProfileFormat.Day(installed))
                    : policeStatus is PoliceCheckStatus.Current or PoliceCheckStatus.Expired
                        ? new ProfileField("Expires", "No check date", IsRecorded: false)
                        : ProfileFormat.Field("Expires", null)),
            ],
            "PoliceCheck")
        { Sub = police is null ? "NZ Police" : $"NZ Police · {police}" });

        credentials.Add(IdentityCard(staff, held, identityExpiry));

        // The display name falls back from preferred name to first name, then to "this person"; an
        // empty string counts as missing.
        return new ProfileHumanResources(employment, rightToWork, credentials, user.PreferredName is { Length: > 0 } preferred ? preferred : user.FirstName is { Length: > 0 } first ? first : "this person")
        {
            // Copied from the staff record so it overrides the default of 3.
            PoliceCheckYears = staff.PoliceCheckYears,
        };
    }

    /// <param name="visaExpiry">The date on the visa. Not Immigration's.</param>
    public static CredentialCard ImmigrationCard(
        ImmigrationStatus? status, DateTime? visaExpiry, string? passportNumber)
    {
        // The same content class is used by all three card shapes below.
        const string contentClass = "WorkVisa";

        // Nothing held is not the same as nothing about to lapse.

        if (status is null && visaExpiry is null)
        {
            // With neither a status nor a visa date, the badge is Warning, not the Neutral tone
            // that ExpiryStatusTone gives a missing date, because an absent right to work needs
            // attention.
            return new CredentialCard(
                "Immigration status", "Not recorded", BadgeTone.Warning, "credVisa",
                [
                    new CredentialCell(ProfileFormat.Field("Visa type", null)),
                    new CredentialCell(ProfileFormat.Field("Passport number", null)),
                    new CredentialCell(ProfileFormat.Field("Can work until", null)),
                ],
                contentClass)
            { Sub = "Immigration NZ" };
        }

        // Someone who may work indefinitely has no end date to show.

        if (RightToWork.WorksIndefinitely(status))
        {
            // This is reached only when WorksIndefinitely is true, and status.Value is read
            // without a check, so that call must be false for a null status. The blank middle cell
            // keeps the three-cell layout of the other shapes.
            return new CredentialCard(
                "Immigration status", RightToWork.Label(status!.Value), BadgeTone.Success, "credVisa",
                [
                    new CredentialCell(new ProfileField("Residence", RightToWork.Label(status.Value), IsRecorded: true)),
                    new CredentialCell(new ProfileField("", "", IsRecorded: true)),
                    new CredentialCell(new ProfileField("Can work until", "No end date", IsRecorded: true)),
                ],
                contentClass)
            { Sub = "Immigration NZ" };
        }

        // A status with no visa date reaches here and reads "No expiry stored" with a neutral
        // tone. A visa date with no status shows an unrecorded Visa type.
        return new CredentialCard(
            "Immigration status", ExpiryStatus(visaExpiry), ExpiryStatusTone(visaExpiry), "credVisa",
            [
                new CredentialCell(ProfileFormat.Field("Visa type", status is { } visa ? RightToWork.Label(visa) : null)),
                new CredentialCell(ProfileFormat.Field("Passport number", passportNumber)),
                new CredentialCell(ProfileFormat.Field("Can work until", visaExpiry is { } lapses ? ProfileFormat.Day(lapses) : null)),
            ],
            contentClass)
        { Sub = "Immigration NZ" };
    }

    /// <summary>
    /// The held type chooses one of three shapes. A birth certificate never expires, a passport
    /// uses the expiry passed in, and anything else, including null, reads Not recorded.
    /// </summary>
    public static CredentialCard IdentityCard(
        StaffDetailsDto staff, IdentityDocumentType? held, DateTime? identityExpiry)
    {
        // NumberOf is given the held type, so the number shown follows the same choice as the card
        // shape.
        var number = new CredentialCell(ProfileFormat.Field("Number", IdentityDocumentRules.NumberOf(staff, held)));
        var issued = new CredentialCell(ProfileFormat.Field("Issued",
            ProfileFormat.RealDate(staff.IdentityDocumentIssued) is { } issuedOn ? ProfileFormat.Day(issuedOn) : null));
        // A country name is looked up only for a non-empty code; otherwise the sub-heading falls
        // back to "Identity document".
        var issuer = string.IsNullOrEmpty(staff.IdentityDocumentCountry)
            ? null : Raldalio.Core.Countries.NameOf(staff.IdentityDocumentCountry);

        (string Status, BadgeTone Tone, IReadOnlyList<CredentialCell> Cells) card = held switch
        {
            IdentityDocumentType.BirthCertificate =>
                ("Does not expire", BadgeTone.Success,
                    [number, issued, new CredentialCell(new ProfileField("Expires", "Does not expire"))]),

            IdentityDocumentType.Passport =>
                (ExpiryStatus(identityExpiry), ExpiryStatusTone(identityExpiry),
                    [number, issued,
                        new CredentialCell(ProfileFormat.Field("Expires",
                            identityExpiry is { } lapses ? ProfileFormat.Day(lapses) : null))]),

            _ => ("Not recorded", BadgeTone.Warning,
                    [number, issued, new CredentialCell(ProfileFormat.Field("Expires", null))]),
        };

        // The final list names the other document type: a birth certificate card lists "Passport",
        // and every other case, including null, lists "BirthCertificate".
        return new CredentialCard(IdentityDocumentRules.CardName(held), card.Status, card.Tone, "credPassport", card.Cells,
            HrCredentialFiles.IdentityCategory(held), [held == IdentityDocumentType.BirthCertificate ? "Passport" : "BirthCertificate"])
        { Sub = issuer ?? "Identity document" };
    }

    // ---- Expiry -------------------------------------------------------------------------------

    /// <summary>Words only go so far; past two weeks say how many.</summary>

    public static string ExpiryStatus(DateTime? expiry)
    {
        if (expiry is not { } expires)
        {
            return "No expiry stored";
        }

        // Both sides are taken as dates, so the time of day never changes the count. Anything
        // expiring earlier today still counts as 0.
        var days = (expires.Date - DateTime.Today).Days;

        if (days < 0)
        {
            return "Expired";
        }

        // From 0 to 56 days inclusive, the text counts down.
        if (days <= ExpiryWarningDays)
        {
            // For example, 0 gives "Expires today" and 5 gives "Expires in 5 days". At 14, integer
            // division gives "Expires in 2 weeks", and 20 also gives 2 weeks because 20 / 7
            // truncates. At 56, it gives 8 weeks.
            return days switch
            {
                0 => "Expires today",
                1 => "Expires in 1 day",
                < 14 => $"Expires in {days} days",
                _ => $"Expires in {days / 7} weeks",
            };
        }

        // Reached only at 57 days or more.
        return "Current";
    }

    public static BadgeTone ExpiryStatusTone(DateTime? expiry)
    {
        if (expiry is not { } expires)
        {
            return BadgeTone.Neutral;
        }

        // The day count matches ExpiryStatus exactly. A negative count is Error, 0 to 56 is
        // Warning, and 57 or more is Success.
        var days = (expires.Date - DateTime.Today).Days;

        return days < 0 ? BadgeTone.Error
            : days <= ExpiryWarningDays ? BadgeTone.Warning
            : BadgeTone.Success;
    }

    /// <summary>
    /// The line reads start – end · reason, then · position when a position name is set. Both dates
    /// use the "d MMM yyyy" pattern in NzCulture.Nz. Only the start may be missing ("Start not
    /// recorded"), and an empty reason reads "No reason given".
    /// </summary>
    public static string EngagementLine(EmploymentPeriodDto period) =>
        $"{period.StartDate?.ToString("d MMM yyyy", NzCulture.Nz) ?? "Start not recorded"} – " +
        $"{period.EndDate.ToString("d MMM yyyy", NzCulture.Nz)} · {(period.Reason is { Length: > 0 } reason ? reason : "No reason given")}" +
        (period.PositionName is { Length: > 0 } ? $" · {period.PositionName}" : "");
}
