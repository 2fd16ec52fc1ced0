/*
 * Builds the editor windows for adding, changing and removing a person's contacts, for raising a
 * staff termination request, and for opening a new service-line referral for a client whose
 * earlier line has ended. Each Build method returns false when the window cannot be built.
 * Otherwise it fills Items with form rows, sets the header and stores a _commit delegate, which
 * returns null on success or a message to show. Contact saves and removals read the person's
 * contacts afresh and write the whole list back. The referral flow depends on teams, service types
 * and NASCs already being loaded into shared fields, and checks that before it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>Append or change a contact.</summary>
    private bool BuildContact(UserDetailDto user, string key)
    {
        // Service clients get a support network with primary-contact, authority and mail-merge
        // fields; everyone else gets emergency contacts only.
        bool isClient = user.UserType == UserType.ServiceClient;
        // The key "new" adds a contact. Any other key is read as a contact id, and the method
        // returns false when that id is not among the user's contacts.
        bool isNew = key == "new";
        var contact = isNew ? null : user.Contacts.FirstOrDefault(c => c.Id == int.Parse(key));
        if (!isNew && contact == null) { return false; }

        IsWide = true;
        MarkAdd(isNew);
        // The heading uses the contact's name when it is non-empty, and falls back to "Contact"
        // for an existing contact with no name.
        SetHead(isNew ? (isClient ? "Add to the support network" : "Add an emergency contact") : contact!.Name is { Length: > 0 } heading ? heading : "Contact",
            isClient ? "Someone in this person's care network." : "Who to reach in an emergency.",
            isClient ? "The primary contact is who the profile routes calls through." : "The emergency contact has to be a family relationship.");
        // Only an existing contact gets a Remove action. Its key names the contact id for the
        // removal window.
        if (!isNew) Ending("Remove", $"remove-contact:{contact!.Id}");

        var name = new TextField("Name", contact?.Name, required: true);
        var relationship = new SelectField("Relationship", RelationshipOptions.Select(r => r.Display()).ToList(),
            selected: contact?.Relationship is { } r && r != RelationshipType.PreferNotToSay ? r.Display() : null,
            required: true);
        var relationshipOther = new TextField("Relationship, in words", contact?.RelationshipOther,
            hint: "Only used by the three \"Other\" relationships.");
        var mobile = new TextField("Mobile", contact?.MobilePhone);
        var work = new TextField("Work phone", contact?.WorkPhone);
        var home = new TextField("Home phone", contact?.HomePhone);
        var email = new TextField("Email", contact?.Email);
        // Both new contacts and contacts without the flag start on PrimaryNo rather than "Yes".
        var emergency = new SelectField("Emergency contact", YesNo, selected: contact?.IsEmergencyContact == true ? "Yes" : PrimaryNo,
            hint: "One per person, family only.");
        var primaryContact = new SelectField("Primary contact", YesNo, selected: contact?.IsPrimaryContact == true ? "Yes" : PrimaryNo,
            hint: "Calls and email for this client route through them.");
        var epa = new SelectField("Decision-making authority", YesNo, selected: contact?.HasDecisionMakingAuthority == true ? "Yes" : PrimaryNo);
        var notes = new AreaField("Notes", contact?.Notes);

        SelectField? mailMerges = null;
        // Clients only. For an existing contact the field appears only when that contact has a
        // MailMerges value. For a new contact it appears only when the person's own MailMerges is
        // set, and then it starts on "Wanted" whatever that value is.
        if (isClient && (contact?.MailMerges ?? (isNew ? user.MailMerges : null)) is { } merges)
        {
            mailMerges = new SelectField(
                "Mail merges",
                Raldalio.Core.Comms.MailMergeChoice.All.ToArray(),
                selected: isNew ? "Wanted" : merges);
            mailMerges.AsSegments = true;
        }

        Items.Add(new GroupHead("Who"));
        Items.Add(new FieldRow(name));
        Items.Add(new FieldRow(relationship, relationshipOther));
        Items.Add(new GroupHead("Reach them"));
        Items.Add(new FieldRow(mobile, work));
        Items.Add(new FieldRow(home, email));
        Items.Add(new GroupHead("Role"));
        // Non-clients see a locked placeholder instead of primaryContact. The field is still
        // built, and it still supplies IsPrimaryContact at commit from the value it was built
        // with.
        Items.Add(new FieldRow(emergency, isClient ? primaryContact : new LockedField("Primary contact", "Service clients only.")));
        if (isClient) Items.Add(new FieldRow(epa));
        if (mailMerges != null) Items.Add(new FieldRow(mailMerges));
        Items.Add(new GroupHead("Notes"));
        Items.Add(new FieldRow(notes));

        if (isClient)
        {
            // Only clients get a pre-save question. The primary-contact clash is checked first, so
            // when both flags clash only the primary prompt is returned. A null result means there
            // is nothing to ask.
            _confirmSave = () =>
            {
                string? prompt = null;
                if (primaryContact.IsChecked
                    && user.Contacts.FirstOrDefault(c => c.IsPrimaryContact && c.Id != contact?.Id) is { } taken)
                {
                    prompt = $"{taken.Name} is the primary contact now. Saving this keeps {taken.Name} on the record and sets two of them, and the Call and Email buttons in the header route to whoever holds the switch most recently changed.";
                }
                else if (emergency.IsChecked
                    && user.Contacts.FirstOrDefault(c => c.IsEmergencyContact && c.Id != contact?.Id) is { } emergencyHeld)
                {
                    prompt = (isNew ? "A new emergency contact is being added as" : "This person is being made")
                        + $" an emergency contact, and {emergencyHeld.Name} already is. Call and Email at the top of the profile use the contact marked primary unless this client has one, so going through {emergencyHeld.Name} is about who is written down to be called first, not about what those buttons do.";
                }
                return prompt;
            };
        }

        _commit = async () =>
        {
            var request = new CreateContactRequest(
                UserId: user.Id,
                ContactId: contact?.Id ?? 0,
                Name: name.Blank!,
                Relationship: relationship.SelectedIndex < 0 ? null : RelationshipOptions[relationship.SelectedIndex],
                RelationshipOther: relationshipOther.Blank,
                MobilePhone: mobile.Blank, WorkPhone: work.Blank, HomePhone: home.Blank, Email: email.Blank,
                IsEmergencyContact: emergency.IsChecked,
                IsPrimaryContact: primaryContact.IsChecked,
                HasDecisionMakingAuthority: isClient ? epa.IsChecked : contact?.HasDecisionMakingAuthority ?? false,
                Notes: notes.Blank,
                MailMerges: mailMerges != null ? mailMerges.Text : contact?.MailMerges);

            try
            {
                // Any failure, including an unreadable record, becomes a message through Refused
                // instead of escaping the window.
                await CreateOrUpdateContactAsync(_apiClient, request);
                return null;
            }
            catch (Exception ex) { return Refused(ex); }
        };

        return true;
    }

    /// <summary>Raise a termination. A request against an employee, not a change to them, so nothing about the employee changes until someone in Payroll confirms it.</summary>
    private bool BuildTermination(UserDetailDto user)
    {
        // Only Staff records can have a termination raised. For any other user type the window is
        // not built.
        if (user.UserType != UserType.Staff) { return false; }

        Eyebrow = "Request";
        SaveLabel = "Request termination";
        SetHead($"Request termination",
            $"Raises a request against {user.FirstName}'s record. It does not terminate them.",
            "Payroll confirms it in the Payroll centre, and that closes the employment record. Sign-in ends the day after the effective date, or an hour after their last shift if that is later, whether or not it has been confirmed. Shifts after the effective date go to cover as soon as you save. Withdrawing the request does not get back a shift someone else has since filled.");

        var effective = new DateField("Effective date", required: true, hint: "Their last day.");
        var reason = new AreaField("Reason", hint: "Shown verbatim to whoever confirms.", required: true);

        Items.Add(new FieldRow(effective));
        Items.Add(new FieldRow(reason));

        _commit = async () =>
        {
            // A date that does not parse and an empty date both give the same message.
            if (!effective.TryParse(out var when) || when is not { } date) { return "Give the date the termination takes effect."; }
            // A null Blank is taken as no reason given. The value actually sent is reason.Value.
            if (reason.Blank is null) { return "Give the reason for the termination."; }
            // This commit has no try/catch, so an exception from the request propagates to whoever
            // runs _commit.
            await _apiClient.RequestTerminationAsync(user.Id, date, reason.Value);
            return null;
        };

        return true;
    }

    /// <summary>Remove a contact.</summary>
    private bool BuildContactRemove(UserDetailDto user, string key)
    {
        // Returns false when the contact is no longer on the loaded record, so no window opens for
        // a missing contact.
        var contact = user.Contacts.FirstOrDefault(c => c.Id == int.Parse(key));
        if (contact == null) { return false; }
        bool isClient = user.UserType == UserType.ServiceClient;
        // Uses the preferred name when it is non-empty, otherwise the first name, in every
        // sentence below.
        string who = user.PreferredName is { Length: > 0 } p ? p : user.FirstName;
        string name = contact.Name is { Length: > 0 } n ? n : "This contact";

        Confirm("Remove", "Remove this contact", destructive: true);

        string role = contact.RelationshipDisplay is { Length: > 0 } rel ? rel : "Contact";
        SetHead(name,
            isClient ? $"From {who}'s support network." : $"{role} · {who}'s emergency contact.",
            "Their details were held on this record only, so they go with them. Anything written about them in notes and alerts stays exactly as written.");

        Items.Add(new FieldRow(new LockedField("Person", $"{name} · {role}")));

        var reach = new List<string>();
        // Shows at most one phone, in the order mobile, then home, then work, plus the email when
        // there is one. For example, a contact with a work phone and an email shows "work ·
        // email".
        if (contact.MobilePhone is { Length: > 0 }) { reach.Add(contact.MobilePhone); }
        else if (contact.HomePhone is { Length: > 0 }) { reach.Add(contact.HomePhone); }
        else if (contact.WorkPhone is { Length: > 0 }) { reach.Add(contact.WorkPhone); }
        if (contact.Email is { Length: > 0 }) { reach.Add(contact.Email); }
        Items.Add(new FieldRow(new LockedField("Reach them", reach.Count > 0 ? string.Join(" · ", reach) : "Nothing recorded")));

        if (isClient)
        {
            Items.Add(new FieldRow(new LockedField("Permissions",
                contact.HasDecisionMakingAuthority ? "Enduring power of attorney in place" : "None recorded")));
        }

        Items.Add(new GroupHead("What changes"));

        if (isClient)
        {
            // Used only when the contact being removed is not the primary. It names the other
            // contact who holds the primary flag, if any.
            var fallback = user.Contacts.FirstOrDefault(c => c.IsPrimaryContact && c.Id != contact.Id);
            Items.Add(new FieldRow(new LockedField("Primary contact",
                contact.IsPrimaryContact
                    ? "Nobody, until somebody sets one. Call and Email at the top of the profile use " + who + "'s own number and email"
                    : fallback?.Name is { Length: > 0 } other
                        ? "Unchanged — " + other + " is the primary contact"
                        : "Unchanged — no primary contact is set")));
            Items.Add(new FieldRow(new LockedField("Contact routing",
                contact.IsPrimaryContact
                    ? who + "'s own number and email lead the contact card again"
                    : "Unchanged")));
        }

        var emergency = user.Contacts.FirstOrDefault(c => c.IsEmergencyContact && c.Id != contact.Id);
        // When the removed contact is the emergency contact, nobody takes over. Otherwise the text
        // names the other holder, if there is one.
        Items.Add(new FieldRow(new LockedField("Who is called first", contact.IsEmergencyContact
            ? "Nobody, until somebody is marked the emergency contact"
            : emergency?.Name is { Length: > 0 } e ? "Unchanged — " + e + " is called first" : "Unchanged — no emergency contact is set")));

        Items.Add(new FieldRow(new LockedField(isClient ? "Contacts on this record" : "Emergency contacts on this record",
            user.Contacts.Count == 1 ? "None are left" : $"{user.Contacts.Count} become {user.Contacts.Count - 1}")));

        Items.Add(new FieldRow(new LockedField("This person's History", "Records the removal, who they were and what they held")));

        // The ids are captured now, and the removal runs only when the window is saved.
        _commit = () => RemoveContactAsync(_apiClient, user.Id, contact.Id);
        return true;
    }

    /// <summary>One contact as the contact form sends it; ContactId 0 adds a contact.</summary>
    private sealed record CreateContactRequest(int UserId, int ContactId, string Name, RelationshipType? Relationship,
        string? RelationshipOther, string? MobilePhone, string? WorkPhone, string? HomePhone, string? Email,
        bool IsEmergencyContact, bool IsPrimaryContact, bool HasDecisionMakingAuthority, string? Notes, string? MailMerges);

    /// <summary>
    /// Writes one contact through the service's whole-list save: the person's contacts are read afresh, the one
    /// named is replaced (or added), and one emergency and one primary contact are kept.
    /// </summary>
    private static async Task CreateOrUpdateContactAsync(IRaldalioApiClient api, CreateContactRequest r)
    {
        // The list is re-read from the service so that changes made since the window opened are
        // kept when the whole list is saved back. A null user or contact list throws.
        var all = (await api.GetUserByIdAsync(r.UserId))?.Contacts ?? throw new InvalidOperationException("This person's record could not be read.");
        var target = r.ContactId == 0 ? null : all.FirstOrDefault(c => c.Id == r.ContactId);
        // A ContactId of 0, or an id no longer in the fresh list, both add a new contact instead
        // of failing.
        if (target is null) all.Add(target = new ContactDto());
        target.Name = r.Name;
        // A null relationship is stored as Unspecified.
        target.Relationship = r.Relationship ?? RelationshipType.Unspecified;
        target.RelationshipOther = r.RelationshipOther;
        target.MobilePhone = r.MobilePhone;
        target.WorkPhone = r.WorkPhone;
        target.HomePhone = r.HomePhone;
        target.Email = r.Email;
        target.IsEmergencyContact = r.IsEmergencyContact;
        target.IsPrimaryContact = r.IsPrimaryContact;
        target.HasDecisionMakingAuthority = r.HasDecisionMakingAuthority;
        target.Notes = r.Notes;
        target.MailMerges = r.MailMerges;
        // Setting a flag on the target clears it on every other contact. For example, saving B as
        // primary while A is primary leaves only B primary. Leaving a flag off changes nobody
        // else.
        foreach (var other in all.Where(c => c != target))
        {
            if (r.IsEmergencyContact) other.IsEmergencyContact = false;
            if (r.IsPrimaryContact) other.IsPrimaryContact = false;
        }
        await api.SaveContactsAsync(r.UserId, all);
    }

    /// <summary>Removes one contact: the rest of the person's contacts, read afresh, are saved back without it.</summary>
    private async Task<string?> RemoveContactAsync(IRaldalioApiClient api, int userId, int contactId)
    {
        try
        {
            var all = (await api.GetUserByIdAsync(userId))?.Contacts ?? throw new InvalidOperationException("This person's record could not be read.");
            // When the contact is already gone from the fresh list, nothing is removed and the
            // list is saved back as read.
            all.RemoveAll(c => c.Id == contactId);
            await api.SaveContactsAsync(userId, all);
            return null;
        }
        catch (Exception ex) { return Refused(ex); }
    }

    /// <summary>
    /// The scope opened by ReferralFromLine. It has a private setter, and ReferralFromLine does
    /// nothing while it is null.
    /// </summary>
    public string? ReferralScope { get; private set; }

    /// <summary>Null unless the person's service has ended.</summary>
    private ReturningTeam? ReturningTeamField(UserDetailDto? user)
    {
        // A returning-team question is asked only for a user whose service has ended. It is also
        // null when the team list is not loaded.
        if (user == null || user.Status != UserStatus.ServiceEnded) { return null; }

        return PrimaryTeamQuestion(user.PreviousPrimaryTeamId,
            "Who they report to when they ring the office. Nobody comes back without a team.",
            name => "Their previous team, " + name + ", has been archived since, so pick the team they return to.",
            "Their team before their service ended. Change it if they return to a different one.");
    }

    public async Task EnsureTeamsAsync()
    {
        // Teams are loaded once and kept. A failed load is swallowed and leaves _teams null, so
        // the next call tries again and the referral blocker reports the unreadable list
        // meanwhile.
        if (_teams != null) { return; }
        try { _teams = await _apiClient.GetTeamsAsync(); } catch { }
    }

    private ReturningTeam? PrimaryTeamQuestion(int? previousTeamId, string noPreviousHint, Func<string, string> archivedHint, string previousHint)
    {
        if (_teams == null) { return null; }

        // Only active, non-system teams are offered, sorted by name. The id list passed below is
        // built from the same list, so an option index maps to its team id.
        var teams = _teams.Where(t => t.IsActive && !t.IsSystemTeam).OrderBy(t => t.Name).ToList();
        // The previous team is looked up among all teams, archived ones included, so the hint can
        // name a team that can no longer be chosen.
        var previous = previousTeamId is { } prevId ? _teams.FirstOrDefault(t => t.Id == prevId) : null;
        var current = previous is { IsActive: true, IsSystemTeam: false } ? previous.Name : null;

        return new ReturningTeam(
            new SelectField("Primary team", teams.Select(t => t.Name).ToList(), selected: current, required: true,
                hint: previous == null ? noPreviousHint
                    : current == null ? archivedHint(previous.Name)
                    : previousHint),
            teams.Select(t => t.Id).ToList());
    }

    /// <summary>The add-authorisation flow for a returning client, opened on a dropped service authorisation and filled in from it.</summary>
    public async Task<bool> OpenReturnFromFileAsync(UserDetailDto user, string? fileName, byte[] bytes)
    {
        // _returning is set before Open so that the build it triggers sees the returning flow. It
        // is cleared again when Open refuses.
        _returning = true;
        if (!Open(user, "addauthorisation")) { _returning = false; return false; }

        // The authorisation file is read only after the window is open, so the page can fill its
        // fields.
        await ReadAuthorisationFileAsync(fileName, bytes);
        return true;
    }

    public void ReferralFromLine()
    {
        if (_user == null || ReferralScope == null) { return; }
        Open(_user, ReferralScope);
    }

    /// <summary>
    /// False when there are no lines at all, so a client with no service history does not count as
    /// having every line ended.
    /// </summary>
    public bool EveryLineHasEnded => _serviceLines.Count > 0 && LiveLines().Count == 0;

    private ServiceLineListDto? LastEndedLine()
    {
        // Picks the latest end date, and on equal dates the line with the higher id.
        return _serviceLines.Where(l => l.Status == ServiceLineStatus.Ended).OrderByDescending(l => l.EndDate).ThenByDescending(l => l.Id).FirstOrDefault();
    }

    /// <summary>
    /// What stops a referral being saved, or null when one can be. Worked out before the window opens rather than
    /// on the Save button, so the place that creates it can refuse to open the window at all.
    /// </summary>
    public string? NewReferralBlocker(UserDetailDto user)
    {
        // Checked in this order, so the first problem found is the only one reported. Loading
        // state comes before unreadable lists, and those come before an empty NASC list.
        if (_serviceClientId == 0 || _referenceLoading) { return "The service types are still loading. Try again in a moment."; }
        if (_typesUnreadable) { return "The service types could not be read, so there is nothing to choose from. Try again in a moment."; }
        if (_nascsUnreadable) { return "The NASC list could not be read, so the new line cannot say who funds it. Try again in a moment."; }
        if (_nascs.Count == 0) { return "No NASC is recorded in your organisation's reference lists, and a service line has to name the agency that funds it. An administrator adds them in Admin → Reference data."; }
        // Administrators are not held by the maximum-lines rule here.
        if (!IsAdministrator && MaxLinesRule() is { } blocked) { return blocked; }
        // Only clients whose service has ended need the team list, because only they are asked
        // which team they return to.
        if (user.Status == UserStatus.ServiceEnded && _teams == null) { return "The team list could not be read, and this client comes back onto a team. Try again in a moment."; }
        return null;
    }

    /// <param name="lineId">The line the referral is drawn from, or null for the most recently ended one.</param>
    private bool BuildNewReferral(UserDetailDto user, int? lineId)
    {
        if (_serviceClientId == 0) { return false; }
        // The blocker is checked again, so a window requested while something is still loading is
        // not built.
        if (NewReferralBlocker(user) != null) { return false; }
        var from = lineId is { } chosen ? ServiceLine(chosen) : LastEndedLine();
        // The referral must come from an ended line. A missing or still-running line gives false.
        if (from is not { Status: ServiceLineStatus.Ended }) { return false; }

        var held = HeldTypeIds();
        // Switched-off types are never offered. Non-administrators are also not offered types the
        // client already holds.
        var offered = _serviceTypes!.Where(t => !t.SwitchedOff && (IsAdministrator || !held.Contains(t.Id))).OrderBy(t => t.Name).ToList();
        // The ended line's own type is put first when the filter dropped it, as long as the line
        // is not switched off and the client does not hold that type. It is rebuilt from the
        // line's own id, name and code.
        if (!from.SwitchedOff && offered.All(t => t.Id != from.ServiceTypeId) && !held.Contains(from.ServiceTypeId)) { offered.Insert(0, new ServiceTypeDto { Id = from.ServiceTypeId, Name = from.ServiceTypeName, Code = from.ServiceTypeCode }); }
        if (offered.Count == 0) { return false; }

        MarkAdd(true);
        SetHead("New referral",
            $"{LineLabel(from)} ended {FundingText.Day(from.EndDate)}. A new line for a service this client received before.",
            "The new line starts Awaiting service authorisation. Its period comes from the first service authorisation on it, when that arrives.");

        _prefill = new PrefillBlock(
            _importer != null, "Have the service authorisation? Drag it here to add it and the new line together, filled from the page.",
            null, "Start from the service authorisation");
        Items.Add(_prefill);

        Items.Add(new GroupHead("The service"));
        var fromType = offered.FirstOrDefault(t => t.Id == from.ServiceTypeId);
        // The type is preselected only when it is among the offered types. The options follow the
        // order of offered, so SelectedIndex indexes offered at commit.
        var type = new SelectField("Service type", offered.Select(TypeLabel).ToList(), selected: fromType == null ? null : TypeLabel(fromType),
            required: true, hint: "From the line that ended. Change it if this referral is for a different service.");

        Items.Add(new FieldRow(type));
        Items.Add(new GroupHead("The referral"));

        var nascs = _nascs!.ToList();
        // The NASC from the ended line is preselected when it is still in the list. The options
        // follow nascs, so SelectedIndex indexes nascs at commit.
        var fromNasc = nascs.FirstOrDefault(n => n.Id == from.NascId);
        var nasc = new SelectField("NASC", nascs.Select(NascLabel).ToList(), selected: fromNasc == null ? null : NascLabel(fromNasc), required: true);
        var coordinator = new TextField("NASC coordinator", from.NascCoordinator, hint: "The named person at the NASC. Free text — they are not a user of this system.");
        var email = new TextField("NASC email", from.NascEmail, hint: "Overrides the NASC's own address, for this line only.");
        var referral = new DateField("Referral date", required: true, hint: "When this referral arrived. The only field the last line cannot answer.");

        Items.Add(new FieldRow(nasc));
        Items.Add(new FieldRow(coordinator));
        Items.Add(new FieldRow(email));
        Items.Add(new FieldRow(referral));

        var team = ReturningTeamField(user);
        if (team != null)
        {
            Items.Add(new GroupHead("Their team"));
            Items.Add(new FieldRow(team.Field));
            Items.Add(new NoteLine(ReturningTeamNote));
        }

        Items.Add(new GroupHead("What is already on the record"));
        int activeAlerts = user.ServiceClientDetails?.Alerts.Count(a => a.IsActive) ?? 0;
        // True only when no active alerts are visible but the record says it has alerts. The field
        // then reads "On the record", with a note that the count cannot be shown.
        bool hasAnyAlert = activeAlerts == 0 && user.ServiceClientDetails?.HasAlert == true;
        string alertsText = activeAlerts > 0 ? FundingText.Plural(activeAlerts, "alert", "alerts") : hasAnyAlert ? "On the record" : "None";
        string? primary = user.Contacts.FirstOrDefault(c => c.IsPrimaryContact)?.Name;
        Items.Add(new FieldRow(new LockedField("Client alerts", alertsText,
            hasAnyAlert ? "Alerts are not yours to read, so this says the record has them and not how many." : null)));
        // Shows "Nobody recorded", or the number of people followed by the primary contact's name
        // when one has a non-empty name.
        Items.Add(new FieldRow(new LockedField("Support network", user.Contacts.Count == 0 ? "Nobody recorded" : FundingText.Plural(user.Contacts.Count, "person", "people") + (primary is { Length: > 0 } ? " · " + primary + " is the primary contact" : string.Empty))));

        // The client id is copied out now, and that copy is what the commit sends.
        int clientId = _serviceClientId;
        _commit = async () =>
        {
            if (type.SelectedIndex < 0) { return "Pick the service this referral is for."; }
            if (nasc.SelectedIndex < 0) { return "Pick the NASC that funds this line."; }
            // A text that does not parse and an empty field give different messages. TryParse
            // succeeds with a null date when the field is empty.
            if (!referral.TryParse(out DateTime? when)) { return "The referral date does not read as a date."; }
            if (when is null) { return "Give the date this referral arrived."; }
            if (team != null && team.Field.SelectedIndex < 0) { return "Pick the team this client returns to."; }

            var selected = offered[type.SelectedIndex];
            // The line-count and same-type rules are checked again at save time, against the type
            // actually chosen. HoldForOverride can then stop the save before anything is sent.
            if (Rule(MaxLinesRule()) is { } maxLines) { return maxLines; }
            if (Rule(SameTypeRule(selected)) is { } sameType) { return sameType; }
            if (HoldForOverride() is { } hold) { return hold; }
            try
            {
                await _apiClient.CreateServiceLineAsync(new CreateServiceLineRequest
                {
                    ServiceClientId = clientId,
                    ServiceTypeId = selected.Id,
                    NascId = nascs[nasc.SelectedIndex].Id,
                    NascCoordinator = coordinator.Blank,
                    NascEmail = email.Blank,
                    ReferralDate = when,
                    ReturningPrimaryTeamId = team?.SelectedId,
                    OverrideRules = Overriding
                });
                return null;
            }
            catch (Exception ex) { return Refused(ex); }
        };

        return true;
    }
}
