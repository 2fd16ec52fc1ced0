using Raldalio.Core.Comms;
using Stored = Raldalio.Application.DTOs.Comms;

namespace Raldalio.Application.DTOs.Comms;

/// <summary>
/// Which people are left out of the list to send to, because a sendee already stands
/// for them.
/// </summary>
/// <remarks>
/// A sendee's primary contact is also a contact of theirs, so when drawn separately
/// they would get the same letter twice by email. This only trims the list of chosen
/// people; sending by text is left as it is.
/// </remarks>
public static class CommsPrimaryCopy
{
    /// <summary>
    /// Whether a sendee's primary contact is held to stand for them in the list, by
    /// email.
    /// </summary>
    public static bool ReachesPrimary(Stored.CommsPersonDto client)
        => client is { Kind: CommsRecipientKind.Client, PrimaryContactId: not null }
           && !client.DeclinesEmail
           && (!string.IsNullOrWhiteSpace(client.EmailOf)
               || !string.IsNullOrWhiteSpace(client.AlsoToEmail));

    /// <summary>
    /// The people out of <paramref name="chosen"/>, not worth their own letter when the
    /// person they pair with already stands for them.
    /// </summary>
    /// <remarks>
    /// The check runs through the chosen list itself.
    /// </remarks>
    public static List<Stored.CommsPersonDto> WithoutCoveredPrimaries(
        IReadOnlyList<Stored.CommsPersonDto> chosen,
        bool email)
    {
        // Text sends are never trimmed, so the list comes back whole. It is still a new list, so
        // the caller may change it without touching the input.
        if (!email)
            return chosen.ToList();

        // Each pair is (sendee's PersonId, their primary contact's id). A contact is dropped only
        // when both parts match, so the same contact chosen for another person still gets a
        // letter.
        var covered = chosen
            .Where(ReachesPrimary)
            .Select(c => (clientId: c.PersonId, contactId: c.PrimaryContactId!.Value))
            .ToHashSet();
        // When no sendee qualifies, nothing can be dropped. Returning early skips the second pass.
        if (covered.Count == 0)
            return chosen.ToList();

        // Keeps every entry that is not a Contact with a ContactId, plus contacts whose pair is
        // not covered. Order is kept. Sendees themselves are never removed.
        return chosen
            .Where(p => p is not { Kind: CommsRecipientKind.Contact, ContactId: int id }
                        || !covered.Contains((p.PersonId, id)))
            .ToList();
    }

    /// <summary>What the letter is addressed as, for the service user it was sent for,
    /// cut to 200 characters.</summary>
    public static string SentAs(string clientName)
    {
        // The fixed words add 35 characters to twice the name. A name of 82 characters gives
        // exactly 200. At 83 characters the text is 201 long and loses its last character.
        var words = $"Primary contact of {clientName}, sent {clientName}'s letter";
        // Range slicing keeps the first 200 characters. Shorter text comes back unchanged.
        return words.Length <= 200 ? words : words[..200];
    }
}
