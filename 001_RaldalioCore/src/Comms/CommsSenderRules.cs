using System.Text.RegularExpressions;

namespace Raldalio.Core.Comms;

/// <summary>
/// The rules the Comms page enforces before it hands anything to Amazon SES: which
/// addresses the app may send from, and the DNS records a domain must carry.
/// </summary>
public static partial class CommsSenderRules
{
    /// <summary>How long a sender's name may be.</summary>
    public const int FromNameMax = 200;

    /// <summary>The longest an email address may be (RFC 5321).</summary>
    public const int AddressMax = 254;

    /// <summary>
    /// The sending domain an address uses, or null if the address is not shaped like one.
    /// </summary>
    public static string? DomainOf(string? address)
    {
        // A null or blank address trims to empty, LastIndexOf gives -1 and the address is refused.
        var value = (address ?? "").Trim();
        var at = value.LastIndexOf('@');
        // An address with no local part, or with more than one '@', is refused. The first and last
        // '@' match only when there is exactly one.
        if (at <= 0 || at != value.IndexOf('@') || value.Length > AddressMax) return null;
        // The local part must be 1 to 64 of the allowed characters. The domain part then goes
        // through the same shape check as a typed domain.
        return LocalShape().IsMatch(value[..at]) ? Domain(value[(at + 1)..]) : null;
    }

    /// <summary>
    /// Whether the app may send from <paramref name="address"/>: only from one of the
    /// verified domains.
    /// </summary>
    public static bool CanSendFrom(string? address, IEnumerable<string> verifiedDomains)
    {
        // The domain comes back lower-cased, and verified domains are compared ignoring case, so
        // either may be stored in any case.
        var domain = DomainOf(address);
        return domain != null
            && verifiedDomains.Contains(domain, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The DKIM CNAME records SES expects, one per token.</summary>
    public static IReadOnlyList<CommsDnsRecord> DkimRecords(string domain, IEnumerable<string> tokens) =>
        tokens.Where(t => !string.IsNullOrWhiteSpace(t))
              .Select(t => new CommsDnsRecord("CNAME", t + "._domainkey." + domain,
                                              t + ".dkim.amazonses.com"))
              .ToList();

    /// <summary>
    /// The words that say who hears back about an email: the sender, or nobody when the
    /// email has no reply address.
    /// </summary>
    public static string RepliesWord(CommsReplies replies) =>
        replies == CommsReplies.NoReply ? "Nobody: the email says replies are not read"
                                        : "The person who sent it";

    /// <summary>
    /// A note saying that replies are not read, with a phone number or email address to
    /// use instead. With neither, it names the organisation, or says only to contact us
    /// directly.
    /// </summary>
    public static string? NoReplyNotice(string? phone, string? email, string organisation)
    {
        // A blank value counts as absent, so whitespace never yields "call " followed by nothing.
        static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
        // The phone comes before the email. With both, the note reads "call 0123 or email x@y".
        var contact = new[] { Clean(phone) is { } p ? "call " + p : null,
                              Clean(email) is { } e ? "email " + e : null }
                      .OfType<string>().ToList();
        // The result is never null, which is why the letter overload can use '!'.
        return "Replies to this email are not read. " +
               (contact.Count > 0
                   ? "To reach us, " + string.Join(" or ", contact) + "."
                   : Clean(organisation) is { } o
                       ? "To reach us, contact " + o + " directly."
                       : "To reach us, contact us directly.");
    }

    /// <summary>The letter flavour: the signature's phone number is preferred over the letterhead's.</summary>
    public static string NoReplyNotice(string? signaturePhone, string? signatureEmail,
        string? letterheadPhone, string organisation) =>
        NoReplyNotice(string.IsNullOrWhiteSpace(signaturePhone) ? letterheadPhone : signaturePhone,
                      signatureEmail, organisation)!;

    /// <summary>The domain part of an address the rules accept, or null.</summary>
    public static string? Domain(string? value)
    {
        // "@Example.org." becomes "example.org": a leading '@' and a trailing dot are dropped, and
        // the domain is lower-cased to match DomainShape.
        var candidate = (value ?? "").Trim().TrimStart('@').TrimEnd('.').ToLowerInvariant();
        return candidate.Length > 3 && candidate.Length <= 253
            && DomainShape().IsMatch(candidate) ? candidate : null;
    }

    /// <summary>The words shown for a domain's verification status.</summary>
    public static string StatusWords(CommsDomainStatus status) => status switch
    {
        CommsDomainStatus.Verified => "Verified",
        CommsDomainStatus.Failed   => "The DNS records were not found",
        _                          => "Waiting for the DNS records",
    };

    /// <summary>
    /// Every label is 1 to 63 characters and must not start or end with a hyphen. There must be at
    /// least one dot, and the last label must be 2 to 63 letters.
    /// </summary>
    [GeneratedRegex(@"^(?=.{1,253}$)([a-z0-9](?:[a-z0-9-]{0,61}[a-z0-9])?\.)+[a-z]{2,63}$")]
    private static partial Regex DomainShape();

    /// <summary>
    /// Only the unquoted characters are allowed. A dot may appear anywhere, including twice in a
    /// row.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~.-]{1,64}$")]
    private static partial Regex LocalShape();
}
