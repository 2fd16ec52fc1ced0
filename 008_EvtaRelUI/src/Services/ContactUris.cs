using Raldalio.Core.Services;

namespace EvtaRel.UI.Services;

/// The `tel:`/`sms:`/`mailto:` links for a person's contact fields. A value that
/// cannot be read as such a link gives none.
public static class ContactUris
{
    /// `tel:` URIs carry digits only; a leading `+` is the country prefix and is kept.
    public static string? Tel(string? number)
    {
        if (string.IsNullOrWhiteSpace(number))
            return null;
        var trimmed = number.Trim();
        // The plus sign is kept only when it is the first non-blank character. A plus anywhere
        // later is dropped with the other non-digits.
        var prefix = trimmed.StartsWith('+') ? "+" : string.Empty;
        // For example, "+64 (9) 123-4567" gives "tel:+6491234567". Input with no digits at all
        // gives no link.
        var digits = new string(trimmed.Where(char.IsAsciiDigit).ToArray());
        return digits.Length == 0 ? null : $"tel:{prefix}{digits}";
    }

    /// The texting application's own link, with the same digits as <see cref="Tel"/>.
    public static string? Sms(string? number)
        => Tel(number) is { } tel ? $"sms:{tel["tel:".Length..]}" : null;

    /// A text with a pre-filled, percent-encoded body.
    public static string? Sms(string? number, string? body)
    {
        // With no readable number there is never a link, whatever the body.
        if (Sms(number) is not { } link)
            return Sms(number);
        return string.IsNullOrWhiteSpace(body)
            ? link
            : $"{link}?body={Uri.EscapeDataString(body.Trim())}";
    }

    /// `mailto:` accepts a single address or a comma list.
    public static string? Mail(string? address)
    {
        // One unreadable entry drops the whole link, not just that address.
        var parsed = MailRecipients.Parse(address);
        return parsed.Unreadable is not null || parsed.Addresses is not { Count: > 0 }
            ? null
            : $"mailto:{string.Join(',', parsed.Addresses)}";
    }
}
