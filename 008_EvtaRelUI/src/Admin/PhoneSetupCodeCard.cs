/*
 * Turns an issued phone setup code into what a card shows. A blank QR text, email or mobile
 * becomes null, and the email and mobile are trimmed. Those nulls decide whether the QR code and
 * the email and text options appear. The code is split on hyphens, both for showing it in groups
 * and for spelling it out.
 */
using Raldalio.Application.DTOs.Auth;

namespace EvtaRel.UI.Admin;

/// <summary>What goes on the card when somebody else makes a phone's setup code for you.</summary>
public sealed record PhoneSetupCodeCard(
    string Code,
    DateTime ExpiresAtUtc,
    string? QrText,
    string? Email,
    string? Mobile)
{
    public const string EmailChannel = "Email";
    public const string TextChannel = "Text";

    public static PhoneSetupCodeCard From(PhoneSetupCodeIssuedDto issued)
    {
        ArgumentNullException.ThrowIfNull(issued);
        return new PhoneSetupCodeCard(
            issued.Code,
            issued.ExpiresAt,
            string.IsNullOrWhiteSpace(issued.QrText) ? null : issued.QrText,
            string.IsNullOrWhiteSpace(issued.Email) ? null : issued.Email.Trim(),
            string.IsNullOrWhiteSpace(issued.Mobile) ? null : issued.Mobile.Trim());
    }

    public string WorksLine =>
        "Works once, until " + PhoneSetupCodeWords.Stamp(ExpiresAtUtc) + ".";

    /// <summary>The code letter by letter, one group at a time.</summary>
    public string Spoken => string.Join(", ",
        Code.Split('-', StringSplitOptions.RemoveEmptyEntries)
            .Select(group => string.Join(' ', group.ToCharArray())));

    /// <summary>
    /// Empty pieces are dropped, so "AB--CD" gives "AB" and "CD", and Spoken gives "A B, C D".
    /// </summary>
    public IReadOnlyList<string> Groups => Code.Split('-', StringSplitOptions.RemoveEmptyEntries);

    public bool ShowsQr => QrText is not null;

    public string? EmailLabel => Email is null ? null : "Email it to " + Email;

    public string? TextLabel => Mobile is null ? null : "Text it to " + Mobile;

    public string HowTo(bool forSelf, string firstName)
    {
        if (!forSelf)
        {
            // A blank first name falls back to "They open".
            var who = string.IsNullOrWhiteSpace(firstName) ? "They open" : firstName.Trim() + " opens";
            return who + (ShowsQr
                ? " Raldalio on their phone, chooses Enter your code, and types this code or scans it."
                : " Raldalio on their phone, chooses Enter your code, and types this code.");
        }

        // For the person's own phone the wording is in the second person. Only the QR mention
        // changes with ShowsQr.
        return ShowsQr
            ? "Open Raldalio on your phone, choose Enter your code, and type this code or scan it."
            : "Open Raldalio on your phone, choose Enter your code, and type this code.";
    }
}
