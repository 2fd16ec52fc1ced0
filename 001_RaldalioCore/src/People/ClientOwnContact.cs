using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.People;

/// <summary>
/// The tests behind the offer to take on a client's own details when
/// one of their contacts is given as their primary, all decided
/// without touching the database.
///
/// An Raldalio brain is one agency's own: the "clients" who share one
/// are an organisation's people, and one organisation's contact list
/// is its own business. So sharing a person and sharing a phone number
/// are different questions - and what an organisation treats as one of
/// its own telephone numbers is equally its own business, which is why
/// no list of those lines is settled here.
/// </summary>
public static class ClientOwnContact
{
    /// <summary>
    /// Where a given contact's details stand against the client's own.
    /// The names test on their own, and so does the email alone; the
    /// number test is along with something else because numbers a
    /// family shares are ordinary, and a match of one named nobody has
    /// nothing to go on.
    /// </summary>
    public enum Match { None, SameEmail, SamePhone, SamePhoneAndEmail, OwnName }

    /// <summary>
    /// How a person appears on a record, compared as full names.
    ///
    /// Only the client's own record may be read this way, where one
    /// name is unambiguous. Against another client's means comparing
    /// two different people by name, and two records of the same
    /// person do not always carry the same one, so checking each
    /// holder's own numbers is what settles it.
    /// </summary>
    public readonly record struct Names(string First, string Last, string? Full, string? Legal);

    /// <summary>
    /// Whether a contact named is the client themselves rather than a
    /// contact about them, compared the same way the question is put.
    ///
    /// The flag is the record's own statement of this and never revoked,
    /// but it outlives the record: a person recorded as their own contact
    /// once and then as a second person afterwards carries it into the
    /// network, where handing the details to it sets the record to
    /// itself. The name settles it for that and for a record that was
    /// simply never marked, which a contact added along the way can be.
    /// Name rather than phone, which two members of a household share and
    /// which can be mis-entered.
    /// </summary>
    public static bool IsTheClient(bool selfFlag, string contactName, Names client) =>
        selfFlag || IsOwnName(contactName, client);

    /// <summary>
    /// Case- and spacing-insensitive comparison of a contact's name
    /// with the client's. The names are the holder's own record and
    /// not a lookup across persons, so neither the matching rule nor
    /// what counts as a different number is taken from another
    /// organisation.
    /// </summary>
    public static bool IsOwnName(string contactName, Names client)
    {
        // Names are compared after trimming, collapsing inner whitespace and lowering case. For
        // example, "  Ana   Smith " and "ana smith" agree.
        var name = Normalize(contactName);
        // An empty or all-blank contact name never matches. This also keeps an empty Full or Legal
        // from matching an empty name.
        if (name.Length == 0) return false;

        // The name matches when it equals any of three forms: first and last joined by a space,
        // Full, or Legal. Normalize treats a null Full or Legal as empty, and the check just above
        // has ruled empty out, so a null form never matches.
        return name == Normalize($"{client.First} {client.Last}")
            || name == Normalize(client.Full!)
            || name == Normalize(client.Legal!);
    }

    /// <summary>
    /// The invariant form that may be written down from what someone
    /// entered, where the typed form is the one that gets shown.
    ///
    /// The shape is kept, since constructing one normalises it and the
    /// comparison here has always done so: a number still begins with
    /// its own zero under the country code that follows it, which turns
    /// "021" into the same as "+64 21".
    /// </summary>
    public static bool SamePhone(string a, string b)
    {
        // An entry that gives no digits has an empty key and never matches anything, not even
        // another empty one.
        var x = PhoneKey(a);
        return x.Length > 0 && x == PhoneKey(b);
    }

    /// <summary>
    /// Email addresses compare ignoring case, as mail delivery does
    /// regardless, and an empty one already holds nothing.
    ///
    /// No trim of anything else: one organisation's view of a number is
    /// its own, the form can name an organisation's own email separately
    /// where it matters, and nothing here hands over a record's email as
    /// an answer to anything.
    /// </summary>
    public static bool SameEmail(string? a, string? b)
    {
        // Null is treated as empty and the address is trimmed. An empty address never matches.
        var x = (a ?? "").Trim();
        return x.Length > 0 && x.Equals((b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Whether a contact stays in the network when taken on, which is
    /// what decides between updating the record in place and winding it
    /// up.
    ///
    /// Most never held anything but contact details, have no decision-
    /// making to make and are not the emergency one. Any one of those
    /// sets the record aside rather than reassigning it: reassigning
    /// would move a health record, a plan and their correspondence onto
    /// a different database row, and the person's kin and their record
    /// are not the same path anywhere else in the system either. Family
    /// percentages break it apart the same way, where one record first
    /// held them.
    /// </summary>
    public static bool StaysInNetwork(bool holdsDetailOnlyHere, bool isEmergency, bool hasDecisionMaking) =>
        holdsDetailOnlyHere || isEmergency || hasDecisionMaking;

    /// <summary>
    /// Where a contact's details stand against the client's, compared
    /// one number against one number as entered — which is what says
    /// which one it was.
    ///
    /// The numbers the client's own record already holds are given as a
    /// familiar rather than eligibility: the caller's HomePhone and
    /// MobilePhone and EmailAddress from ClientQueryService. What counts
    /// as the same says nothing here, SamePhone and SameEmail being the
    /// only tests, since none of a contact's own numbers is a property
    /// of the person — a family often shares one, and
    /// ClientContactService holds the lines of its own to tell apart.
    /// </summary>
    public static Match Compare(
        string contactName,
        IEnumerable<string> phones,
        string? email,
        Names client,
        IReadOnlyCollection<string> ownPhones,
        IReadOnlyCollection<string> ownEmails)
    {
        // The name is tested first, so a name match is reported as OwnName even when phone or
        // email also match.
        if (IsOwnName(contactName, client)) return Match.OwnName;

        // Every contact number is tried against every number on the client's own record. Any
        // single pair that agrees makes this true.
        bool phone = phones.Any(p => ownPhones.Any(own => SamePhone(p, own)));
        // A null or blank contact email makes this false whatever the client's own emails are.
        bool emailMatch = ownEmails.Any(own => SameEmail(email, own));

        return (phone, emailMatch) switch
        {
            (true, true) => Match.SamePhoneAndEmail,
            (true, false) => Match.SamePhone,
            (false, true) => Match.SameEmail,
            _ => Match.None
        };
    }

    /// <summary>
    /// Whether the offer would be made for this contact now.
    ///
    /// Made when a contact comes to be the primary one, itself or by an
    /// existing primary being unset: told once each time the answer
    /// changes, without the person right beside it re-asked while its
    /// details stand as they were. Asked before the unset, so a person
    /// not yet set against their own details isn't yet recorded as
    /// making the switch — a checkbox turned off and back on is a fresh
    /// click, and still counts.
    /// </summary>
    public static bool Asks(Match now, bool isPrimary, bool wasPrimary, Match before) =>
        isPrimary && now != Match.None && (!wasPrimary || now != before);

    /// <summary>
    /// The offer for it, in the words of the standard two-button prompt,
    /// with what it would change about the client's details.
    ///
    /// The question names the match rather than asking for a definite
    /// yes, which over a shared number or address cannot be had from a
    /// number alone, and so does each option, so it restates what the
    /// prompt cannot see at the point of asking.
    /// </summary>
    public static (string Question, IReadOnlyList<string> Options) Question(
        Match match, string clientFirst, string contactName)
    {
        // This closing line is shared by both prompts, so they end on what happens without a
        // primary.
        var otherwise =
            $"With no primary contact, {clientFirst}'s own number and email are the ones used.";

        // For a name match the question is whether the client is their own primary, and the first
        // option explains what a primary contact is.
        if (match == Match.OwnName)
            return (
                $"Make {clientFirst} their own primary contact?",
                [
                    $"{contactName.Trim()} is {clientFirst}'s own name. A primary contact is someone else who answers for {clientFirst}.",
                    otherwise
                ]);

        // This chooses the noun for the prompt: "number and email" for both, "email" for
        // SameEmail, and "number" for everything else. Only SamePhone is expected to reach the
        // last case, because Asks never offers for None.
        string what = match == Match.SamePhoneAndEmail ? "number and email"
                    : match == Match.SameEmail         ? "email" : "number";
        // The verb agrees with the noun, so a compound subject takes "are".
        string are = match == Match.SamePhoneAndEmail ? "are" : "is";

        // For phone and email matches the prompt says a shared detail can be right, and names
        // being the client as the other reading.
        return (
            $"Same {what} as {clientFirst}?",
            [
                $"The {what} given here {are} already on {clientFirst}'s own record. That can be right, as families often share them.",
                $"If this person is {clientFirst}, no primary contact is needed. {otherwise}"
            ]);
    }

    /// <summary>
    /// The digits with whatever the agency's own domestic and
    /// international shapes join up under the country code, 021 and
    /// +64 21, so two entries of one line agree whichever way each one
    /// was written.
    /// </summary>
    private static string PhoneKey(string number)
    {
        // A null number is read as empty, and every non-digit character is dropped, including "+",
        // spaces and dashes.
        var digits = new string((number ?? "").Where(char.IsAsciiDigit).ToArray());
        // A leading 64 followed by more than six further digits is rewritten to a leading zero.
        // For example, "+64 21 123 4567" gives digits 64211234567, which become 0211234567, the
        // same as "021 123 4567". A digit string of eight or fewer that starts with 64 is left as
        // it is.
        return digits.StartsWith("64", StringComparison.Ordinal) && digits.Length > 8
            ? "0" + digits[2..]
            : digits;
    }

    /// <summary>
    /// A null separator array makes Split break on any whitespace. Empty pieces are removed, so
    /// runs of spaces and tabs collapse to a single space.
    /// </summary>
    private static string Normalize(string? s) =>
        string.Join(' ', (s ?? "").Split((char[])null!, StringSplitOptions.RemoveEmptyEntries))
            .ToLowerInvariant();
}
