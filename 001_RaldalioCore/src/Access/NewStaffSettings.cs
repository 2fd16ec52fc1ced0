/*
 * Holds the settings new staff receive and turns typed text into a clean list of work domains.
 * ParseDomains normalizes each typed entry, and IsWorkDomain later compares an address's domain,
 * taken by DomainOf, against that list.
 */
namespace Raldalio.Core.Access;

// What new staff get. Seed is what arrives when nothing was stored.
public sealed record NewStaffSettings(AppTicks Apps, bool WorkPhones, IReadOnlyList<string> WorkDomains)
{
    public static NewStaffSettings Seed { get; } = new(new AppTicks(true, true, true, true), false, Array.Empty<string>());

    public static string DomainOf(string address)
    {
        var s = address?.Trim() ?? string.Empty;
        int at = s.LastIndexOf('@');
        return at < 0 ? string.Empty : s[(at + 1)..].ToLowerInvariant();
    }

    // An exact domain match, ignoring case.
    public bool IsWorkDomain(string address)
    {
        var d = DomainOf(address);
        return d.Length > 0 && WorkDomains.Any(w => string.Equals(w, d, StringComparison.OrdinalIgnoreCase));
    }

    public static (IReadOnlyList<string>? Domains, string? Problem) ParseDomains(string? typed)
    {
        var parts = new List<string>();
        foreach (var typedPart in (typed ?? string.Empty)
                     .Split([',', '\n', '\r', ';', ' '], StringSplitOptions.RemoveEmptyEntries))
        {
            var p = typedPart.Trim().TrimStart('@').ToLowerInvariant();
            if (p.Length == 0)
                continue;
            // The first bad entry fails the whole parse, returning no list.
            if (p.Length > 253 || !p.Contains('.') || p.StartsWith('.') || p.EndsWith('.')
                || p.Any(c => !(char.IsAsciiLetterOrDigit(c) || c == '-' || c == '.')))
                return (null, $"\"{typedPart.Trim()}\" is not an email domain. Type it like examplegroup.example.");
            if (!parts.Contains(p))
                parts.Add(p);
        }
        // The 20 limit is counted after duplicates are dropped.
        return parts.Count > 20 ? (null, "Up to 20 domains.") : ((IReadOnlyList<string>)parts, null);
    }
}
