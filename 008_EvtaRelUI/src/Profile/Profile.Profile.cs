/*
 * Builds the view model for one user's profile page from an already-loaded user detail, the card's
 * routing band, the meeting places, the review tiles and the viewer's access holds. Build runs
 * through the record in a fixed order: headline tiles, identity fields, language and ethnicity
 * chips, email and phone rows, the preference line, places, teams, the support network and the
 * review tiles. It then packs these, with derived counts and titles, into one ProfileInformation.
 * Contact records held in a client's own name are folded into the client's addresses and numbers,
 * and they stay in the network only when they add something. OwnPhones supplies a contact's
 * numbers in a fixed order to the contact rows, the duplicate test and the network facts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.People;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Derives what the page shows from the detail a screen has already loaded.
/// Pure so it can be checked without rendering.
/// </summary>
public sealed record ProfileInformation(
    string IdentityCardTitle,
    int IdentityFieldCount,
    IReadOnlyList<ProfileTile> Tiles,
    IReadOnlyList<ProfileField> IdentityFields,
    IReadOnlyList<ProfileChip> Languages,
    IReadOnlyList<ProfileChip> Ethnicities,
    IReadOnlyList<ContactPointRow> Emails,
    IReadOnlyList<ContactPointRow> Phones,
    string PreferencesFieldLabel,
    string? PreferredCommunication,
    int ContactCount,
    string? MapsValue,
    IReadOnlyList<PlaceRow> Places,
    IReadOnlyList<TeamRow> Teams,
    string NetworkTitle,
    IReadOnlyList<NetworkRow> Network,
    string ReviewCardTitle,
    IReadOnlyList<ProfileTile> ReviewTiles,
    bool ShowReview,
    bool ShowHrCrossReference,
    string? ReviewLockedSection = null,
    string? MailMerges = null,
    bool ContactWithheld = false,
    string? ContactLockedSection = null,
    bool ReadsOwn = false)
{
    /// <summary>What shows instead of a withheld phone or address — their reason, not their number.</summary>
    public const string ContactNotOpen = "Not open to you. Ask your manager if you need to contact them.";

    /// <summary><see cref="ContactNotOpen"/>, shortened when they are the one reading it.</summary>
    public string ContactNotOpenLine => ReadsOwn ? "Not open to you" : ContactNotOpen;

    /// <summary>Whether the contact card's preferences block has anything to show.</summary>
    public bool HasPreferredCommunication => !string.IsNullOrEmpty(PreferredCommunication);

    /// <summary>Whether the support network's preference strip would have anything to replace.</summary>
    public bool HasPreferences => HasPreferredCommunication || MailMerges is not null;

    /// <summary>
    /// Derives the page from one user detail and the records around it.
    /// </summary>
    /// <param name="user">The record.</param>
    /// <param name="band">
    /// How the card is routed; a rerouted card rings and writes through its contact.
    /// </param>
    /// <param name="places">Meeting places, as the caller loads them.</param>
    /// <param name="reviewTiles">
    /// Tiles for whichever review applies to this view — staff or service.
    /// </param>
    /// <param name="access">Which holds this viewer is under; its viewer is who is looking.</param>
    public static ProfileInformation Build(
        UserDetailDto user, ProfileBand band, List<MeetingPlaceDto> places,
        List<ProfileTile> reviewTiles, ProfileAccess access)
    {
        var staff = user.StaffDetails;
        // May be null; every later read goes through ?. so a client without service details still
        // builds.
        var contactDetail = user.ServiceClientDetails;
        // Two separate type tests: a user who is neither Staff nor Client gets no staff-only or
        // client-only parts, and falls into the non-client branches below.
        var staffRow = user.UserType == UserType.Staff;
        var isClient = user.UserType == UserType.Client;
        // Reading your own card changes the wording, not the fields.
        var own = access.ViewerUserId == user.Id;
        // Only a client's contact section can be locked, but any card is withheld when the record
        // itself says so.
        var contactLocked = isClient && access.IsLocked("contact");
        var withheld = user.ContactWithheld || contactLocked;
        // A rerouted card is rung through its contact, so the number that gets
        // rung is not always the one on their own record.
        var workAvailable = band.IsRerouted ? user.EffectivePhone : user.PrimaryPhone;
        // The line under the number joins the contact's name, relationship and "support network"
        // for a rerouted card with a via name. Otherwise it shows the humanized type of the first
        // primary phone, or null when no phone is marked primary.
        var workVia = band.IsRerouted && !string.IsNullOrEmpty(band.ViaName)
            ? ProfileFormat.JoinMeta(band.ViaName!, band.ViaRelationship, "support network")
            : user.PhoneNumbers.FirstOrDefault(p => p.IsPrimary) is { } primaryPhone
                ? ProfileFormat.Humanize(primaryPhone.Type.ToString())
                : null;
        // Only a rerouted client's tile carries the via name as its last argument.
        var workVia_detail = isClient && band.IsRerouted ? band.ViaName : null;
        var ringLabel = own ? "Number we ring first" : "Ring first";

        // The ring tile always comes first, and withheld is checked before the number, so a
        // withheld number never reaches the tile or its "call" link.
        var tiles = new List<ProfileTile>
        {
            withheld
                ? new ProfileTile(ringLabel, "Not open to you", null, null, BadgeTone.Neutral)
                : workAvailable is { Length: > 0 }
                    ? new ProfileTile(ringLabel, workAvailable!, workVia, null, BadgeTone.Neutral, true, "call", workAvailable, null, workVia_detail)
                    : new ProfileTile(ringLabel, "Not recorded", null, null, BadgeTone.Neutral),
        };

        // Stays null when there is no active place, and is returned as MapsValue.
        string? maps = null;
        // The pick is an active place, default before non-default (descending on a bool puts true
        // first), then the lowest DisplayOrder. An active default at order 5 beats an active
        // non-default at order 1.
        var place = places
            .Where(p => p.IsActive)
            .OrderByDescending(p => p.IsDefault)
            .ThenBy(p => p.DisplayOrder)
            .FirstOrDefault();
        if (place is not null)
        {
            // "12 High St" with postcode "1010" gives "12 High St 1010"; an empty postcode adds
            // nothing.
            maps = place.DisplayAddress + (string.IsNullOrEmpty(place.PostCode) ? "" : " " + place.PostCode);
            // The tile shows the street; its link carries the full address.
            if (isClient)
            {
                // Falls back to the whole display address when no first address line is held.
                var street = string.IsNullOrEmpty(place.AddressLine1) ? place.DisplayAddress : place.AddressLine1!;
                // The parts are the suburb, then "City PostCode" when both are non-empty, else
                // whichever of City or PostCode is not null.
                var lines = ProfileFormat.JoinParts(
                    ", ",
                    place.Suburb,
                    place.City is { Length: > 0 } && place.PostCode is { Length: > 0 }
                        ? place.City + " " + place.PostCode
                        : place.City ?? place.PostCode);
                // The link value is the full maps address, and the last argument carries the
                // suburb only when it is non-empty.
                tiles.Add(new ProfileTile("Address", street, lines, null, BadgeTone.Neutral, true, "maps", maps, null, place.Suburb is { Length: > 0 } ? place.Suburb : null));
            }
        }
        else if (isClient)
        {
            // A client always gets an Address tile; staff get none when no place is active.
            tiles.Add(new ProfileTile("Address", "Not recorded", null, null, BadgeTone.Neutral));
        }

        // The tile's flag is true only when a role name is held.
        if (staffRow)
            tiles.Add(new ProfileTile("Role", ProfileFormat.Text(user.RoleName), null, null, BadgeTone.Neutral, !string.IsNullOrEmpty(user.RoleName)));

        // The headline takes only the first review tile; the full list goes to ReviewTiles further
        // down.
        if (access.StaffReviewAccess)
            tiles.Add(reviewTiles.FirstOrDefault() ?? new ProfileTile("Next review", "Not recorded", null, null, BadgeTone.Neutral));

        if (isClient)
        {
            // The meta line joins the primary team with the lead support worker; the final
            // argument is "teams".
            var supervisor = user.SupervisorName;
            var team = user.Teams.FirstOrDefault(t => t.IsPrimaryTeam)?.TeamName;
            tiles.Add(new ProfileTile(
                "Coordinator",
                ProfileFormat.Text(supervisor),
                ProfileFormat.JoinMeta(
                    team,
                    contactDetail?.LeadSupportWorkerName is { Length: > 0 } worker ? "lead support worker " + worker : null),
                null,
                BadgeTone.Neutral,
                !string.IsNullOrEmpty(supervisor),
                null,
                null,
                "teams"));
        }
        else
        {
            // A new account sits in no team yet, and the tile says so.
            var team = user.Teams.FirstOrDefault(t => t.IsPrimaryTeam)?.TeamName
                       ?? user.Teams.FirstOrDefault()?.TeamName;
            // The flag follows whether any team name was found, primary or otherwise.
            tiles.Add(new ProfileTile(
                "Team & manager",
                ProfileFormat.Text(team),
                user.SupervisorName is { Length: > 0 } manager ? "Reports to " + manager : null,
                null,
                BadgeTone.Neutral,
                !string.IsNullOrEmpty(team)));
        }

        // The other name only shows when it differs: the same name twice says nothing.
        var fields = new List<ProfileField> { ProfileFormat.Field("Full name", user.FullName) };
        // The compare ignores case, so "jane smith" beside "Jane Smith" adds no row.
        var known = user.AlsoKnownAs;
        if (known is { Length: > 0 } && !string.Equals(known, user.FullName, StringComparison.OrdinalIgnoreCase))
            fields.Add(new ProfileField("Legal name", known, null, true));

        // Added even when no title is set; Field receives null then.
        fields.Add(ProfileFormat.Field("Title", user.Title?.ToString()));

        if (access.DetailsAccess)
        {
            // Without details access the row is left out altogether. With it, a usable date shows
            // the day and the age, and otherwise the withheld flag chooses between "Not open to
            // you" and "Not recorded".
            fields.Add(ProfileFormat.RealDate(user.DateOfBirth) is { } dob
                ? new ProfileField("Date of birth", ProfileFormat.Day(dob), $"· {ProfileFormat.Age(dob)}", true)
                : new ProfileField("Date of birth", user.DateOfBirthWithheld ? "Not open to you" : "Not recorded"));
        }

        // Free text is used as written only when Gender is Other and text is present; otherwise
        // the enum name is humanized, or null when unset.
        var gender = user.Gender == Gender.Other && !string.IsNullOrEmpty(user.OtherGender)
            ? user.OtherGender
            : user.Gender?.ToString() is { } g ? ProfileFormat.Humanize(g) : null;
        fields.Add(ProfileFormat.Field("Gender", gender));

        if (staffRow)
            fields.Add(ProfileFormat.Field("Office", user.OfficeName));

        if (isClient)
        {
            // The NHI number is shown only under details access, like the date of birth.
            if (access.DetailsAccess)
                fields.Add(ProfileFormat.Field("NHI", contactDetail?.NHINumber));

            // Uses StartDate when RealDate accepts it, otherwise falls back to CreatedAt, so this
            // row always has a day.
            fields.Add(new ProfileField("Client since", ProfileFormat.Day(ProfileFormat.RealDate(user.StartDate) ?? user.CreatedAt), null, true));

            // Skipped when the flag is unknown; a known false shows "No".
            if (contactDetail?.HasTotalMobilityCard is { } mc)
                fields.Add(new ProfileField("Total Mobility card", mc ? "Yes" : "No", null, true));
        }

        // Empty without details access. Detailed entries win, and the plain names are used only
        // when there are no detailed ones.
        var languages = !access.DetailsAccess
            ? new List<ProfileChip>()
            : user.LanguageDetails.Count > 0
                ? user.LanguageDetails.Select(l => new ProfileChip(
                        l.Name,
                        ProfileFormat.Humanize(l.ProficiencyLevel.ToString()),
                        l.IsInterpreterCertified ? "Interpreter certified" : null))
                    .ToList()
                : user.Languages.Select(l => new ProfileChip(l)).ToList();

        var ethnicities = !access.DetailsAccess
            ? new List<ProfileChip>()
            : user.Ethnicities.Select(e => new ProfileChip(e)).ToList();

        // isClientOwn is false for every non-client. isPrimary skips rows in the client's own
        // name, so a self row marked primary cannot become the reflected contact.
        var clientNames = new ClientOwnContact.Names(user.FirstName, user.LastName, user.FullName, user.AlsoKnownAs);
        bool isClientOwn(ContactDto c) => isClient && ClientOwnContact.IsTheClient(c.IsSelf, c.Name, clientNames);
        bool isPrimary(ContactDto c) => c.IsPrimaryContact && !isClientOwn(c);

        // A client's primary contact is reflected at the top of their own
        // addresses and numbers, or whoever the card is rerouted through.
        var primary = user.Contacts.FirstOrDefault(isPrimary);
        // Staff never get reflected rows; a client does when a primary contact exists or the card
        // is rerouted.
        var reflected = isClient && (primary is not null || band.IsRerouted);
        // Falls back to the band's via name, then the fixed "Primary contact".
        var reflectedName = primary?.Name ?? band.ViaName ?? "Primary contact";
        var reflectedRelationship = primary?.RelationshipDisplay ?? band.ViaRelationship;
        // Without a primary contact, as on a rerouted card with none, the user's effective email
        // and phone stand in.
        var reflectedEmail = primary?.Email is { Length: > 0 } primaryEmail ? primaryEmail : user.EffectiveEmail;
        // Tried in the order mobile, home, work; ?? passes over null values only.
        var reflectedPhone = primary?.MobilePhone ?? primary?.HomePhone ?? primary?.WorkPhone ?? user.EffectivePhone;
        // Once a reflected row holds "Primary", the client's own primary rows are badged "Client's
        // own" instead.
        var ownBadge = reflected ? "Client's own" : "Primary";
        var hasReflectedEmail = reflected && !string.IsNullOrEmpty(reflectedEmail);

        var emails = new List<ContactPointRow>();
        if (hasReflectedEmail)
            emails.Add(new ContactPointRow(reflectedName, "Primary", reflectedRelationship, reflectedEmail!, true, true, "First address to write to — held on their contact record", "Support network"));
        foreach (var email in user.Emails.OrderByDescending(e => e.IsPrimary).ThenBy(e => e.DisplayOrder))
            emails.Add(new ContactPointRow(ProfileFormat.Humanize(email.Type.ToString()), email.IsPrimary ? ownBadge : null, email.Label, email.Email, true, false, null, null));
        // The account's single Email is a fallback, used only when no email entries were added.
        // With a reflected row the count to match is 1, so a reflected row plus zero entries still
        // adds it.
        if (emails.Count == (hasReflectedEmail ? 1 : 0) && !string.IsNullOrEmpty(user.Email))
            emails.Add(new ContactPointRow("Personal", ownBadge, null, user.Email, true, false, null, null));

        var phones = new List<ContactPointRow>();
        // Unlike emails, phones have no single-field fallback.
        if (reflected && !string.IsNullOrEmpty(reflectedPhone))
            phones.Add(new ContactPointRow(reflectedName, "Primary", reflectedRelationship, reflectedPhone, false, true, "First number to ring — held on their contact record", "Support network"));
        foreach (var phone in user.PhoneNumbers.OrderByDescending(p => p.IsPrimary).ThenBy(p => p.DisplayOrder))
            phones.Add(new ContactPointRow(ProfileFormat.Humanize(phone.Type.ToString()), phone.IsPrimary ? ownBadge : null, phone.Label, phone.Number, false, false, null, null));

        // Snapshots taken before the self-held rows below are added and excluding reflected rows,
        // so addsToOwn compares only against the account's own values.
        var ownNumbers = phones.Where(p => !p.IsReflected).Select(p => p.Value).ToList();
        var ownAddresses = emails.Where(e => !e.IsReflected).Select(e => e.Value).ToList();

        // A contact row held in the client's own name adds what their account
        // does not already say.
        foreach (var contact in user.Contacts.Where(isClientOwn))
        {
            var rowEmail = contact.Email;
            // Added only when no existing row matches under SameEmail. It is badged "Primary" only
            // if no row already carries that badge.
            if (!string.IsNullOrEmpty(rowEmail) && !emails.Any(e => ClientOwnContact.SameEmail(e.Value, rowEmail)))
                emails.Add(new ContactPointRow("Email", emails.Any(e => e.BadgeLabel == "Primary") ? null : "Primary", null, rowEmail, true, true, "Held on the record in their own name under Support network", null));

            foreach (var (kind, number) in OwnPhones(contact))
            {
                // Each number is checked on its own under SamePhone, with the same "Primary" badge
                // rule as emails.
                if (!phones.Any(p => ClientOwnContact.SamePhone(p.Value, number)))
                    phones.Add(new ContactPointRow(kind, phones.Any(p => p.BadgeLabel == "Primary") ? null : "Primary", null, number, false, true, "Held on the record in their own name under Support network", null));
            }
        }

        // A rerouted card with a via name appends ", through" and the name; an unset preference
        // gives null.
        var preferred = user.PreferredCommunication is { } preference
            ? band.IsRerouted && !string.IsNullOrEmpty(band.ViaName)
                ? ProfileFormat.Humanize(preference.ToString()) + ", through " + band.ViaName
                : ProfileFormat.Humanize(preference.ToString())
            : null;

        // Same filter and order as the place picked for maps, so the first row is that place. The
        // fourth value is true when the place has no UserId, and the title falls back to the
        // suburb when it only repeats the type label.
        var placeRows = places
            .Where(p => p.IsActive)
            .OrderByDescending(p => p.IsDefault)
            .ThenBy(p => p.DisplayOrder)
            .Select(p => new PlaceRow(
                p.Id,
                p.TypeLabel,
                p.IsDefault,
                !p.UserId.HasValue,
                p.DisplayTitle != p.TypeLabel ? p.DisplayTitle : p.Suburb,
                p.DisplayAddress + (string.IsNullOrEmpty(p.PostCode) ? "" : " " + p.PostCode))
            {
                // Codes are copied only with access. CodesLocked is true only when the viewer
                // lacks access and the place marks its codes locked.
                Codes = access.AccessCodesAccess ? p.AccessCodes : new List<MeetingPlaceAccessCodeDto>(),
                CodesLocked = !access.AccessCodesAccess && p.AccessCodesLocked,
            })
            .ToList();

        // Primary team first, then by name; only the primary team's meta names the supervisor.
        var teams = user.Teams
            .OrderByDescending(t => t.IsPrimaryTeam)
            .ThenBy(t => t.TeamName)
            .Select(t => new TeamRow(
                ProfileFormat.JoinMeta(
                    t.IsPrimaryTeam ? "Primary team" : "Team",
                    t.IsPrimaryTeam && !string.IsNullOrEmpty(user.SupervisorName) ? "led by " + user.SupervisorName : null,
                    "joined " + ProfileFormat.Month(t.JoinedAt)),
                t.TeamName,
                t.IsPrimaryTeam))
            .ToList();

        // The client's own row stays in the network only when it holds a number
        // or address their account does not already carry.
        bool addsToOwn(ContactDto c) =>
            OwnPhones(c).Any(p => !ownNumbers.Any(n => ClientOwnContact.SamePhone(p.Value, n)))
            || (!string.IsNullOrEmpty(c.Email) && !ownAddresses.Any(a => ClientOwnContact.SameEmail(c.Email!, a)));

        // Contacts not held in the client's own name always stay; for self rows StaysInNetwork
        // decides from these three facts.
        bool inNetwork(ContactDto c) =>
            !isClientOwn(c)
            || ClientOwnContact.StaysInNetwork(addsToOwn(c), c.IsEmergencyContact, c.HasDecisionMakingAuthority);

        NetworkRow toNetworkRow(ContactDto contact)
        {
            // A self row shows as "The client" with no facts, and its primary flag is forced to
            // false.
            if (isClientOwn(contact))
                return new NetworkRow(contact.Id, "The client", contact.IsEmergencyContact, false, contact.HasDecisionMakingAuthority, contact.Notes, contact.Name ?? "Unnamed", Array.Empty<ContactFact>());

            // Facts follow OwnPhones order, then the email last.
            var facts = new List<ContactFact>();
            foreach (var (label, value) in OwnPhones(contact))
                facts.Add(new ContactFact(label, value));
            if (!string.IsNullOrEmpty(contact.Email))
                facts.Add(new ContactFact("Email", contact.Email!));
            return new NetworkRow(contact.Id, contact.RelationshipDisplay ?? "Contact", contact.IsEmergencyContact, contact.IsPrimaryContact, contact.HasDecisionMakingAuthority, contact.Notes, contact.Name ?? "Unnamed", facts);
        }

        // false sorts before true, so the client's own row comes last, after primary, then
        // emergency contacts, then name order.
        var network = user.Contacts
            .Where(inNetwork)
            .OrderBy(c => isClientOwn(c))
            .ThenByDescending(c => c.IsPrimaryContact)
            .ThenByDescending(c => c.IsEmergencyContact)
            .ThenBy(c => c.Name)
            .Select(c => toNetworkRow(c))
            .ToList();

        // Without review tiles both review cards still show, as not recorded.
        var review = reviewTiles.Count > 0
            ? reviewTiles
            : new List<ProfileTile>(2)
            {
                new("Next review", "Not recorded", null, null, BadgeTone.Neutral),
                new("Last review", "Not recorded", null, null, BadgeTone.Neutral),
            };

        // A client's own identity card is "Your details".
        var identityTitle = isClient
            ? (own ? "Your details" : "Identity & client details")
            : "Identity";

        // Names the section whose lock is reported as ReviewLockedSection.
        var reviewSection = isClient ? "reviews" : "staffreviews";

        // IdentityFieldCount is tiles plus fields plus 2: a client with three tiles and four
        // fields gives 9. ContactCount adds one for a preference, so two emails, one phone and a
        // preference give 4. ShowHrCrossReference needs a staff user and HR access.
        return new ProfileInformation(
            identityTitle,
            tiles.Count + fields.Count + 2,
            tiles,
            fields,
            languages,
            ethnicities,
            emails,
            phones,
            isClient ? "Preferred channel" : "Preferred communication",
            preferred,
            emails.Count + phones.Count + (preferred is null ? 0 : 1),
            maps,
            placeRows,
            teams,
            isClient ? "Support network" : "Emergency contacts",
            network,
            isClient ? "Service review" : "Staff review",
            review,
            access.StaffReviewAccess,
            staffRow && access.HrAccess,
            access.IsLocked(reviewSection) ? reviewSection : null,
            user.MailMerges,
            withheld,
            contactLocked ? "contact" : null,
            own);
    }

    /// <summary>
    /// A contact's phones, mobile first, then work, then home, each with its label.
    /// </summary>
    internal static IEnumerable<(string Label, string Value)> OwnPhones(ContactDto c)
    {
        // Yields lazily and skips empty numbers, so a contact with none yields nothing.
        if (!string.IsNullOrEmpty(c.MobilePhone)) yield return ("Mobile", c.MobilePhone!);
        if (!string.IsNullOrEmpty(c.WorkPhone)) yield return ("Work", c.WorkPhone!);
        if (!string.IsNullOrEmpty(c.HomePhone)) yield return ("Home", c.HomePhone!);
    }
}
