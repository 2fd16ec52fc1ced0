/*
 * Builds a fixed table of CopyFieldRule values once, during the class's type initialisation. For
 * each listed member of the listed DTOs, the table says whether it is Copied into a copy type (and
 * under which member), Withheld with a reason, or Never. Build assembles the list through small
 * factory helpers, then stamps each rule's ForKind from ContainerKinds; the result becomes Rules,
 * and ByMember indexes Rules by (type, member name) so For can look members up. ForType filters
 * Rules by source type, while CopyTypes and SourceTypes are separate fixed lookups that Build
 * never reads. Static initialisers run in textual order, so ContainerKinds must stay above Rules
 * and Rules above ByMember.
 */
namespace Raldalio.Application.Offline.Copy;

using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Users;

/// <summary>
/// The map from every member of the person, contact, place, note, plan and manager-list DTOs to its fate
/// in the offline copy.
///
/// A member is Copied to one copy type, Withheld (with a reason the reader says), or Never (to no copy type,
/// however old the copy).
/// </summary>
public static class CopyFieldClassification
{
    /// <summary>
    /// This is the Reason on every rule made by Computed or ComputedAll. Those rules have Fate
    /// Withheld like any other withheld member, so this exact text is the only thing in a rule that
    /// marks a member as computed. Changing the wording changes what any comparison against it
    /// matches.
    /// </summary>
    public const string ComputedReason =
        "Worked out from other members: the reader builds the DTO and it works this out again.";

    /// <summary>
    /// Used with Never for UserDetailDto's IRDNumber and ImmigrationStatus, and for the second
    /// StaffDetailsDto loop (licence, passport, tax, bank and similar numbers).
    /// </summary>
    private const string NeverList = "On the never-list (03 9.3): never on a laptop, for any holder.";

    /// <summary>
    /// Used with Never for UserDetailDto.StaffDetails itself and for every member in the first
    /// StaffDetailsDto loop, so the whole staff record is Never at both the container and the
    /// member level.
    /// </summary>
    private const string StaffHr =
        "Staff HR, payroll and identity documents never reach a laptop (D1 7.3); staff are directory rows.";

    /// <summary>
    /// Used only with Never, for the service, authorisation and agreement members of SmClientDto in
    /// the loop near the end of Build.
    /// </summary>
    private const string Services = "Services, funding, service authorisations and agreements never reach a laptop (D1 7.3, A8).";

    /// <summary>
    /// Shared by ClientPlanReadDto.Draft and every listed PlanDraftDto member, all of which are
    /// Withheld. No PlanDraftDto member is Copied, and PlanDraftDto has no entry in CopyTypes.
    /// </summary>
    private const string LevelThree = "The assessment being written is Level 3: never in copy format 1.";

    /// <summary>
    /// The reason given for the Id of ContactDto, PhoneNumberDto and EmailAddressDto. By contrast,
    /// alert, allergy, note, meeting place and risk Ids are mirrored.
    /// </summary>
    private const string RowId = "A row id the read-only copy has no use for.";

    /// <summary>
    /// Shared by UserDetailDto's SupervisorEmail and SupervisorRole and by the PlanGoalDto and
    /// PlanRiskDto loops. Every rule that carries it is Withheld, not Never, so a later copy format
    /// may still carry these members.
    /// </summary>
    private const string PhoneOnly = "Added for the phone app's online reads (16 Oct 2026; the phone is online only, Q5): not in copy format 1, and carrying it is a CopySchema.Version change.";

    /// <summary>
    /// Shared by PlanGoalDto's NextStep and HitRate, three PlanMilestoneDto members and
    /// PlanAboutMeDto's LastReviewed and LastReviewedBy, all Withheld.
    /// </summary>
    private const string PlanParity = "Added for the plan's online reads on the phone and the PC (phone parity, 19 Oct 2026): not in copy format 1, and carrying it is a CopySchema.Version change. Offline, the plan reads without it.";

    /// <summary>
    /// Used only for the three emergency-contact members of ServiceClientDetailsDto. The same-named
    /// members on UserDetailDto are mirrored into CopyInformation under the ContactDetails gate, so
    /// the data itself still reaches the copy.
    /// </summary>
    private const string NeverFilled = "Never filled by the live read: UserQueryService flattens the emergency contact into UserDetailDto's three, which the copy carries. The reader leaves these null, as the live answer does.";

    /// <summary>A member's rule, or null for a member that is not classified.</summary>
    public static CopyFieldRule? For(Type source, string member) =>
        ByMember.TryGetValue((source, member), out var rule) ? rule : null;

    /// <summary>A group type's members, every one classified.</summary>
    public static IEnumerable<CopyFieldRule> ForType(Type source) =>
        Rules.Where(rule => rule.Source == source);

    /// <summary>
    /// Appends rules group by group in the order the source types are laid out, and this order is
    /// what Rules exposes and what ForType yields. It is called only once, from the Rules
    /// initialiser. The factory helpers leave ForKind unset, and the final pass fills it in.
    /// </summary>
    private static List<CopyFieldRule> Build()
    {
        // A member added twice to this list, even with the same fate, makes ByMember's
        // ToDictionary throw, and the class then cannot initialise.
        var rules = new List<CopyFieldRule>();

        // -- UserDetailDto: the identity already copied, plus the alerts and interpreter the JS header paints.
        var detail = typeof(UserDetailDto);
        // CopiedAs is used here because the copy side renames the member to PersonId; Mirror would
        // point at a CopyPerson.Id member that the rule does not name.
        rules.Add(CopiedAs(detail, nameof(UserDetailDto.Id), typeof(CopyPerson), nameof(CopyPerson.PersonId), "The person's id."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.UserAccountId), "The sign-in account's id: the offline profile never shows it or signs in with it."));
        // The only UserDetailDto member with a Conversion text beyond a plain rename: the value is
        // mapped to a kind on the way in and mapped back by the reader.
        rules.Add(CopiedAs(detail, nameof(UserDetailDto.UserType), typeof(CopyPerson), nameof(CopyPerson.Kind),
            "client or business (CopyPersonKinds.For); the reader maps it back. Staff have no bundle."));

        // Names and facts the identity DTO already defines, mirrored.
        rules.AddRange(Mirror(detail, typeof(CopyIdentity),
            nameof(UserDetailDto.FirstName), nameof(UserDetailDto.LastName), nameof(UserDetailDto.MiddleName),
            nameof(UserDetailDto.PreferredName), nameof(UserDetailDto.AlsoKnownAs), nameof(UserDetailDto.FullName),
            nameof(UserDetailDto.Title), nameof(UserDetailDto.Gender), nameof(UserDetailDto.OtherGender),
            nameof(UserDetailDto.CompanyName)));
        // Mirror targets CopyIdentity.DateOfBirth, and the with-expression then moves this one
        // rule into the Information section under the HrRecord gate. The CopyType stays
        // CopyIdentity, so the rule's section and its target type differ.
        rules.AddRange(Mirror(detail, typeof(CopyIdentity), nameof(UserDetailDto.DateOfBirth)).Select(rule => rule with
        { Section = Raldalio.Core.Offline.Copy.CopySections.Information, Gate = CopyFieldGates.HrRecord }));

        // Informed assents already copied, plus the display facts the page reads from the same record.
        rules.AddRange(Mirror(detail, typeof(CopyInformation),
            nameof(UserDetailDto.PreferredCommunication), nameof(UserDetailDto.CannotReceiveCalls),
            nameof(UserDetailDto.IsNonVerbal), nameof(UserDetailDto.RequiresInterpreter),
            nameof(UserDetailDto.ContactViaPrimaryContactOnly), nameof(UserDetailDto.RegionId),
            nameof(UserDetailDto.RegionName), nameof(UserDetailDto.DistrictId), nameof(UserDetailDto.DistrictName),
            nameof(UserDetailDto.LanguageIds), nameof(UserDetailDto.Languages), nameof(UserDetailDto.LanguageDetails),
            nameof(UserDetailDto.EthnicityIds), nameof(UserDetailDto.Ethnicities), nameof(UserDetailDto.Teams),
            nameof(UserDetailDto.SupervisorName), nameof(UserDetailDto.SupervisorPhone)));
        // Every rule in this batch gets the ContactDetails gate, while the batch above it has no
        // gate. Moving a member between the two batches changes whether the gate covers it.
        rules.AddRange(Mirror(detail, typeof(CopyInformation),
            nameof(UserDetailDto.Email), nameof(UserDetailDto.Emails), nameof(UserDetailDto.PrimaryPhone),
            nameof(UserDetailDto.PhoneNumbers), nameof(UserDetailDto.EmergencyContactName),
            nameof(UserDetailDto.EmergencyContactPhone), nameof(UserDetailDto.EmergencyContactRelationship),
            nameof(UserDetailDto.EffectivePhone), nameof(UserDetailDto.EffectiveEmail),
            nameof(UserDetailDto.EffectiveContactLabel), nameof(UserDetailDto.EffectiveContactName),
            nameof(UserDetailDto.IsContactRerouted), nameof(UserDetailDto.Contacts)).Select(rule => rule with
        { Gate = CopyFieldGates.ContactDetails }));

        // Everything from here to MailMerges is Withheld rather than Never, so these members are
        // left out of copy format 1 but are not barred for good.
        rules.Add(Withheld(detail, nameof(UserDetailDto.IsCompany), "A company is a contractor or staff record, and those are directory rows, whose FullName already shows the company."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.OfficeId), "Staff only: staff are directory rows."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.OfficeName), "Staff only: staff are directory rows."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.PreviousPrimaryTeamId), "Staff lifecycle: where a returning person goes back to."));
        // Only the supervisor's id is dropped; SupervisorName and SupervisorPhone are in the
        // ungated CopyInformation batch above.
        rules.Add(Withheld(detail, nameof(UserDetailDto.SupervisorId), "Links to a record the copy may not hold; the name and phone are copied."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.SupervisorEmail), PhoneOnly));
        rules.Add(Withheld(detail, nameof(UserDetailDto.SupervisorRole), PhoneOnly));
        rules.Add(Withheld(detail, nameof(UserDetailDto.SupervisorOpens), "Links to a record the copy may not hold, as SupervisorId does."));
        // Its value is not carried; the reason says the reader answers false in its place, even
        // where HrRecord has left the date of birth out.
        rules.Add(Withheld(detail, nameof(UserDetailDto.DateOfBirthWithheld), "Not in copy format 1: where the date of birth is left out (CopyFieldGates.HrRecord) the reader answers false, and carrying it is a CopySchema.Version change."));
        // This pairs with the ContactDetails gate on the second CopyInformation batch, the same
        // way DateOfBirthWithheld pairs with HrRecord.
        rules.Add(Withheld(detail, nameof(UserDetailDto.ContactWithheld), "Not in copy format 1: where a client's contact details are left out (CopyFieldGates.ContactDetails) the reader answers false, and carrying it is a CopySchema.Version change."));
        // Two of the UserDetailDto members with Fate Never; StaffDetails, further down, is the
        // third.
        rules.Add(Never(detail, nameof(UserDetailDto.IRDNumber), NeverList));
        rules.Add(Never(detail, nameof(UserDetailDto.ImmigrationStatus), NeverList));

        rules.Add(Withheld(detail, nameof(UserDetailDto.StartDate), "Employment and service dates are not in copy schema 1."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.RoleId), "The person's position: not shown on a client's profile offline."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.RoleName), "The person's position: not shown on a client's profile offline."));
        // The reason says the reader supplies the constant false here, so offline screens see the
        // record as not editable.
        rules.Add(Withheld(detail, nameof(UserDetailDto.CanEdit), "Offline nothing is edited: the reader answers false."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.IsActive), "Every person in the copy is active: the reader answers true."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.IsTestUser), "Not shown on a profile."));
        // The reason says Status, like IsActive, is answered by the reader with the active value
        // rather than copied.
        rules.Add(Withheld(detail, nameof(UserDetailDto.Status), "Every person in the copy is active: the reader answers the active status."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.TerminatedAt), "Termination is not in the copy."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.TerminationReason), "Termination is not in the copy."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.TerminationDate), "Termination is not in the copy."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.CreatedAt), "Not shown on a profile."));
        // The reason says the reader answers null here, and that null reads as not offered.
        rules.Add(Withheld(detail, nameof(UserDetailDto.MailMerges), "Mail merge choices (§256.4) are not in copy schema 1: the reader answers null, which reads as not offered, and nothing is sent offline."));
        // The container is Never, and so is each of its members in the two loops below, so no
        // StaffDetailsDto value has a Copied rule anywhere.
        rules.Add(Never(detail, nameof(UserDetailDto.StaffDetails), StaffHr));
        // The container is Copied onto CopyPerson with no CopyMember. Its members are judged by
        // their own ServiceClientDetailsDto rules below, which ContainerKinds later tags "client".
        rules.Add(Spread(detail, nameof(UserDetailDto.ServiceClientDetails), typeof(ServiceClientDetailsDto)));
        // The same as ServiceClientDetails, but for ClientDetailsDto. Its one rule, ClientNumber,
        // is later tagged "business" through ContainerKinds.
        rules.Add(Spread(detail, nameof(UserDetailDto.ClientDetails), typeof(ClientDetailsDto)));
        // Contractor and contact-person containers are Withheld rather than Spread, and their own
        // DTO types have no rules in this table.
        rules.Add(Withheld(detail, nameof(UserDetailDto.ContractorDetails), "Contractors are never in the copy (D1 7.2)."));
        rules.Add(Withheld(detail, nameof(UserDetailDto.ContactPersonDetails), "Contact people are never in the copy (D1 7.2)."));

        // -- StaffDetailsDto: every member never reaches a laptop.
        var staff = typeof(StaffDetailsDto);
        // These members all get Never with the StaffHr reason; the next loop differs only in
        // giving the NeverList reason.
        foreach (var member in new[]
        {
            nameof(StaffDetailsDto.EmployeeId), nameof(StaffDetailsDto.WorkEmail), nameof(StaffDetailsDto.JobTitle),
            nameof(StaffDetailsDto.EmploymentType), nameof(StaffDetailsDto.AvailableHours),
            nameof(StaffDetailsDto.GuaranteedHours), nameof(StaffDetailsDto.PayBasis), nameof(StaffDetailsDto.StartDate),
            nameof(StaffDetailsDto.EndDate), nameof(StaffDetailsDto.HiredFrom),
            nameof(StaffDetailsDto.DriversLicenceType), nameof(StaffDetailsDto.DriversLicenceExpiry),
            nameof(StaffDetailsDto.PoliceCheckStatus), nameof(StaffDetailsDto.PoliceCheckDate),
            nameof(StaffDetailsDto.PoliceCheckExpiry), nameof(StaffDetailsDto.PoliceCheckYears),
            nameof(StaffDetailsDto.IdentityDocumentType), nameof(StaffDetailsDto.IdentityDocumentCountry),
            nameof(StaffDetailsDto.IdentityDocumentIssued), nameof(StaffDetailsDto.IdentityDocumentExpiry),
            nameof(StaffDetailsDto.HealthSafetyInductionDate), nameof(StaffDetailsDto.FourWeekAverage),
            nameof(StaffDetailsDto.OnPhonePlan),
        })
        {
            // A with-less call: the rule's Section and Gate stay at CopyFieldRule's defaults.
            rules.Add(Never(staff, member, StaffHr));
        }
        // These are the identity, licence, immigration, tax and bank numbers. ImmigrationStatus
        // appears here and on UserDetailDto, but the keys differ by type, so ByMember holds both.
        foreach (var member in new[]
        {
            nameof(StaffDetailsDto.DriversLicenceNumber), nameof(StaffDetailsDto.PoliceCheckReference),
            nameof(StaffDetailsDto.PassportNumber), nameof(StaffDetailsDto.BirthCertificateNumber),
            nameof(StaffDetailsDto.ImmigrationStatus), nameof(StaffDetailsDto.VisaExpiry), nameof(StaffDetailsDto.TaxCode),
            nameof(StaffDetailsDto.BankAccountNumber), nameof(StaffDetailsDto.BankAccountName),
            nameof(StaffDetailsDto.KiwiSaverStatus), nameof(StaffDetailsDto.KiwiSaverContributionRate),
        })
        {
            // Fate is the same Never as in the loop above, so only the Reason text tells the two
            // staff groups apart.
            rules.Add(Never(staff, member, NeverList));
        }

        // -- ServiceClientDetailsDto.
        var people = typeof(ServiceClientDetailsDto);
        // Both numbers land in CopyIdentity under the ProfileNumbers gate.
        // ClientDetailsDto.ClientNumber below also mirrors to CopyIdentity.ClientNumber, so two
        // source members share one copy member without clashing in ByMember, whose key includes
        // the source type.
        rules.AddRange(Mirror(people, typeof(CopyIdentity), nameof(ServiceClientDetailsDto.ClientNumber), nameof(ServiceClientDetailsDto.NHINumber))
            .Select(rule => rule with { Gate = CopyFieldGates.ProfileNumbers }));
        rules.Add(Withheld(people, nameof(ServiceClientDetailsDto.ExternalReference), "Another system's reference: not shown offline."));
        rules.Add(Withheld(people, nameof(ServiceClientDetailsDto.HasTotalMobilityCard), "A taxi fact: taxis are booked online only."));
        // The only ServiceClientDetailsDto member with Fate Never; the rest of its left-out
        // members are Withheld.
        rules.Add(Never(people, nameof(ServiceClientDetailsDto.SWNNumber), "A funding number: funding never reaches a laptop (D1 7.3)."));
        // This follows the same pattern as SupervisorId: the id is dropped and
        // LeadSupportWorkerName, in the next batch, is copied.
        rules.Add(Withheld(people, nameof(ServiceClientDetailsDto.LeadSupportWorkerId), "Links to a staff record the copy may not hold; the name is copied."));
        rules.AddRange(Mirror(people, typeof(CopyInformation),
            nameof(ServiceClientDetailsDto.LeadSupportWorkerName), nameof(ServiceClientDetailsDto.HasEpa),
            nameof(ServiceClientDetailsDto.Alerts), nameof(ServiceClientDetailsDto.HasAlert)));
        // EpaHolderName is split from HasEpa so that only the name falls under the ContactDetails
        // gate, while HasEpa stays ungated.
        rules.AddRange(Mirror(people, typeof(CopyInformation), nameof(ServiceClientDetailsDto.EpaHolderName)).Select(rule => rule with
        { Gate = CopyFieldGates.ContactDetails }));
        // These three are Withheld with the NeverFilled reason, which says UserDetailDto's copied
        // emergency-contact members hold these values.
        foreach (var member in new[]
        {
            nameof(ServiceClientDetailsDto.EmergencyContactName), nameof(ServiceClientDetailsDto.EmergencyContactPhone),
            nameof(ServiceClientDetailsDto.EmergencyContactRelationship),
        })
        {
            rules.Add(Withheld(people, member, NeverFilled));
        }
        rules.Add(Withheld(people, nameof(ServiceClientDetailsDto.DisabilityComments), "Free-text notes on a disability: the copy holds the disabilities alone."));
        // The disability, condition and allergy members go to CopyHealth, not CopyInformation.
        // DisabilityComments, just above, is left out.
        rules.AddRange(Mirror(people, typeof(CopyHealth),
            nameof(ServiceClientDetailsDto.PrimaryDisabilityId), nameof(ServiceClientDetailsDto.PrimaryDisabilityName),
            nameof(ServiceClientDetailsDto.DisabilityIds), nameof(ServiceClientDetailsDto.Disabilities),
            nameof(ServiceClientDetailsDto.Conditions), nameof(ServiceClientDetailsDto.Allergies),
            nameof(ServiceClientDetailsDto.AllergiesNoneKnown)));
        // The only member mirrored to CopyMental. MentalHealthVisible, next, is rebuilt by the
        // reader from whether this section was copied.
        rules.AddRange(Mirror(people, typeof(CopyMental), nameof(ServiceClientDetailsDto.MentalHealthEntries)));
        rules.Add(Withheld(people, nameof(ServiceClientDetailsDto.MentalHealthVisible), "Set by the reader from the mental section: true when it is copied, false when it is withheld."));
        rules.Add(Withheld(people, nameof(ServiceClientDetailsDto.AlertType), "A retired single-alert field: Alerts carries every alert."));
        rules.Add(Withheld(people, nameof(ServiceClientDetailsDto.AlertNote), "A retired single-alert field: Alerts carries every alert."));
        // Both counts are Withheld; the reasons say the reader counts the copied contacts and
        // meeting places, so the copied lists and these numbers cannot disagree.
        rules.Add(Withheld(people, nameof(ServiceClientDetailsDto.ContactCount), "A count the reader works out from the copied contacts."));
        rules.Add(Withheld(people, nameof(ServiceClientDetailsDto.MeetingPlaceCount), "A count the reader works out from the copied meeting places."));

        // -- ClientDetailsDto.
        rules.AddRange(Mirror(typeof(ClientDetailsDto), typeof(CopyIdentity), nameof(ClientDetailsDto.ClientNumber)).Select(rule => rule with
        { Gate = CopyFieldGates.ProfileNumbers }));

        // -- ContactDto.
        var contact = typeof(ContactDto);
        // Only the Id is dropped. Nine ContactDto members are mirrored, and the remaining ones are
        // Withheld or Computed below.
        rules.Add(Withheld(contact, nameof(ContactDto.Id), RowId));
        rules.AddRange(Mirror(contact, typeof(CopyContact),
            nameof(ContactDto.Name), nameof(ContactDto.Relationship), nameof(ContactDto.RelationshipOther),
            nameof(ContactDto.MobilePhone), nameof(ContactDto.WorkPhone), nameof(ContactDto.HomePhone),
            nameof(ContactDto.HasDecisionMakingAuthority), nameof(ContactDto.IsEmergencyContact), nameof(ContactDto.IsPrimaryContact)));
        rules.Add(Withheld(contact, nameof(ContactDto.Email), "No email for a contact (decision 11)."));
        // The reason says the own-name rule reads the Name the copy keeps, so leaving IsSelf out
        // does not change that rule.
        rules.Add(Withheld(contact, nameof(ContactDto.IsSelf), "Off on migrated rows; the own-name rule reads the name, which the copy keeps."));
        rules.Add(Withheld(contact, nameof(ContactDto.Notes), "No notes for a contact (decision 11)."));
        rules.Add(Withheld(contact, nameof(ContactDto.MailMerges), "Mail merge choices (§256.4) are not in copy schema 1: the reader answers null, which reads as not offered."));
        // RelationshipDisplay is Computed, that is Withheld with ComputedReason. The reader
        // rebuilds it from the copied Relationship and RelationshipOther.
        rules.Add(Computed(contact, nameof(ContactDto.RelationshipDisplay)));

        // -- PhoneNumberDto, EmailAddressDto.
        var phone = typeof(PhoneNumberDto);
        // Phone numbers and email addresses follow one shape: the row Id is Withheld and five
        // identically named members are mirrored.
        rules.Add(Withheld(phone, nameof(PhoneNumberDto.Id), RowId));
        rules.AddRange(Mirror(phone, typeof(CopyPhoneNumber), nameof(PhoneNumberDto.Number), nameof(PhoneNumberDto.Type),
            nameof(PhoneNumberDto.IsPrimary), nameof(PhoneNumberDto.Label), nameof(PhoneNumberDto.DisplayOrder)));

        var email = typeof(EmailAddressDto);
        rules.Add(Withheld(email, nameof(EmailAddressDto.Id), RowId));
        rules.AddRange(Mirror(email, typeof(CopyEmailAddress), nameof(EmailAddressDto.Email), nameof(EmailAddressDto.Type),
            nameof(EmailAddressDto.IsPrimary), nameof(EmailAddressDto.Label), nameof(EmailAddressDto.DisplayOrder)));

        // Languages and teams.
        rules.AddRange(Mirror(typeof(UserLanguageDto), typeof(CopyLanguageDetail),
            nameof(UserLanguageDto.LanguageId), nameof(UserLanguageDto.Name), nameof(UserLanguageDto.ProficiencyLevel),
            nameof(UserLanguageDto.IsInterpreterCertified)));
        // UserLanguageDto above has no Withheld members, while UserTeamDto has three.
        var team = typeof(UserTeamDto);
        rules.AddRange(Mirror(team, typeof(CopyTeam), nameof(UserTeamDto.TeamId), nameof(UserTeamDto.TeamName),
            nameof(UserTeamDto.IsPrimaryTeam)));
        rules.Add(Withheld(team, nameof(UserTeamDto.JoinedAt), "When they joined: not shown offline."));
        // Both names exist on UserTeamDto; only IsPrimaryTeam is copied, so anything reading
        // IsPrimary offline gets the reader's value, not a copied one.
        rules.Add(Withheld(team, nameof(UserTeamDto.IsPrimary), "Another name of IsPrimaryTeam, which the copy carries."));
        rules.Add(Withheld(team, nameof(UserTeamDto.TeamDescription), "The team's description: not shown offline."));

        // -- Client alerts.
        var alert = typeof(UserAlertDto);
        // Alert Ids are mirrored, unlike contact and phone Ids.
        rules.AddRange(Mirror(alert, typeof(CopyAlert), nameof(UserAlertDto.Id), nameof(UserAlertDto.AlertType),
            nameof(UserAlertDto.Note), nameof(UserAlertDto.IsActive), nameof(UserAlertDto.DisplayOrder),
            nameof(UserAlertDto.ExpiresAt), nameof(UserAlertDto.PlanLabel), nameof(UserAlertDto.PlanSteps),
            nameof(UserAlertDto.StaffDirective)));
        // Six alert members are derived, each getting ComputedReason through ComputedAll. Among
        // them, IsExpired and ShouldDisplay are recomputed by the reader from the copied fields
        // such as ExpiresAt and IsActive.
        rules.AddRange(ComputedAll(alert, nameof(UserAlertDto.PlanStepLines), nameof(UserAlertDto.HasPlan),
            nameof(UserAlertDto.HasDirective), nameof(UserAlertDto.IsExpired), nameof(UserAlertDto.ShouldDisplay),
            nameof(UserAlertDto.AlertTypeName)));

        // -- Meeting places.
        var place = typeof(MeetingPlaceDto);
        // This batch copies the address parts and display facts; the ids, coordinates and access
        // codes are handled separately below.
        rules.AddRange(Mirror(place, typeof(CopyMeetingPlace), nameof(MeetingPlaceDto.Id), nameof(MeetingPlaceDto.AddressType),
            nameof(MeetingPlaceDto.Name), nameof(MeetingPlaceDto.AddressLine1), nameof(MeetingPlaceDto.AddressLine2),
            nameof(MeetingPlaceDto.Suburb), nameof(MeetingPlaceDto.City), nameof(MeetingPlaceDto.PostCode),
            nameof(MeetingPlaceDto.RegionName), nameof(MeetingPlaceDto.DistrictName), nameof(MeetingPlaceDto.Notes),
            nameof(MeetingPlaceDto.IsDefault), nameof(MeetingPlaceDto.IsActive), nameof(MeetingPlaceDto.DisplayOrder)));
        // The owner id is not needed, because each bundle belongs to a single person.
        rules.Add(Withheld(place, nameof(MeetingPlaceDto.UserId), "The place's owner is the bundle's person."));
        // Region and district go across as names only, through the mirrored RegionName and
        // DistrictName.
        rules.Add(Withheld(place, nameof(MeetingPlaceDto.RegionId), "Names only: the copy holds no area ids for a place."));
        rules.Add(Withheld(place, nameof(MeetingPlaceDto.DistrictId), "Names only: the copy holds no area ids for a place."));
        rules.Add(Withheld(place, nameof(MeetingPlaceDto.Latitude), "No coordinates in the copy."));
        rules.Add(Withheld(place, nameof(MeetingPlaceDto.Longitude), "No coordinates in the copy."));
        // AccessCodes and AccessCodesLocked are the only Never rules in MeetingPlaceDto. Even the
        // locked flag is barred, so whether codes exist cannot be inferred offline.
        rules.Add(Never(place, nameof(MeetingPlaceDto.AccessCodes), "Access codes never reach a laptop (03 9.3), and revealing one writes History."));
        rules.Add(Never(place, nameof(MeetingPlaceDto.AccessCodesLocked), "Access codes never reach a laptop (03 9.3), not even whether they are locked."));
        // These six display members are Computed, which means they are left out and rebuilt by the
        // reader from the copied address parts.
        rules.AddRange(ComputedAll(place, nameof(MeetingPlaceDto.IsHome), nameof(MeetingPlaceDto.TypeLabel),
            nameof(MeetingPlaceDto.AreaLabel), nameof(MeetingPlaceDto.DisplayTitle), nameof(MeetingPlaceDto.DisplayAddress),
            nameof(MeetingPlaceDto.ShowAddressSeparately)));

        // -- The cards: health, allergies, notes.
        rules.AddRange(Mirror(typeof(HealthEntryDto), typeof(CopyHealthEntry), nameof(HealthEntryDto.DisabilityId),
            nameof(HealthEntryDto.Name)));
        // ClientAllergyDto mirrors its Id along with the allergen, detail and severity.
        rules.AddRange(Mirror(typeof(ClientAllergyDto), typeof(CopyAllergy), nameof(ClientAllergyDto.Id),
            nameof(ClientAllergyDto.Allergen), nameof(ClientAllergyDto.Detail), nameof(ClientAllergyDto.Severity)));
        var note = typeof(PersonNoteDto);
        // PersonNoteDto mirrors twelve members; the only one left out is CanChange.
        rules.AddRange(Mirror(note, typeof(CopyNote), nameof(PersonNoteDto.Id), nameof(PersonNoteDto.Title),
            nameof(PersonNoteDto.Body), nameof(PersonNoteDto.Date), nameof(PersonNoteDto.AuthorId),
            nameof(PersonNoteDto.AuthorName), nameof(PersonNoteDto.CategoryId), nameof(PersonNoteDto.CategoryName),
            nameof(PersonNoteDto.TierId), nameof(PersonNoteDto.TierName), nameof(PersonNoteDto.IsWidest),
            nameof(PersonNoteDto.EditedBy)));
        // As with CanEdit on UserDetailDto, the reason says the reader answers false here.
        rules.Add(Withheld(note, nameof(PersonNoteDto.CanChange), "Offline nothing is changed: the reader answers false."));

        // -- The plan: ClientPlanReadDto and its members.
        var plan = typeof(ClientPlanReadDto);
        // The plan's lists are mirrored as members of CopyPlan. Their element types are classified
        // separately below and have their own entries in CopyTypes.
        rules.AddRange(Mirror(plan, typeof(CopyPlan), nameof(ClientPlanReadDto.ClientId), nameof(ClientPlanReadDto.ClientName),
            nameof(ClientPlanReadDto.History), nameof(ClientPlanReadDto.Domains), nameof(ClientPlanReadDto.Goals),
            nameof(ClientPlanReadDto.Risks), nameof(ClientPlanReadDto.Routines), nameof(ClientPlanReadDto.AboutMe)));
        // The in-progress draft is left out as a whole here, and each PlanDraftDto member is also
        // Withheld in the loop further down.
        rules.Add(Withheld(plan, nameof(ClientPlanReadDto.Draft), LevelThree));
        // Both assessment flags are Computed, so the reader recomputes them rather than reading
        // them from the copy.
        rules.AddRange(ComputedAll(plan, nameof(ClientPlanReadDto.HasNoAssessment),
            nameof(ClientPlanReadDto.HasAssessmentInProgress)));

        var review = typeof(PlanReviewDto);
        // PlanReviewDto mirrors this long list one to one into CopyPlanReview. Only
        // ReviewedNotLivened is left out, as computed.
        rules.AddRange(Mirror(review, typeof(CopyPlanReview), nameof(PlanReviewDto.Id), nameof(PlanReviewDto.Date),
            nameof(PlanReviewDto.Short), nameof(PlanReviewDto.Type), nameof(PlanReviewDto.TypeDisplay),
            nameof(PlanReviewDto.Status), nameof(PlanReviewDto.IsInitial), nameof(PlanReviewDto.StatusDisplay), nameof(PlanReviewDto.AuthorName),
            nameof(PlanReviewDto.ReviewerName), nameof(PlanReviewDto.ReviewComment), nameof(PlanReviewDto.InReviewByName),
            nameof(PlanReviewDto.InReviewById), nameof(PlanReviewDto.InReviewSince), nameof(PlanReviewDto.ParticipationLevel),
            nameof(PlanReviewDto.ParticipationDisplay), nameof(PlanReviewDto.Created), nameof(PlanReviewDto.Submitted),
            nameof(PlanReviewDto.Reviewed), nameof(PlanReviewDto.Completed), nameof(PlanReviewDto.Livened),
            nameof(PlanReviewDto.ContactMethodDisplay), nameof(PlanReviewDto.Participants), nameof(PlanReviewDto.Meetings),
            nameof(PlanReviewDto.InformationSources), nameof(PlanReviewDto.Trigger), nameof(PlanReviewDto.Voice),
            nameof(PlanReviewDto.Summary), nameof(PlanReviewDto.Counts), nameof(PlanReviewDto.Domains),
            nameof(PlanReviewDto.Goals), nameof(PlanReviewDto.Risks), nameof(PlanReviewDto.AboutMe),
            nameof(PlanReviewDto.SupportTypeDisplay)));
        // ReviewedNotLivened is worked out again by the reader; the mirrored dates include
        // Reviewed and Livened.
        rules.Add(Computed(review, nameof(PlanReviewDto.ReviewedNotLivened)));

        // typeof is written inline here rather than through a local. Each of these nine members
        // gets the same LevelThree reason.
        foreach (var member in new[]
        {
            nameof(PlanDraftDto.Id), nameof(PlanDraftDto.StartedDate), nameof(PlanDraftDto.TypeDisplay),
            nameof(PlanDraftDto.StatusDisplay), nameof(PlanDraftDto.AuthorName), nameof(PlanDraftDto.IsReturned),
            nameof(PlanDraftDto.ReturnedByName), nameof(PlanDraftDto.ReturnedOn), nameof(PlanDraftDto.ReturnNote),
        })
        {
            rules.Add(Withheld(typeof(PlanDraftDto), member, LevelThree));
        }

        // From here through PlanReviewRiskDto, each nested review type mirrors its members whole,
        // with nothing withheld.
        rules.AddRange(Mirror(typeof(PlanParticipantDto), typeof(CopyPlanParticipant), nameof(PlanParticipantDto.Name),
            nameof(PlanParticipantDto.Role), nameof(PlanParticipantDto.IsClient)));
        rules.AddRange(Mirror(typeof(PlanMeetingDto), typeof(CopyPlanMeeting), nameof(PlanMeetingDto.TypeDisplay),
            nameof(PlanMeetingDto.Date), nameof(PlanMeetingDto.Notes)));
        rules.AddRange(Mirror(typeof(PlanTriggerDto), typeof(CopyPlanTrigger), nameof(PlanTriggerDto.TypeDisplay),
            nameof(PlanTriggerDto.Detail), nameof(PlanTriggerDto.PriorityDisplay), nameof(PlanTriggerDto.GoalStatement)));
        rules.AddRange(Mirror(typeof(PlanVoiceDto), typeof(CopyPlanVoice), nameof(PlanVoiceDto.OwnWords),
            nameof(PlanVoiceDto.WhatMatters), nameof(PlanVoiceDto.Reflection), nameof(PlanVoiceDto.SatisfactionWithSupport),
            nameof(PlanVoiceDto.SatisfactionWithPlan)));
        rules.AddRange(Mirror(typeof(PlanSummaryDto), typeof(CopyPlanSummary), nameof(PlanSummaryDto.Overall),
            nameof(PlanSummaryDto.Priorities), nameof(PlanSummaryDto.Changes), nameof(PlanSummaryDto.Success),
            nameof(PlanSummaryDto.NewPriorities), nameof(PlanSummaryDto.YearSummary)));
        rules.AddRange(Mirror(typeof(PlanOutcomeCountsDto), typeof(CopyPlanOutcomeCounts), nameof(PlanOutcomeCountsDto.NewGoals),
            nameof(PlanOutcomeCountsDto.Revised), nameof(PlanOutcomeCountsDto.Ended), nameof(PlanOutcomeCountsDto.Carried),
            nameof(PlanOutcomeCountsDto.DomainsRated), nameof(PlanOutcomeCountsDto.Risks)));
        // PlanReviewDomainDto carries PreviousRating as well as Rating, while PlanDomainDto below
        // carries only Rating and TargetRating.
        rules.AddRange(Mirror(typeof(PlanReviewDomainDto), typeof(CopyPlanReviewDomain), nameof(PlanReviewDomainDto.LifeDomainId),
            nameof(PlanReviewDomainDto.Rating), nameof(PlanReviewDomainDto.PreviousRating), nameof(PlanReviewDomainDto.TargetRating),
            nameof(PlanReviewDomainDto.WorkingWell), nameof(PlanReviewDomainDto.GetThere), nameof(PlanReviewDomainDto.YearInReview),
            nameof(PlanReviewDomainDto.SupportLevelDisplay), nameof(PlanReviewDomainDto.SupportSourceDisplay)));
        rules.AddRange(Mirror(typeof(PlanReviewGoalDto), typeof(CopyPlanReviewGoal), nameof(PlanReviewGoalDto.ObjectiveId),
            nameof(PlanReviewGoalDto.Statement), nameof(PlanReviewGoalDto.DecisionDisplay), nameof(PlanReviewGoalDto.Decision),
            nameof(PlanReviewGoalDto.IsNew), nameof(PlanReviewGoalDto.WhereWeAre), nameof(PlanReviewGoalDto.ProgressComment),
            nameof(PlanReviewGoalDto.WhatStaffDo), nameof(PlanReviewGoalDto.Safeguards), nameof(PlanReviewGoalDto.ClosingStatement),
            nameof(PlanReviewGoalDto.AdjustedSupportActions), nameof(PlanReviewGoalDto.SupportLevelDisplay),
            nameof(PlanReviewGoalDto.Hours), nameof(PlanReviewGoalDto.LadderStage), nameof(PlanReviewGoalDto.Rate),
            nameof(PlanReviewGoalDto.Ladders), nameof(PlanReviewGoalDto.Milestones), nameof(PlanReviewGoalDto.Routines)));
        rules.AddRange(Mirror(typeof(PlanReviewRiskDto), typeof(CopyPlanReviewRisk), nameof(PlanReviewRiskDto.RiskId),
            nameof(PlanReviewRiskDto.Title), nameof(PlanReviewRiskDto.ActionDisplay), nameof(PlanReviewRiskDto.Category),
            nameof(PlanReviewRiskDto.Description), nameof(PlanReviewRiskDto.EarlyWarningSigns), nameof(PlanReviewRiskDto.Safeguards),
            nameof(PlanReviewRiskDto.ResolvedReason), nameof(PlanReviewRiskDto.Notes), nameof(PlanReviewRiskDto.ProbabilityDisplay),
            nameof(PlanReviewRiskDto.SeverityDisplay)));
        // The domain keeps GoalIds, RiskIds and RoutineIds as mirrored members, so links from a
        // domain to its items survive in the copy.
        rules.AddRange(Mirror(typeof(PlanDomainDto), typeof(CopyPlanDomain), nameof(PlanDomainDto.LifeDomainId),
            nameof(PlanDomainDto.Name), nameof(PlanDomainDto.SortOrder), nameof(PlanDomainDto.IsUnassigned),
            nameof(PlanDomainDto.Rating), nameof(PlanDomainDto.TargetRating), nameof(PlanDomainDto.WorkingWell),
            nameof(PlanDomainDto.GetThere), nameof(PlanDomainDto.YearInReview), nameof(PlanDomainDto.SupportLevelDisplay),
            nameof(PlanDomainDto.SupportSourceDisplay), nameof(PlanDomainDto.HowSupported), nameof(PlanDomainDto.LastReviewed),
            nameof(PlanDomainDto.Stages), nameof(PlanDomainDto.GoalIds), nameof(PlanDomainDto.RiskIds),
            nameof(PlanDomainDto.RoutineIds)));

        // Of PlanGoalDto's members, the ones not mirrored here are split between PhoneOnly and
        // PlanParity below; none is Never.
        var goal = typeof(PlanGoalDto);
        rules.AddRange(Mirror(goal, typeof(CopyPlanGoal), nameof(PlanGoalDto.ObjectiveId), nameof(PlanGoalDto.LifeDomainId),
            nameof(PlanGoalDto.Statement), nameof(PlanGoalDto.Kind), nameof(PlanGoalDto.KindDisplay), nameof(PlanGoalDto.Status),
            nameof(PlanGoalDto.StatusDisplay), nameof(PlanGoalDto.DecisionDisplay), nameof(PlanGoalDto.Decision),
            nameof(PlanGoalDto.Category), nameof(PlanGoalDto.SupportLevelDisplay), nameof(PlanGoalDto.Hours),
            nameof(PlanGoalDto.Frequency), nameof(PlanGoalDto.Cadence), nameof(PlanGoalDto.WhereWeAre),
            nameof(PlanGoalDto.WhatStaffDo), nameof(PlanGoalDto.Safeguards), nameof(PlanGoalDto.ProgressComment),
            nameof(PlanGoalDto.WhenToReview), nameof(PlanGoalDto.Ladders), nameof(PlanGoalDto.Milestones)));
        // PlanGoalDto.RiskIds is Withheld here, and PlanRiskDto.GoalIds is Withheld below, so
        // offline the goal–risk links exist only through the domains' mirrored ids.
        foreach (var member in new[]
        {
            nameof(PlanGoalDto.CreatedOn), nameof(PlanGoalDto.StartedOn), nameof(PlanGoalDto.CompletedOn),
            nameof(PlanGoalDto.RiskIds),
        })
        {
            rules.Add(Withheld(goal, member, PhoneOnly));
        }
        // The PlanParity reason says the offline plan reads without these two values.
        foreach (var member in new[] { nameof(PlanGoalDto.NextStep), nameof(PlanGoalDto.HitRate) })
        {
            rules.Add(Withheld(goal, member, PlanParity));
        }

        // PlanLadderDto mirrors its members whole, with no Withheld rules.
        rules.AddRange(Mirror(typeof(PlanLadderDto), typeof(CopyPlanLadder), nameof(PlanLadderDto.Order),
            nameof(PlanLadderDto.Title), nameof(PlanLadderDto.Rungs), nameof(PlanLadderDto.Stage),
            nameof(PlanLadderDto.Target), nameof(PlanLadderDto.Rate)));

        // The milestone's grouping members are copied, while its review and completion-tracking
        // members are withheld below.
        var milestone = typeof(PlanMilestoneDto);
        rules.AddRange(Mirror(milestone, typeof(CopyPlanMilestone), nameof(PlanMilestoneDto.Description),
            nameof(PlanMilestoneDto.IsCompleted), nameof(PlanMilestoneDto.Order), nameof(PlanMilestoneDto.GroupId),
            nameof(PlanMilestoneDto.GroupOrder), nameof(PlanMilestoneDto.GroupTitle)));
        // The completion date and completer are dropped, but IsCompleted, mirrored above, still
        // shows whether the milestone is done.
        foreach (var member in new[]
        {
            nameof(PlanMilestoneDto.UnderReview), nameof(PlanMilestoneDto.CompletedOn), nameof(PlanMilestoneDto.CompletedBy),
        })
        {
            rules.Add(Withheld(milestone, member, PlanParity));
        }

        // Only the listed members are mirrored, and the scoring and dates in the next loop are
        // withheld. Offline the risk keeps ProbabilityDisplay and SeverityDisplay, not Score or
        // Level.
        var risk = typeof(PlanRiskDto);
        rules.AddRange(Mirror(risk, typeof(CopyPlanRisk), nameof(PlanRiskDto.Id), nameof(PlanRiskDto.LifeDomainId),
            nameof(PlanRiskDto.Title), nameof(PlanRiskDto.Category), nameof(PlanRiskDto.Description),
            nameof(PlanRiskDto.EarlyWarningSigns), nameof(PlanRiskDto.Safeguards), nameof(PlanRiskDto.ResolvedReason),
            nameof(PlanRiskDto.Notes), nameof(PlanRiskDto.IsResolved), nameof(PlanRiskDto.ProbabilityDisplay),
            nameof(PlanRiskDto.SeverityDisplay)));
        // Each of these nine members gets the PhoneOnly reason.
        foreach (var member in new[]
        {
            nameof(PlanRiskDto.Triggers), nameof(PlanRiskDto.Symptoms), nameof(PlanRiskDto.SupportGuidance),
            nameof(PlanRiskDto.EmergencyProcedures), nameof(PlanRiskDto.Score), nameof(PlanRiskDto.Level),
            nameof(PlanRiskDto.ResolvedDate), nameof(PlanRiskDto.DateCreated), nameof(PlanRiskDto.GoalIds),
        })
        {
            rules.Add(Withheld(risk, member, PhoneOnly));
        }

        // The routine's display members (TimeDisplay, DaysDisplay, PriorityDisplay) are mirrored,
        // while the raw schedule and target members they correspond to are withheld below.
        var routine = typeof(PlanRoutineDto);
        rules.AddRange(Mirror(routine, typeof(CopyPlanRoutine), nameof(PlanRoutineDto.Id), nameof(PlanRoutineDto.ObjectiveId),
            nameof(PlanRoutineDto.LifeDomainId), nameof(PlanRoutineDto.Name), nameof(PlanRoutineDto.PriorityDisplay),
            nameof(PlanRoutineDto.TimeDisplay), nameof(PlanRoutineDto.DaysDisplay), nameof(PlanRoutineDto.Frequency),
            nameof(PlanRoutineDto.CanDefer), nameof(PlanRoutineDto.Instructions), nameof(PlanRoutineDto.Safeguards)));
        // All eight schedule and target members share one Withheld reason, which says they are
        // read live.
        foreach (var member in new[]
        {
            nameof(PlanRoutineDto.When), nameof(PlanRoutineDto.Until), nameof(PlanRoutineDto.DaysSet),
            nameof(PlanRoutineDto.Priority), nameof(PlanRoutineDto.TargetDone), nameof(PlanRoutineDto.TargetOutOf),
            nameof(PlanRoutineDto.TargetTimes), nameof(PlanRoutineDto.TargetPeriod),
        })
        {
            rules.Add(Withheld(routine, member,
                "The routines card's roster, marks and rule (owner and Harriet, 29 Oct 2026): read live, as the roster and check-outs are."));
        }

        // PlanAboutMeDto mirrors Key, Unchanged, Title and Body. Its review date and reviewer are
        // withheld below under PlanParity.
        var aboutMe = typeof(PlanAboutMeDto);
        rules.AddRange(Mirror(aboutMe, typeof(CopyPlanAboutMe), nameof(PlanAboutMeDto.Key), nameof(PlanAboutMeDto.Unchanged),
            nameof(PlanAboutMeDto.Title), nameof(PlanAboutMeDto.Body)));
        foreach (var member in new[] { nameof(PlanAboutMeDto.LastReviewed), nameof(PlanAboutMeDto.LastReviewedBy) })
        {
            rules.Add(Withheld(aboutMe, member, PlanParity));
        }

        // -- The manager screens' two deadline lists.
        var smClient = typeof(SmClientDto);
        // This uses CopiedAs because the copy member is named PersonId, as it is for
        // UserDetailDto.Id.
        rules.Add(CopiedAs(smClient, nameof(SmClientDto.Id), typeof(CopyDeadlineClient), nameof(CopyDeadlineClient.PersonId), "The client's id."));
        // DaysPastDeadline is mirrored as a stored value and not marked Computed, so the copy
        // keeps the number as it stood when the copy was built.
        rules.AddRange(Mirror(smClient, typeof(CopyDeadlineClient), nameof(SmClientDto.Name), nameof(SmClientDto.Team),
            nameof(SmClientDto.Clock), nameof(SmClientDto.DeadlineOn), nameof(SmClientDto.DaysPastDeadline)));
        // Every service and agreement member of SmClientDto gets Never with the Services reason;
        // only the identity, team and deadline members reach CopyDeadlineClient.
        foreach (var member in new[]
        {
            nameof(SmClientDto.ServiceTypes), nameof(SmClientDto.InService), nameof(SmClientDto.AuthorisationEnds),
            nameof(SmClientDto.NextAgreementSigned), nameof(SmClientDto.AgreementStep), nameof(SmClientDto.AgreementSince),
            nameof(SmClientDto.AgreementOwed), nameof(SmClientDto.AgreementDocumentId), nameof(SmClientDto.AgreementCreatedOn),
            nameof(SmClientDto.AgreementSignatures), nameof(SmClientDto.YearlyReviewOn),
        })
        {
            rules.Add(Never(smClient, member, Services));
        }

        // The staff deadline list keeps only its id, Name, Position and Team; LastWrote is
        // Withheld.
        var smStaff = typeof(SmStaffDto);
        rules.Add(CopiedAs(smStaff, nameof(SmStaffDto.Id), typeof(CopyDeadlineStaff), nameof(CopyDeadlineStaff.PersonId), "The staff member's id."));
        rules.AddRange(Mirror(smStaff, typeof(CopyDeadlineStaff), nameof(SmStaffDto.Name), nameof(SmStaffDto.Position),
            nameof(SmStaffDto.Team)));
        rules.Add(Withheld(smStaff, nameof(SmStaffDto.LastWrote), "Staff last-wrote times are not in the snapshot (D1 7.3)."));

        // This final pass copies each rule with ForKind set: rules whose Source is
        // ServiceClientDetailsDto get "client", those from ClientDetailsDto get "business", and
        // all others get null. ContainerKinds is read here during Rules' initialisation, so it
        // must be declared above Rules; otherwise it would still be null and TryGetValue would
        // throw.
        return rules.Select(rule => rule with
        {
            ForKind = ContainerKinds.TryGetValue(rule.Source, out var kind) ? kind : null,
        }).ToList();
    }

    /// <summary>
    /// This yields one Copied rule per name, with CopyMember equal to the source member name, so it
    /// fits only members whose copy-side name is the same. With no names it yields nothing. It is
    /// lazy, and the AddRange calls in Build enumerate it at once, including through any
    /// with-expression Select.
    /// </summary>
    private static IEnumerable<CopyFieldRule> Mirror(Type source, Type copyType, params string[] members) =>
        members.Select(member => new CopyFieldRule
        {
            Source = source,
            Member = member,
            Fate = CopyFieldFate.Copied,
            CopyType = copyType,
            CopyMember = member,
        });

    /// <summary>
    /// For a member whose copy-side name differs from its source name. The conversion text is
    /// stored as-is in Conversion, and the other helpers leave Conversion unset.
    /// </summary>
    private static CopyFieldRule CopiedAs(Type source, string member, Type copyType, string copyMember, string conversion) =>
        new()
        {
            Source = source,
            Member = member,
            Fate = CopyFieldFate.Copied,
            CopyType = copyType,
            CopyMember = copyMember,
            Conversion = conversion,
        };

    /// <summary>
    /// Marks a container member as Copied into CopyPerson with CopyMember null; the container's own
    /// members are classified by their own rules. classifiedUnder only feeds the text, so for
    /// ClientDetailsDto it reads "Spread: each member is classified under ClientDetailsDto."
    /// </summary>
    private static CopyFieldRule Spread(Type source, string member, Type classifiedUnder) =>
        new()
        {
            Source = source,
            Member = member,
            Fate = CopyFieldFate.Copied,
            // Not a Copy type at all: the members land as flat CopyPerson properties, so nothing round-trips
            // back into ServiceClientDetailsDto or ClientDetailsDto.
            CopyType = typeof(CopyPerson),
            CopyMember = null,
            Conversion = $"Spread: each member is classified under {classifiedUnder.Name}.",
        };

    /// <summary>
    /// Sets Fate Withheld with a reason and leaves CopyType and CopyMember unset.
    /// </summary>
    private static CopyFieldRule Withheld(Type source, string member, string reason) =>
        new() { Source = source, Member = member, Fate = CopyFieldFate.Withheld, Reason = reason };

    /// <summary>
    /// Built like Withheld except for Fate. The Never fate is what the class summary says no copy
    /// type may carry, however old the copy.
    /// </summary>
    private static CopyFieldRule Never(Type source, string member, string reason) =>
        new() { Source = source, Member = member, Fate = CopyFieldFate.Never, Reason = reason };

    /// <summary>
    /// A computed member is stored as an ordinary Withheld rule carrying ComputedReason; nothing
    /// else in the rule marks it.
    /// </summary>
    private static CopyFieldRule Computed(Type source, string member) =>
        Withheld(source, member, ComputedReason);

    /// <summary>
    /// The list form of Computed: one Withheld rule per name, each with ComputedReason. It is lazy
    /// and is enumerated by the AddRange that receives it.
    /// </summary>
    private static IEnumerable<CopyFieldRule> ComputedAll(Type source, params string[] members) =>
        members.Select(member => Computed(source, member));

    /// <summary>Every group type, by the kind it keeps under (Copy.cs's group header).</summary>
    public static IReadOnlyDictionary<Type, string> ContainerKinds { get; } = new Dictionary<Type, string>
    {
        [typeof(ServiceClientDetailsDto)] = "client",
        [typeof(ClientDetailsDto)] = "business",
    };

    /// <summary>Every source object's reader type in Copy (one each).</summary>
    public static IReadOnlyDictionary<Type, Type> CopyTypes { get; } = new Dictionary<Type, Type>
    {
        [typeof(PhoneNumberDto)] = typeof(CopyPhoneNumber),
        [typeof(EmailAddressDto)] = typeof(CopyEmailAddress),
        [typeof(UserLanguageDto)] = typeof(CopyLanguageDetail),
        [typeof(UserTeamDto)] = typeof(CopyTeam),
        [typeof(UserAlertDto)] = typeof(CopyAlert),
        [typeof(ContactDto)] = typeof(CopyContact),
        [typeof(MeetingPlaceDto)] = typeof(CopyMeetingPlace),
        [typeof(HealthEntryDto)] = typeof(CopyHealthEntry),
        [typeof(ClientAllergyDto)] = typeof(CopyAllergy),
        [typeof(PersonNoteDto)] = typeof(CopyNote),
        [typeof(ClientPlanReadDto)] = typeof(CopyPlan),
        [typeof(PlanReviewDto)] = typeof(CopyPlanReview),
        [typeof(PlanParticipantDto)] = typeof(CopyPlanParticipant),
        [typeof(PlanMeetingDto)] = typeof(CopyPlanMeeting),
        [typeof(PlanTriggerDto)] = typeof(CopyPlanTrigger),
        [typeof(PlanVoiceDto)] = typeof(CopyPlanVoice),
        [typeof(PlanSummaryDto)] = typeof(CopyPlanSummary),
        [typeof(PlanOutcomeCountsDto)] = typeof(CopyPlanOutcomeCounts),
        [typeof(PlanReviewDomainDto)] = typeof(CopyPlanReviewDomain),
        [typeof(PlanReviewGoalDto)] = typeof(CopyPlanReviewGoal),
        [typeof(PlanReviewRiskDto)] = typeof(CopyPlanReviewRisk),
        [typeof(PlanDomainDto)] = typeof(CopyPlanDomain),
        [typeof(PlanGoalDto)] = typeof(CopyPlanGoal),
        [typeof(PlanLadderDto)] = typeof(CopyPlanLadder),
        [typeof(PlanMilestoneDto)] = typeof(CopyPlanMilestone),
        [typeof(PlanRiskDto)] = typeof(CopyPlanRisk),
        [typeof(PlanRoutineDto)] = typeof(CopyPlanRoutine),
        [typeof(PlanAboutMeDto)] = typeof(CopyPlanAboutMe),
        [typeof(SmClientDto)] = typeof(CopyDeadlineClient),
        [typeof(SmStaffDto)] = typeof(CopyDeadlineStaff),
    };

    /// <summary>The source types the tests walk, in declaration order.</summary>
    public static IReadOnlyList<Type> SourceTypes { get; } =
    [
        typeof(UserDetailDto), typeof(StaffDetailsDto), typeof(ServiceClientDetailsDto), typeof(ClientDetailsDto),
        typeof(ContactDto), typeof(PhoneNumberDto), typeof(EmailAddressDto), typeof(UserLanguageDto),
        typeof(UserTeamDto), typeof(UserAlertDto), typeof(MeetingPlaceDto), typeof(HealthEntryDto), typeof(ClientAllergyDto),
        typeof(PersonNoteDto), typeof(ClientPlanReadDto), typeof(PlanReviewDto), typeof(PlanDraftDto),
        typeof(PlanParticipantDto), typeof(PlanMeetingDto), typeof(PlanTriggerDto), typeof(PlanVoiceDto),
        typeof(PlanSummaryDto), typeof(PlanOutcomeCountsDto), typeof(PlanReviewDomainDto), typeof(PlanReviewGoalDto),
        typeof(PlanReviewRiskDto), typeof(PlanDomainDto), typeof(PlanGoalDto), typeof(PlanLadderDto),
        typeof(PlanMilestoneDto), typeof(PlanRiskDto), typeof(PlanRoutineDto), typeof(PlanAboutMeDto),
        typeof(SmClientDto), typeof(SmStaffDto),
    ];

    /// <summary>Every classified member, in the order Build adds them.</summary>
    public static IReadOnlyList<CopyFieldRule> Rules { get; } = Build();

    /// <summary>
    /// Indexes Rules by (source type, member name) for For. Lookups are case-sensitive because the
    /// string parts compare with the default comparer. ToDictionary throws on a repeated pair,
    /// which fails the class's initialisation on first use. It must be declared after Rules, or it
    /// would read Rules while that is still null.
    /// </summary>
    private static readonly Dictionary<(Type, string), CopyFieldRule> ByMember =
        Rules.ToDictionary(rule => (rule.Source, rule.Member));
}
