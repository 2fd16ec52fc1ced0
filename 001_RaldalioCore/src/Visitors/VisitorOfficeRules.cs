/*
 * Holds the rules for a visitor office: matching a typed name to a staff record, reading and
 * writing settings of comma-separated ids, deciding who is a host, making and checking rotating
 * scan codes, and timing a daily reminder. A scan code carries the office id and an HMAC token for
 * the current minute step. ReadScanCode splits the code apart, and ScanTokenIsCurrent rebuilds the
 * tokens for recent steps with the office's secret and compares them.
 */
using System.Security.Cryptography;
using System.Text;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Visitors;

public static class VisitorOfficeRules
{
    public const int PasswordMin = 6;
    public const int PasswordTries = 5;
    public static readonly TimeSpan PasswordPause = TimeSpan.FromMinutes(5);

    /// Collapses runs of whitespace to one space, trims and upper-cases,
    /// so names compare across case and spacing.
    public static string Normalise(string name) =>
        string.Join(' ', (name ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();

    /// <summary>
    /// Needs at least two words after normalising, so "  Jo   Smith " becomes "JO SMITH" and
    /// passes.
    /// </summary>
    public static bool HasFirstAndLast(string name) => Normalise(name).Contains(' ');

    public static bool IsFullName(string typed, string firstName, string lastName, string? preferredFirst = null, string? preferredLast = null)
    {
        var who = Normalise(typed);
        if (!who.Contains(' ')) return false;
        var firsts = new[] { firstName, preferredFirst }.Where(n => !string.IsNullOrWhiteSpace(n)).Select(Normalise);
        var lasts = new[] { lastName, preferredLast }.Where(n => !string.IsNullOrWhiteSpace(n)).Select(Normalise).ToList();
        // The whole typed name must equal one first name, a space and one last name. With first
        // "Jo", preferred first "Joanna" and last "Smith", "joanna  smith" matches but "Jo A
        // Smith" does not.
        return firsts.Any(f => lasts.Any(l => who == f + " " + l));
    }

    /// <summary>
    /// Blank and non-integer entries are dropped, and repeats keep their first position: " 3,
    /// x,3,7" gives [3, 7].
    /// </summary>
    public static IReadOnlyList<int> ParseIds(string? csv) =>
        (csv ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => (int?)(int.TryParse(s, out var n) ? n : null)).OfType<int>().Distinct().ToList();

    /// <summary>
    /// The ids are sorted and repeats removed, so [7, 3, 7] writes "3,7"; a null list writes an
    /// empty string.
    /// </summary>
    public static string JoinIds(IEnumerable<int> ids) => string.Join(',', (ids ?? Array.Empty<int>()).Distinct().Order());

    public static IReadOnlyList<AuthorityLevel> ParseBands(string? csv) =>
        ParseIds(csv).Where(n => Enum.IsDefined(typeof(AuthorityLevel), n)).Select(n => (AuthorityLevel)n).ToList();

    // A host is a staff whose own band or role is one of the ids the setting holds.
    public static bool IsHost(AuthorityLevel? band, int? roleId, IReadOnlyCollection<AuthorityLevel> bands, IReadOnlyCollection<int> roleIds)
    {
        if (band is { } b && bands.Contains(b)) return true;
        return roleId is { } r && roleIds.Contains(r);
    }

    public static readonly TimeSpan ScanStep = TimeSpan.FromSeconds(60);
    public const int ScanStepsBehind = 2;
    public const int ScanStepsToPick = 10;
    private const string Base32 = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";

    /// <summary>
    /// Whole seconds since the Unix epoch are divided by the step length, so 90 seconds after the
    /// epoch is step 1.
    /// </summary>
    public static long ScanStepOf(DateTime utc) => (long)(utc - DateTime.UnixEpoch).TotalSeconds / (long)ScanStep.TotalSeconds;

    public static string ScanCode(int officeId, string secret, long step) => $"{ScanPrefix}{officeId}:{ScanToken(officeId, secret, step)}";

    public const string ScanPrefix = "RALDALIO-VISITOR:";
    private const int ScanTokenLength = 10;

    public static (int OfficeId, string Token)? ReadScanCode(string code)
    {
        var text = (code ?? string.Empty).Trim();
        if (!text.StartsWith(ScanPrefix, StringComparison.OrdinalIgnoreCase)) return null;
        var part = text[ScanPrefix.Length..].Split(':');
        // Exactly one colon must follow the prefix, and the token must have exactly
        // ScanTokenLength characters. The token is upper-cased so that a lower-case scan still
        // compares.
        if (part.Length != 2 || !int.TryParse(part[0], out var officeId) || part[1].Length != ScanTokenLength) return null;
        return (officeId, part[1].ToUpperInvariant());
    }

    // A token is accepted for the current step and the given number of steps before it.
    public static bool ScanTokenIsCurrent(int officeId, string secret, string token, DateTime nowUtc)
        => ScanTokenIsCurrent(officeId, secret, token, nowUtc, ScanStepsBehind);

    public static bool ScanTokenIsCurrent(int officeId, string secret, string token, DateTime nowUtc, int stepsBehind)
    {
        var now = ScanStepOf(nowUtc);
        var probe = Encoding.ASCII.GetBytes(token);
        // With stepsBehind 2 this tries now, now-1 and now-2, so a code stays accepted for two to
        // three minutes.
        for (var step = now; step >= now - stepsBehind; step--)
            if (CryptographicOperations.FixedTimeEquals(probe, Encoding.ASCII.GetBytes(ScanToken(officeId, secret, step)))) return true;
        return false;
    }

    private static string ScanToken(int officeId, string secret, long step)
    {
        // The key is the UTF-8 bytes of the secret text, so a secret from NewScanSecret is used as
        // its Base64 string, not as the decoded bytes.
        var mac = HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes($"visitor-scan:{officeId}:{step}"));
        var chars = new char[ScanTokenLength];
        // Each of the first ten MAC bytes picks a character, modulo the alphabet's length.
        for (var i = 0; i < chars.Length; i++) chars[i] = Base32[mac[i] % Base32.Length];
        return new string(chars);
    }

    public static string NewScanSecret() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    // Due once the local time of day has reached the reminder time, unless it was already sent today.
    public static bool ReminderDue(TimeOnly? reminderAt, DateOnly? sentOn, DateTime localNow)
        => reminderAt is { } at && TimeOnly.FromDateTime(localNow) >= at && sentOn != DateOnly.FromDateTime(localNow);
}
