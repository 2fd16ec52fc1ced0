/*
 * Turns counts, letters and people into the wording of a compose window that sends one letter by
 * email or text to a list of people. The text covers the three steps, letter search, groups, the
 * sending route, the check figures and the Also send to contact choices. Channel words, units,
 * contact lookup and whether a person can be ticked come from CommsLetterRules; grouping of shared
 * copies comes from CommsRules.CopyKey. Every method is a pure function of its arguments. The only
 * state is constants and read-only lists, so calls can come in any order.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Core.Comms;

namespace Raldalio.Client.Comms;

/// <summary>
/// Every word, count and decision the "Send a letter" window uses, in one
/// place. The filtering and spelling come from CommsLetterRules and CommsRules.
/// </summary>
public static class CommsComposeRules
{
    // Steps and buttons.
    public const string BackLabel = "‹ Back";
    public const string NextToPeople = "Next: who gets it ›";
    public const string PickLetterFirst = "Pick the letter first. It decides whether this is an email or a text.";
    public const string PickSourceFirst = "Pick a group, or pick people yourself.";
    public const string WhichLetter = "Which letter?";
    public const string WriteNew = "Write a new one";
    public const string ChangeLetter = "Change the letter";
    public const string LetterSearch = "Search letters by name or wording";
    public const string NoLetterMatches = "No letter matches.";
    public const string PickToPreview = "Pick a letter to see it here.";
    public const string AsSentTo = "As sent to";
    public const string WhoGetsIt = "Who gets it?";
    public const string YourGroups = "Your groups";
    public const string SharedWithYou = "Shared with you";
    public const string Anyone = "Anyone";
    public const string PickMyself = "Pick people myself";
    public const string PickedByYou = "People you pick";
    public const string PickNote = "Clients and staff on your list. Filter it, then tick the people this goes to. A client's contacts come with them through Also send to.";
    public const string NoSourceTitle = "Choose a group, or pick people yourself";
    public const string NoSourceNote = "A group ticks everyone in it. Picking yourself starts with nobody ticked and the whole list to filter.";
    public const string NobodyYet = "Nobody gets this yet. Go back and tick someone.";
    public const string SeeIt = "See it";
    public const string FixOnProfile = "Fix on profile";

    // Where the mail is sent from. Outlook sends only while Raldalio is open,
    // so a send booked for later must come from the organisation instead.
    public const string FromOrganisation = "Your organisation";
    public const string FromOutlook = "My Outlook";
    public const string LaterNotThroughOutlook =
        "Send later goes from your organisation's address. Outlook sends only " +
        "while Raldalio is open, so choose Your organisation to book it.";
    public const string LinkOutlookFirst =
        "To send these from your own Outlook, link it first in Settings › " +
        "Linked accounts.";

    // Remembered between sessions under this key.
    public const string FromKey = "raldalio.comms.from";
    public const string FromOutlookValue = "outlook";
    public const string StartAnother = "Start another";
    public const string Who = "Who";
    public const string Funding = "Funding";
    public const string Service = "Service";
    public const string Where = "Where";
    public const string AboutThem = "About them";
    public const string ContactSection = "Contact";
    public const string PeopleSearch = "Search: name, client, team, funding, office, email, mobile";

    public const string AlsoLead = "With each client ticked, also send to";
    public const string SaveAsGroup = "Save as a group";
    public const string SaveAsGroupTitle = "Keep this as a group you can pick next time, and change in Groups";
    public const string ByRules = "Anyone who matches these filters";
    public const string ByPeople = "Just the people ticked now";
    public const string NameTheGroup = "Name the group";
    public const string OnlyYouUntilShared = "Only you can see it until you share it.";
    public const string SaveGroupLabel = "Save group";
    /// <summary>
    /// These entries use the same exact wording as the Type strings that AlsoChoices compares
    /// against, so a change to one should be made to both.
    /// </summary>
    public static readonly IReadOnlyList<string> TypeOrder = new[] { "Client", "Family or friend", "Professional", "Staff", "Other contact" };

    /// <summary>The sections of the people filters, in order.</summary>
    public static readonly IReadOnlyList<string> FilterSections = new[] { "Who", "Funding", "Service", "Where", "About them", "Contact" };

    /// <summary>
    /// Invariant culture makes "N0" group thousands with a comma on every machine, for example 1234
    /// becomes "1,234", and makes ToLower give the same result everywhere.
    /// </summary>
    private static readonly CultureInfo Words = CultureInfo.InvariantCulture;

    /// <summary>Counts with a word: "1 person", "2 letters", "0 mailable".</summary>
    private static string Count(int n, string one, string many) => $"{n.ToString("N0", Words)} {(n == 1 ? one : many)}";

    // ------------------------------------------------------------------
    // Steps

    private static string Unit(CommsChannel channel, int n) => CommsLetterRules.Unit(channel, n);

    // An email is "emailed" and a text is "texted".
    private static string Reached(CommsChannel channel) => channel == CommsChannel.Sms ? "texted" : "emailed";

    /// <summary>
    /// Sms gives "can be texted"; any other channel gives "can be emailed".
    /// </summary>
    public static string ReachWord(CommsChannel channel) => $"can be {Reached(channel)}";

    /// <summary>
    /// What each step says when folded away, its state, and whether it can be opened.
    /// </summary>
    public static IReadOnlyList<CommsStepFace> Steps(CommsComposeStep at, string? letterName, CommsChannel channel, string? sourceName, int ticked, int getIt, int leftOut)
    {
        // Letter can always be opened, People once a letter is named, and Check once a letter is
        // named and at least one person is ticked.
        var open = new[] { true, letterName != null, letterName != null && ticked > 0 };
        // The third summary shows counts while on Check or once Check can be opened. For example,
        // getIt 3 and leftOut 2 give "3 get it · 2 left out", and a leftOut of 0 drops the second
        // part.
        var values = new[]
        {
            letterName == null ? "Pick a letter" : $"{letterName} · {CommsLetterRules.ChannelWord(channel)}",
            sourceName == null ? "Pick a group or people" : $"{sourceName} · {Count(ticked, "person", "people")}",
            at == CommsComposeStep.Check || open[2]
                ? Count(getIt, "gets it", "get it") + (leftOut > 0 ? $" · {leftOut.ToString("N0", Words)} left out" : "")
                : "See every person and their copy",
        };
        var titles = new[] { "Letter", "People", "Check and send" };
        return Enumerable.Range(0, 3).Select(i =>
        {
            // The cast relies on the step enum values 1, 2 and 3 naming Letter, People and Check,
            // in the same order as titles, values and open.
            var step = (CommsComposeStep)(i + 1);
            var state = step == at ? "cur" : (int)step < (int)at ? "done" : "todo";
            return new CommsStepFace(step, titles[i], values[i], state, open[i]);
        }).ToList();
    }

    /// <summary>
    /// A count of zero or below drops the number, so 0 gives "Next: check ›" and 1 gives "Next:
    /// check 1 person ›".
    /// </summary>
    public static string NextToCheck(int ticked) => ticked <= 0 ? "Next: check ›" : $"Next: check {Count(ticked, "person", "people")} ›";

    /// <summary>
    /// CommsLetterRules.Unit is asked for 1 and 2 to get the singular and plural unit words. Zero
    /// copies gives a bare "Send", and the Outlook route appends " through Outlook".
    /// </summary>
    public static string SendLabel(int copies, CommsChannel channel, bool outlook = false) =>
        $"{(copies > 0 ? $"Send {Count(copies, Unit(channel, 1), Unit(channel, 2))}" : "Send")}{(outlook ? " through Outlook" : "")}";

    /// <summary>
    /// Sms says the letter goes to mobiles; every other channel says email addresses.
    /// </summary>
    public static string LetterLine(string letterName, CommsChannel channel) =>
        $"{letterName} · {CommsLetterRules.ChannelWord(channel)} · {(channel == CommsChannel.Sms ? "goes to mobiles" : "goes to email addresses")}";

    /// <summary>
    /// Same line without any added contacts.
    /// </summary>
    public static string PeopleLine(int ticked, int unticked, int unreachable, CommsChannel channel) =>
        PeopleLine(ticked, 0, unticked, unreachable, channel);

    /// <summary>
    /// Each part after the ticked count appears only when its count is above zero. For example, 5
    /// ticked, 0 added, 2 unticked and 1 unreachable by Sms give "5 people ticked · 2 unticked · 1
    /// cannot be texted".
    /// </summary>
    public static string PeopleLine(int ticked, int added, int unticked, int unreachable, CommsChannel channel) =>
        Count(ticked, "person", "people") + " ticked" +
        (added > 0 ? $" · {Count(added, "contact", "contacts")} added" : "") +
        (unticked > 0 ? $" · {unticked.ToString("N0", Words)} unticked" : "") +
        (unreachable > 0 ? $" · {unreachable.ToString("N0", Words)} cannot be {Reached(channel)}" : "");

    /// <summary>
    /// The copy count is named only when it differs from the number of people. For example, 4
    /// people sharing 3 copies read "4 people get" the letter name, then "in 3" with the plural
    /// unit.
    /// </summary>
    public static string CheckLine(int getIt, string letterName, int copies, CommsChannel channel) =>
        $"{Count(getIt, "person gets", "people get")} {letterName}" +
        (copies != getIt ? $" in {Count(copies, Unit(channel, 1), Unit(channel, 2))}" : "") +
        ". Each is addressed to them alone.";

    // ------------------------------------------------------------------
    // Letters

    public static bool LetterMatches(CommsLetterDto letter, string query) =>
        string.IsNullOrWhiteSpace(query)
        || letter.Name.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase)
        || (letter.Subject ?? "").Contains(query.Trim(), StringComparison.OrdinalIgnoreCase)
        || letter.Body.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A blank savedBy gives plain "Saved", and zero uses give "not used yet". For example, no
    /// author and 1 use give "Saved · used 1 time".
    /// </summary>
    public static string LetterMeta(string? savedBy, int uses) =>
        $"{(string.IsNullOrWhiteSpace(savedBy) ? "Saved" : $"Saved by {savedBy!.Trim()}")} · {(uses > 0 ? $"used {Count(uses, "time", "times")}" : "not used yet")}";

    /// <summary>
    /// Whose letter it is: the organisation's, or one person's and private to
    /// them. "Saved by" names the author; a personal letter names its owner.
    /// </summary>
    public static string LetterMeta(CommsLetterDto letter) =>
        letter.Owner != null
            ? $"{CommsLetterRules.Whose(letter)} · {(letter.Uses > 0 ? $"used {Count(letter.Uses, "time", "times")}" : "not used yet")}"
            : LetterMeta(letter.SavedBy, letter.Uses);

    // ------------------------------------------------------------------
    // People

    public static string GroupLine(int size, int reachable, CommsChannel channel) =>
        $"{Count(size, "person", "people")} · {reachable.ToString("N0", Words)} {ReachWord(channel)}";

    /// <summary>
    /// Counts the whole list, for example 1 gives "Filter and tick from all 1 person on your list".
    /// </summary>
    public static string PickMyselfLine(int listSize) => $"Filter and tick from all {Count(listSize, "person", "people")} on your list";

    /// <summary>
    /// Names what ticking the group will do, and what it will not.
    /// </summary>
    public static string GroupNote(int size, int unreachable, CommsChannel channel)
    {
        // The unreachable sentence is added only when the count is above zero. One person takes
        // "shows" and more take "show", so the verb agrees with the count.
        var note =
            $"{Count(size, "person", "people")} in the group, everyone who can be reached is ticked. " +
            "Untick anyone who should not get this one; the group itself does not change." +
            (unreachable > 0
                ? unreachable == 1
                    ? $" 1 cannot be {Reached(channel)} and shows without a tick."
                    : $" {unreachable.ToString("N0", Words)} cannot be {Reached(channel)} and show without a tick."
                : "");
        return note;
    }

    /// <summary>
    /// The route picks the wording. The Outlook route ignores sending and signatureEmail entirely.
    /// </summary>
    public static string FromNote(bool outlook, CommsSendingDto sending, string? signatureEmail)
    {
        if (outlook)
            return "Goes from your own mailbox. Copies land in your Sent Items and replies come back to you. Keep Raldalio open until they have all gone.";

        // A blank FromAddress falls back to a generic phrase, so the sentence still reads.
        var address = string.IsNullOrWhiteSpace(sending.FromAddress) ? "your organisation's address" : sending.FromAddress.Trim();
        // No-reply is checked before the signature, so a signature email is never offered as the
        // reply address when replies are not taken.
        if (sending.NoReply)
            return $"Goes from {address}. It takes no replies, so each email ends by saying replies are not read and how to reach you.";
        // When the signature has an email, replies go there; otherwise they return to the sending
        // address.
        return string.IsNullOrWhiteSpace(signatureEmail)
            ? $"Goes from {address}. Your signature has no email, so replies come back to {address}."
            : $"Goes from {address}. Replies go to your own email, {signatureEmail!.Trim()}, from your signature.";
    }

    /// <summary>The button names the group when one was picked.</summary>
    public static string GroupsButton(string? groupName) => string.IsNullOrWhiteSpace(groupName) ? "Make or change groups" : $"Change {groupName}";

    /// <summary>The "all" choice of the type filter, worded for a group or for the whole list.</summary>
    public static string TypeAll(bool group) => group ? "Everyone in it" : "Everyone";

    /// <summary>
    /// The same reach wording as GroupLine, without the group size.
    /// </summary>
    public static string TileSub(int reachable, CommsChannel channel) => $"{reachable.ToString("N0", Words)} {ReachWord(channel)}";

    // ------------------------------------------------------------------
    // Check and send

    public static IReadOnlyList<CommsFigure> Figures(int getIt, int copies, int leftOut, CommsChannel channel) => new[]
    {
        new CommsFigure(getIt.ToString("N0", Words), getIt == 1 ? "gets it" : "get it"),
        new CommsFigure(copies.ToString("N0", Words), $"{Unit(channel, copies)} to send"),
        new CommsFigure(leftOut.ToString("N0", Words), "left out"),
    };

    /// <summary>
    /// Heading for the list of people who get the letter, with its count.
    /// </summary>
    public static string GoesHead(int getIt) => $"Gets it · {getIt.ToString("N0", Words)}";
    /// <summary>
    /// Heading for the list of people left out, with its count.
    /// </summary>
    public static string LeftOutHead(int leftOut) => $"Left out · {leftOut.ToString("N0", Words)}";

    /// <summary>Why a person cannot be ticked: no email or mobile, or a profile recording that no mail merge should go.</summary>
    public static string UnreachableReason(CommsPersonDto person, CommsChannel channel)
    {
        // If CommsLetterRules.Contact still finds an address, the person is unreachable only
        // because their profile opts out. Otherwise the address is missing, and any channel other
        // than Sms is reported as a missing email.
        var contact = CommsLetterRules.Contact(person, channel);
        if (contact != null)
            return $"Does not want mail merge {Unit(channel, 2)}";
        return channel != CommsChannel.Sms ? "No email on their profile" : "No mobile on their profile";
    }

    /// <summary>"Nothing to fill client name or key worker with" from the blanks.</summary>
    public static string BlankReason(IReadOnlyList<MergeField> blanks) =>
        $"Nothing to fill {string.Join(" or ", blanks.Select(b => b.Label.ToLower(Words)))} with";

    /// <summary>
    /// Builds every note that applies, joins them with " · ", and returns null when none apply.
    /// </summary>
    public static string? GoesNote(CommsPersonDto person, CommsChannel channel, IReadOnlyList<string> sharedWith, string? addedWith = null)
    {
        var notes = new List<string>();
        // The pattern requires addedWith to be non-null and non-empty.
        if (addedWith is { Length: > 0 })
            notes.Add(AddedWith(addedWith));
        // The name shown falls back from AlsoToOf to AlsoToName and then to the address itself.
        if (channel == CommsChannel.Email && !string.IsNullOrWhiteSpace(person.AlsoToEmail))
            notes.Add($"Also goes to their primary contact, {(person.AlsoToOf ?? person.AlsoToName ?? person.AlsoToEmail).Trim()}, at {person.AlsoToEmail.Trim()}");
        // Email only: this note is added when the person has a usable contact and a non-blank
        // EmailOf.
        if (channel == CommsChannel.Email && CommsLetterRules.Contact(person, channel) != null && !string.IsNullOrWhiteSpace(person.EmailOf))
            notes.Add($"Goes to their primary contact, {person.EmailOf.Trim()}");
        // sharedWith usually comes from SharedCopies for this person's key.
        if (sharedWith.Count > 0)
            notes.Add($"One copy, shared with {string.Join(", ", sharedWith)}");
        // Returns null rather than an empty string, so a caller can tell that nothing needs
        // saying.
        return notes.Count == 0 ? null : string.Join(" · ", notes);
    }

    /// <summary>
    /// Maps each copy's Key to the names of the other copies that produce the same
    /// CommsRules.CopyKey from recipient, address and mobile. For example, A and B with the same
    /// key give A → [B] and B → [A]. Copies with a key of their own get no entry.
    /// </summary>
    public static Dictionary<string, List<string>> SharedCopies(IEnumerable<(string Key, string Name, string? Recipient, string? Address, string? Mobile)> copies)
    {
        // Key lookups are ordinal, so keys differing only in case stay separate.
        var shared = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        // Grouping by CopyKey is ordinal too, so only exactly equal copy keys share.
        var groups = copies.GroupBy(c => CommsRules.CopyKey(c.Recipient, c.Address, c.Mobile), StringComparer.Ordinal).ToList();
        foreach (var g in groups.Where(g => g.Count() > 1))
        {
            foreach (var person in g)
                shared[person.Key] = g.Where(o => o.Key != person.Key).Select(o => o.Name).ToList();
        }
        return shared;
    }

    /// <summary>
    /// Shows the address a copy goes to, or why there is none.
    /// </summary>
    public static string PreviewSub(CommsPersonDto person, CommsChannel channel)
    {
        var contact = CommsLetterRules.Contact(person, channel);
        if (contact == null)
            return UnreachableReason(person, channel);
        var owner = CommsLetterRules.ContactOwner(person, channel);
        // The owner's first character is lowercased so it reads mid-line after the contact and " ·
        // ".
        return owner == null ? contact : $"{contact} · {char.ToLowerInvariant(owner[0])}{owner[1..]}";
    }

    /// <summary>What a test note says, in either sending route.</summary>
    public static string TestTitle(string personName, bool outlook = false) =>
        outlook
            ? $"Sends {personName}'s copy to you alone through your Outlook, so you can see it as they will"
            : $"Sends {personName}'s copy to you alone, so you can see it as they will";

    // ------------------------------------------------------------------
    // Filters

    /// <summary>A person's role as a reader sees it.</summary>
    public static string RoleWord(CommsPersonDto person) => person.Kind switch
    {
        CommsRecipientKind.Client => "Client",
        CommsRecipientKind.Staff => "Staff",
        _ => person.IsPrimaryContact ? "Primary contact" : "Other contact",
    };

    /// <summary>The client this person stands for, offered as a filter. Staff have none.</summary>
    public static string ClientWord(CommsPersonDto person) => person.Kind switch
    {
        CommsRecipientKind.Client => person.Name,
        CommsRecipientKind.Contact => string.IsNullOrWhiteSpace(person.ClientName) ? "None" : person.ClientName.Trim(),
        _ => "None",
    };

    /// <summary>
    /// Staff have no key worker, so they get "None". Others with a blank key worker read "Not
    /// recorded".
    /// </summary>
    public static string KeyWorkerWord(CommsPersonDto person) =>
        person.Kind == CommsRecipientKind.Staff
            ? "None"
            : (string.IsNullOrWhiteSpace(person.Merge.KeyWorker) ? "Not recorded" : person.Merge.KeyWorker.Trim());

    /// <summary>
    /// Same channel split as ReachWord, capitalised as a filter label.
    /// </summary>
    public static string ReachLabel(CommsChannel channel) => channel == CommsChannel.Sms ? "Can be texted" : "Can be emailed";

    /// <summary>
    /// Three outcomes: the reason when the person cannot be ticked, the plain reach label when the
    /// copy goes to them directly, or "Through their primary contact" when CommsLetterRules names
    /// an owner.
    /// </summary>
    public static string ReachState(CommsPersonDto person, CommsChannel channel) =>
        !CommsLetterRules.CanTick(person, channel)
            ? UnreachableReason(person, channel)
            : CommsLetterRules.ContactOwner(person, channel) == null
                ? ReachLabel(channel)
                : "Through their primary contact";

    /// <summary>
    /// Who a client's letter also reaches, per choice. Primary contact is a
    /// choice of its own rather than a fourth kind of contact.
    /// </summary>
    public sealed record AlsoChoice(string Key, string Label, Func<CommsPersonDto, bool> Test);

    /// <summary>
    /// These keys, "family", "pro" and "other", are what AlsoAdded looks up in its on set, and
    /// "family" is what FamilyFor reads.
    /// </summary>
    public static readonly IReadOnlyList<AlsoChoice> AlsoChoices =
    [
        new("family", "Family and friends", k => k.Type == "Family or friend"),
        new("pro", "Professionals", k => k.Type == "Professional"),
        new("other", "Other contacts", k => k.Type == "Other contact"),
    ];

    /// <summary>
    /// Matched on IsPrimaryContact alone, so a primary contact can also satisfy one of the type
    /// choices.
    /// </summary>
    public static readonly AlsoChoice PrimaryChoice = new("primary", "Primary contact", k => k.IsPrimaryContact);

    /// <summary>
    /// The choices Also send to offers. Where the primary contact does not get
    /// the client's letter, Primary contact is offered first.
    /// </summary>
    public static IReadOnlyList<AlsoChoice> AlsoChoicesFor(bool primaryGetsClientsLetter) =>
        primaryGetsClientsLetter ? AlsoChoices : new[] { PrimaryChoice }.Concat(AlsoChoices).ToArray();

    /// <summary>
    /// The contacts a ticked set of clients reaches. Each choice reaches the
    /// clients ticked now; none apply to staff. The people already in the set
    /// stay out, so ticking them again is not counted as an addition.
    /// </summary>
    public static List<CommsPersonDto> ContactsOf(IReadOnlyCollection<CommsPersonDto> ticked, IEnumerable<CommsPersonDto> everyone, CommsChannel channel, Func<CommsPersonDto, bool> test, bool primaryGetsClientsLetter = true)
    {
        // Ticked clients are kept by PersonId. Contacts are matched on their own PersonId, so here
        // a contact's PersonId must carry its client's id.
        var clients = ticked.Where(t => t.Kind == CommsRecipientKind.Client).Select(t => t.PersonId).ToHashSet();
        // With no client ticked nothing is added, even if contacts are ticked.
        if (clients.Count == 0)
            return [];
        // Everyone already ticked, by Key, is excluded, so a contact ticked by hand is not counted
        // again.
        var keys = ticked.Select(t => t.Key).ToHashSet(StringComparer.Ordinal);
        return everyone.Where(k =>
            k.Kind == CommsRecipientKind.Contact &&
            clients.Contains(k.PersonId) &&
            !keys.Contains(k.Key) &&
            // A primary contact who gets the client's letter anyway is not added.
            (!primaryGetsClientsLetter || !k.IsPrimaryContact) &&
            CommsLetterRules.CanTick(k, channel) &&
            test(k)).ToList();
    }

    /// <summary>The contacts the chosen Also send to choices add to the ticked clients.</summary>
    public static List<CommsPersonDto> AlsoAdded(IReadOnlyCollection<CommsPersonDto> ticked, IEnumerable<CommsPersonDto> everyone, CommsChannel channel, IReadOnlyCollection<string> on, bool primaryGetsClientsLetter = true) =>
        on.Count == 0
            ? []
            : ContactsOf(ticked, everyone, channel, k => AlsoChoicesFor(primaryGetsClientsLetter).Any(c => on.Contains(c.Key) && c.Test(k)), primaryGetsClientsLetter);

    /// <summary>What a choice ticked now adds.</summary>
    public static string? AlsoNote(int added, bool clientsTicked) =>
        added > 0
            ? Count(added, "contact", "contacts") + " added"
            : !clientsTicked
                ? "No clients ticked yet"
                : null;

    public static string AlsoTitle(string label, bool clientsTicked, CommsChannel channel) =>
        clientsTicked ? $"Their {label.ToLower(Words)} who {ReachWord(channel)}" : "Tick a client to see who this adds";

    public static string AddedWith(string client) => $"Added with {client}";

    /// <summary>
    /// "family" wins over "primary", giving "all", "primary" or "none". These are the strings
    /// FamilyWords reads.
    /// </summary>
    public static string FamilyFor(IReadOnlyCollection<string> also)
    {
        return !also.Contains("family") ? (!also.Contains("primary") ? "none" : "primary") : "all";
    }

    /// <summary>
    /// With no filters the rule group has nothing to match. Otherwise it gives, for example, "2
    /// filters, 10 people today, with each client's family and friends." followed by the update
    /// sentence.
    /// </summary>
    public static string ByRulesLine(int filters, int people, string family) =>
        filters <= 0
            ? "Set a filter first."
            : $"{Count(filters, "filter", "filters")}, {Count(people, "person", "people")} today{FamilyWords(family)}. It updates itself as people join, leave or change.";

    /// <summary>
    /// A fixed group needs at least one ticked person.
    /// </summary>
    public static string ByPeopleLine(int people, string family) =>
        people <= 0
            ? "Tick someone first."
            : $"{Count(people, "person", "people")}{FamilyWords(family)}. It stays as these people until you change it.";

    /// <summary>
    /// One filter takes "that filter" and more take "those filters". The sentence then warns that
    /// the group may be wider than the list shows.
    /// </summary>
    public static string NotKeptLine(IReadOnlyList<string> notKept) =>
        $"Not kept in the group: {string.Join(", ", notKept)}. Groups cannot use {(notKept.Count == 1 ? "that filter" : "those filters")} yet, " +
        "so the group may hold more people than the list shows.";

    private static string FamilyWords(string family)
    {
        // Any value other than "all" or "primary", including "none", adds nothing to the line.
        var str = family;
        return str == "all"
            ? ", with each client's family and friends"
            : (str == "primary" ? ", with each client's primary contact" : "");
    }
}
