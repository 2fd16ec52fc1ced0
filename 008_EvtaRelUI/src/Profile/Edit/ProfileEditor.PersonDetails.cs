/*
 * Builds the editable sections of a person's profile: office choice, contact preferences, email
 * addresses, phone numbers, languages and ethnicity. It also has small helpers for journal
 * entries. Each Build method sets the section heading, adds its field rows to Items and assigns
 * _apply. _apply is a closure that copies the edited values onto an update request when the form
 * is saved. The closure returns an error message to block the save, or null to let it go ahead. A
 * Build method returns false, with nothing added, when the reference list it needs has not been
 * loaded.
 */
using Raldalio.Client;
using Raldalio.Core.Comms;
using Raldalio.Core.Enums;
using EvtaRel.UI.Profile;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Teams;
using System.ComponentModel.DataAnnotations;
using Raldalio.Application.DTOs.Users;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>
    /// The office select from a property list, and its parallel array
    /// of the ids it stands for. When the current office is missing
    /// from the list it is added at the bottom under its own name, so
    /// the saved office stays selectable and every other office keeps
    /// its place. The blank at position zero stands for id 0.
    /// </summary>
    public static (SelectField Field, int[] Ids) OfficeSelect(
        IReadOnlyList<PropertyOfficeDto> offices, int? currentId, string? currentName)
    {
        // Example: offices (3, North) and (5, South) with currentId 9 and name West give known =
        // 3, 5, 9. That makes options Not recorded, North, South, West with ids 0, 3, 5, 9, and
        // the current value is West.
        var known = offices.Select(o => (o.Id, o.Name)).ToList();
        if (currentId is int id && known.All(o => o.Id != id))
            known.Add((id, currentName ?? "An office no longer listed"));
        var options = new List<string> { "Not recorded" };
        options.AddRange(known.Select(o => o.Name));
        var ids = new List<int> { 0 };
        ids.AddRange(known.Select(o => o.Id));
        // First cannot fail here, because a missing current id was appended to known just above.
        var current = currentId is int cur
            ? (known.First(o => o.Id == cur).Name)
            : "Not recorded";
        return (new SelectField("Office", options, current, false, null, null, true), ids.ToArray());
    }

    private bool BuildPrefs(UserDetailDto user)
    {
        // False maps to PrimaryNo, so a stored flag never comes back as Not set, even though the
        // flags list offers it.
        static string FromFlag(bool flag) => flag ? "Yes" : PrimaryNo;

        // Only clients get the four constraint fields; the rest see only the channel and mail
        // merge choices.
        var isClient = user.UserType == UserType.Client;
        SetHead(isClient ? "Communication needs" : "Contact preferences",
            isClient ? "How this person must be contacted." : "How this person prefers to be reached.",
            isClient ? "These are constraints, not preferences. They show at the top of the profile." : null);
        var (channel, channelValues) = EnumSelect<PreferredCommunicationType>(
            isClient ? "Preferred channel" : "Preferred communication",
            user.PreferredCommunication, false, "Not set", null);
        string[] flags = { "Not set", "Yes", PrimaryNo };
        var contactName = user.EffectiveContactName;
        // The hint naming the contact is shown only when an effective contact name exists.
        var viaOnly = new SelectField("Contact via primary contact only", flags,
            FromFlag(user.ContactViaPrimaryContactOnly), false, null,
            string.IsNullOrEmpty(contactName) ? null : $"Contact goes through {contactName}.", false);
        var interpreter = new SelectField("Interpreter required", flags,
            FromFlag(user.RequiresInterpreter), false, null, null, false);
        var noCalls = new SelectField("Cannot receive calls", flags,
            FromFlag(user.CannotReceiveCalls), false, null, null, false);
        var nonVerbal = new SelectField("Non-verbal", flags,
            FromFlag(user.IsNonVerbal), false, null, null, false);

        Items.Add(new FieldRow(channel, null));
        if (isClient)
        {
            Items.Add(new FieldRow(viaOnly, null));
            Items.Add(new FieldRow(interpreter, noCalls));
            Items.Add(new FieldRow(nonVerbal, null));
        }

        // The mail merge choice appears only when the user already has a MailMerges value.
        var mailMerges = user.MailMerges is { } merges
            ? new SelectField("Mail merges", [.. MailMergeChoice.All], merges, false, null,
                "Whether Mail merge may send them emails or texts. Mail merge leaves them out of the ones they do not want.",
                false) { AsSegments = true }
            : null;
        if (mailMerges is not null)
            Items.Add(new FieldRow(mailMerges, null));

        _apply = request =>
        {
            // When there is no mail merge field, request.MailMerges is left as it was rather than
            // cleared.
            if (mailMerges is not null)
                request.MailMerges = mailMerges.Selected;
            // channelValues is read at the select's own index, so it must stay parallel to the
            // options EnumSelect produced. A negative index means nothing is chosen and sends
            // null.
            request.PreferredCommunication = channel.SelectedIndex < 0
                ? null
                : channelValues[channel.SelectedIndex];
            // For non-clients the four flag fields were built but never shown, so they are not
            // written back.
            if (isClient)
            {
                request.ContactViaPrimaryContactOnly = viaOnly.IsChecked;
                request.RequiresInterpreter = interpreter.IsChecked;
                request.CannotReceiveCalls = noCalls.IsChecked;
                request.IsNonVerbal = nonVerbal.IsChecked;
            }
            return null;
        };
        return true;
    }

    private bool BuildEmails(UserDetailDto user)
    {
        SetHead("Email addresses", null, "One must stay primary.");
        // Existing addresses keep their stored Id and are listed in DisplayOrder.
        var entries = user.Emails
            .OrderBy(e => e.DisplayOrder)
            .Select(e => new ContactEntry(e.Id,
                new TextField("Address", e.Email, true, null, null, ReadsAsEmail),
                new SelectField("Type", Enum.GetNames<EmailAddressType>(), e.Type.ToString(), false, null, null, false),
                new SelectField("Primary", YesNo, e.IsPrimary ? "Yes" : PrimaryNo, false, null, null, false),
                new TextField("Label", e.Label, false, null, null, null)))
            .ToList();
        // An empty list gets one blank entry, so there is always an address that can be made
        // primary.
        if (entries.Count == 0)
            entries.Add(MakeEmailEntry());
        ContactSection(entries, "Address", "address", MakeEmailEntry);

        _apply = request =>
        {
            // Zero primaries or two primaries both fail, so request.Emails and request.Email stay
            // unset on an invalid save.
            if (entries.Count(e => e.Primary.Selected == "Yes") != 1)
                return "Exactly one address must be primary.";
            request.Emails = entries.Select(e => new EmailAddressUpdateDto
            {
                Id = e.Id,
                Email = e.Value.Value.Trim(),
                Type = Enum.TryParse<EmailAddressType>(e.Type.Selected, out var type) ? type : EmailAddressType.Personal,
                IsPrimary = e.Primary.Selected == "Yes",
                Label = e.Label.Blank
            }).ToList();
            // First is safe here because the check above proved exactly one entry is primary. The
            // primary address also becomes the request's single Email.
            request.Email = entries.First(e => e.Primary.Selected == "Yes").Value.Value.Trim();
            return null;
        };
        return true;
    }

    private bool BuildPhones(UserDetailDto user)
    {
        SetHead("Phone numbers", null, "One must stay primary.");
        var entries = user.PhoneNumbers.OrderBy(p => p.DisplayOrder).Select(PhoneEntry).ToList();
        // As with addresses, an empty list gets one blank entry to be made primary.
        if (entries.Count == 0)
            entries.Add(MakePhoneEntry());
        ContactSection(entries, "Number", "number", MakePhoneEntry);
        // Writing phones back is left to PhoneNumbersRequest, which gets the same entries list
        // that was handed to ContactSection.
        _apply = PhoneNumbersRequest(entries);
        return true;
    }

    /// <summary>
    /// Follows the validator convention used by TextField here: null means valid, text is the
    /// message to show.
    /// </summary>
    private static string? ReadsAsEmail(string value) =>
        new EmailAddressAttribute().IsValid(value) ? null : "That does not read as an email address.";

    /// <summary>
    /// A new entry has a null id, type Personal and is not primary, so it must be switched to
    /// primary by hand.
    /// </summary>
    private static ContactEntry MakeEmailEntry() =>
        new(null,
            new TextField("Address", null, true, null, null, ReadsAsEmail),
            new SelectField("Type", Enum.GetNames<EmailAddressType>(), "Personal", false, null, null, false),
            new SelectField("Primary", YesNo, PrimaryNo, false, null, null, false),
            new TextField("Label", null, false, null, null, null));

    /// <summary>
    /// Same shape as a new email entry, with Mobile as the starting type.
    /// </summary>
    private static ContactEntry MakePhoneEntry() =>
        new(null,
            new TextField("Number", null, true, null, null, null),
            new SelectField("Type", Enum.GetNames<PhoneNumberType>(), "Mobile", false, null, null, false),
            new SelectField("Primary", YesNo, PrimaryNo, false, null, null, false),
            new TextField("Label", null, false, null, null, null));

    private bool BuildLanguages(UserDetailDto user)
    {
        if (_languages is null) return false;

        IsWide = true;
        SetHead("Languages", $"{user.LanguageIds.Count} on file.",
            "Pick the languages, then say how well each one is spoken. Not stated is what nobody has answered.");
        // Inactive languages still show when this person already has them, so saved choices are
        // not silently lost. The list is sorted by DisplayOrder, then by name.
        var shown = _languages
            .Where(l => l.IsActive || user.LanguageIds.Contains(l.Id))
            .OrderBy(l => l.DisplayOrder)
            .ThenBy(l => l.Name)
            .ToList();
        var chips = new ChipsField("Languages",
            shown.Select(l => new ChipOption(l.Id, l.Name, user.LanguageIds.Contains(l.Id))), true, null);
        Items.Add(new FieldRow(chips, null));

        // Languages with no stored detail start at Not stated and not certified.
        var details = user.LanguageDetails.ToDictionary(d => d.LanguageId);
        var levels = new Dictionary<int, SelectField>();
        var certified = new Dictionary<int, SelectField>();
        foreach (var language in shown)
        {
            var id = language.Id;
            details.TryGetValue(id, out var detail);
            var level = new SelectField(language.Name + " — how well", ProficiencyNames,
                Humanise(detail?.ProficiencyLevel ?? ProficiencyLevel.NotStated), false, null,
                "Not stated is not a level of ability — it is nobody having said.", false);
            var certifiedField = new SelectField(language.Name + " — interpreter certified", YesNo,
                detail?.IsInterpreterCertified == true ? "Yes" : PrimaryNo, false, null, null, false);
            levels[id] = level;
            certified[id] = certifiedField;
            // Both rows for a language show only while its chip is selected, and they are
            // re-checked each time the When test runs.
            Items.Add(new FieldRow(level, null) { When = () => chips.SelectedIds.Contains(id) });
            Items.Add(new FieldRow(certifiedField, null) { When = () => chips.SelectedIds.Contains(id) });
        }

        _apply = request =>
        {
            // Only selected languages produce details, so levels set on a language that was later
            // deselected are dropped. Every selected id comes from a shown option, so levels and
            // certified always hold it.
            var selected = chips.SelectedIds.ToList();
            request.LanguageIds = selected;
            request.LanguageDetails = selected.Select(id => new UserLanguageInput
            {
                LanguageId = id,
                ProficiencyLevel = ParseProficiency(levels[id].Selected),
                IsInterpreterCertified = certified[id].Selected == "Yes"
            }).ToList();
            return null;
        };
        return true;
    }

    /// <summary>
    /// NotStated gets a spaced label; every other level shows its enum name.
    /// </summary>
    private static string Humanise(ProficiencyLevel level) =>
        level == ProficiencyLevel.NotStated ? "Not stated" : level.ToString();

    /// <summary>
    /// Humanise reversed, matched without regard to case; a null or unmatched label falls back to
    /// NotStated.
    /// </summary>
    private static ProficiencyLevel ParseProficiency(string? shown) =>
        Enum.GetValues<ProficiencyLevel>().FirstOrDefault(
            l => string.Equals(Humanise(l), shown, StringComparison.OrdinalIgnoreCase),
            ProficiencyLevel.NotStated);

    private bool BuildEthnicities(UserDetailDto user)
    {
        if (_ethnicities is null) return false;

        SetHead("Ethnicity", $"{user.EthnicityIds.Count} on file.", null);
        // All ethnicities are offered, sorted by name, with no active filter, unlike languages.
        var chips = new ChipsField("Ethnicity",
            _ethnicities.OrderBy(e => e.Name)
                .Select(e => new ChipOption(e.Id, e.Name, user.EthnicityIds.Contains(e.Id))),
            true, null);
        Items.Add(new FieldRow(chips, null));

        _apply = request =>
        {
            request.EthnicityIds = chips.SelectedIds.ToList();
            return null;
        };
        return true;
    }

    public bool WritesJournals { get; set; }

    public void SetJournalComposer(JournalComposerDto composer) => _journalComposer = composer;

    /// <summary>
    /// Chooses the milestone note by whether the entry is approved as soon as it is sent.
    /// </summary>
    public static string JournalMilestoneNote(bool approvedOnSending) =>
        approvedOnSending
            ? "You review journal entries, so this is approved on sending and the milestone is ticked."
            : "The milestone is held for you while this waits for review, and ticked when it is approved.";

    public void SetJournalReturn(JournalReviewDetailDto entry) => _journalReturn = entry;

    /// <summary>The line shown when a returned entry has no conversation,
    /// or null when there is a conversation to show instead.</summary>
    public static string? ReturnLine(JournalReviewDetailDto entry) =>
        entry.Thread.Count == 0 ? "This entry was returned to you." : null;

    /// <summary>
    /// Target 5 gives "Title: a rung is reached at 5 entries."; a null, zero or negative target
    /// gives the title alone.
    /// </summary>
    private static string Ladder(JournalStepDto step) =>
        step.Target is > 0 ? $"{step.Title}: a rung is reached at {step.Target} entries." : step.Title;

    public bool CanSeeHumanResources { get; set; }
}
