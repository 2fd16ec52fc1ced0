using Raldalio.Application.DTOs.Users;
using Raldalio.Core.People;

namespace Raldalio.Client.Meetings;

/// <summary>
/// Who staff call about a person on a meeting's invitation list, and on which
/// numbers and addresses — decided once, here, rather than in the dialog that
/// draws the lists.
///
/// <para>
/// The client's primary contact comes first, with the contact's own numbers.
/// Where the client has no primary contact other than themselves, the client's
/// own recorded lines are offered instead.
/// </para>
/// </summary>
public static class MeetingCallContacts
{
    /// <summary>One contact to call, as a name and the ways of reaching them.</summary>
    public sealed record Person(string Name, string About, IReadOnlyList<Point> Points);

    /// <summary>One number or address, named as its holder labelled it.</summary>
    public sealed record Point(string Label, string Value, bool IsEmail);

    /// <summary>
    /// The client's primary contact with the contact's mobile, home and work
    /// numbers and email, falling back to the client's own phone and email where
    /// the contact has none; or, where there is no primary contact, the client
    /// themselves with their own recorded lines.
    /// </summary>
    public static Person? WhoToCall(UserDetailDto client)
    {
        // Used to tell whether a primary contact is in fact the client.
        ClientOwnContact.Names names = new(client.FirstName, client.LastName,
            client.FullName, client.AlsoKnownAs);

        // The first primary contact that is not the client wins; a contact marked primary but
        // recognised as the client by flag or name is passed over.
        if (client.Contacts.FirstOrDefault(c =>
                c.IsPrimaryContact
                && !ClientOwnContact.IsTheClient(c.IsSelf, c.Name, names))
            is { } primary)
        {
            // A relationship label such as "Mother" becomes a prefix with a separator, for example
            // "Mother · Ann's primary contact"; with no label the line starts at the name.
            string relationship = primary.RelationshipDisplay is { Length: > 0 } r
                ? r + " · "
                : "";
            string who = primary.Name
                            is { Length: > 0 } n
                            ? n
                            : "Primary contact";

            var points = new List<Point>();
            // Values are trimmed before both the duplicate check and storage, so " 0123" and
            // "0123" count as one number and only the first label is kept.
            void the(string label, string? v, bool email = false)
            {
                if (v is { Length: > 0 })
                    if (!points.Any(p => p.Value == v.Trim()))
                        points.Add(new(label, v.Trim(), email));
            }
            // Mobile first, then home, then work; duplicates are dropped.
            the("Mobile", primary.MobilePhone);
            // Home and work are added only if their number differs from every one already listed.
            the("Home", primary.HomePhone);
            the("Work", primary.WorkPhone);
            // The client's phone is used only when the contact has no usable number at all, not to
            // fill in a missing home or work line.
            if (points.Count == 0)
                // No number recorded for the contact: fall back to the client's.
                the("Phone", client.EffectivePhone);

            // An email equal to a number already listed is dropped by the shared duplicate check.
            the("Email", primary.Email, email: true);
            // The client's email is the fallback only when no email point was added; a contact
            // email dropped as a duplicate also leads here.
            if (!points.Any(p => p.IsEmail))
                // No address recorded for the contact: fall back to the client's.
                the("Email", client.EffectiveEmail, email: true);

            // The client's first name is used in the description, or their full name where no
            // first name is recorded.
            return new(who, $"{relationship}{First(client)}'s primary contact", points);
        }

        // No primary contact other than the client: offer the client's own lines.
        return new(Display(client), "The client · their own primary contact", Own(
            client.PhoneNumbers, client.Emails, client.PrimaryPhone, client.Email));
    }

    /// <summary>A staff invitee's own recorded phone numbers and email
    /// addresses.</summary>
    public static IReadOnlyList<Point> StaffPoints(UserDetailDto staff) =>
        Own(staff.PhoneNumbers, staff.Emails, staff.PrimaryPhone, staff.Email);

    /// <summary>One person's own recorded lines, primary first and then in
    /// display order, each named by its own label or else by its type; the single
    /// primary phone and email are the fallbacks where no entries are listed.</summary>
    private static List<Point> Own(
        IEnumerable<PhoneNumberDto> phones, IEnumerable<EmailAddressDto> emails, string? primaryPhone, string? email)
    {
        // Phones and emails share one list, so the duplicate check runs across both kinds.
        var points = new List<Point>();

        // Primary entries sort before others (true sorts after false, hence descending); display
        // order then decides among the rest. Blank numbers are skipped.
        foreach (var p in phones
                     .Where(p => p.Number is { Length: > 0 })
                     .OrderByDescending(p => p.IsPrimary)
                     .ThenBy(p => p.DisplayOrder))
            if (!points.Any(x => x.Value == p.Number!.Trim()))
                points.Add(new(p.Label is { Length: > 0 } l ? l : p.Type.ToString(), p.Number!.Trim(), false));
        // A person's own entries can be absent from a slim list while their
        // primary number remains.
        if (points.Count == 0 && primaryPhone is { Length: > 0 } fallbackPhone)
            points.Add(new("Phone", fallbackPhone.Trim(), false));
        // Tracks whether any listed email was actually added, so the single fallback email is used
        // only when none was.
        bool mailed = false;
        foreach (var e in emails
                     .Where(e => e.Email is { Length: > 0 })
                     .OrderByDescending(e => e.IsPrimary)
                     .ThenBy(e => e.DisplayOrder))
            if (!points.Any(x => x.Value == e.Email!.Trim()))
            {
                // Without its own label, an address is named by its type, for example "Work
                // email".
                points.Add(new(e.Label is { Length: > 0 } l ? l : $"{e.Type} email", e.Email!.Trim(), true));
                mailed = true;
            }
        if (!mailed && email is { Length: > 0 } fallbackEmail)
            points.Add(new("Email", fallbackEmail.Trim(), true));
        // The list may be empty when the person has no numbers or addresses recorded anywhere.
        return points;
    }

    /// <summary>The person's display name.</summary>
    private static string Display(UserDetailDto u) => u.FullName;

    /// <summary>The person's first name, or their display name where none is
    /// recorded.</summary>
    private static string First(UserDetailDto u)
    {
        // An empty first name counts as missing, the same as null.
        var f = u.FirstName;
        return f is { Length: > 0 } ? f : Display(u);
    }
}
