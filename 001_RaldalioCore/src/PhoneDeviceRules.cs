namespace Raldalio.Core;

/// <summary>
/// The phone device rules, in one place so the API and the route helper cannot drift apart: the wrong-PIN
/// withdrawal, the freshness window for a password sign-in, and the per-role phone limit.
/// </summary>
public static class PhoneDeviceRules
{
    /// <summary>Wrong PINs in a row that withdraw the PIN and demand a password.</summary>
    public const int Tries = 5;

    /// <summary>The phone limit a role starts with.</summary>
    public const int DefaultLimit = 1;

    /// <summary>The lowest a role can be allowed — a role always keeps at least one phone it can open.</summary>
    public const int MinimumLimit = 1;

    /// <summary>The highest a role can be allowed.</summary>
    public const int MaximumLimit = 10;

    /// <summary>The longest device name kept.</summary>
    public const int NameLength = 100;

    /// <summary>The longest version text kept.</summary>
    public const int VersionLength = 32;

    /// <summary>How many tries are left, for the screen to say so. Zero on the refusal itself.</summary>
    public static int TriesLeft(int wrongInARow) => Math.Max(0, Tries - wrongInARow);

    /// <summary>Whether this wrong PIN withdraws the PIN.</summary>
    public static bool Withdraws(int wrongInARow) => wrongInARow >= Tries;

    /// <summary>How long a master-password sign-in counts as "just now" for setting a PIN.</summary>
    public static readonly TimeSpan FreshPassword = TimeSpan.FromMinutes(10);

    /// <summary>Whether a master-password sign-in is recent enough to start a PIN set-up, allowing a minute of clock skew the other way.</summary>
    public static bool PasswordIsFresh(DateTime? signedInAtUtc, DateTime nowUtc)
    {
        // Never having signed in with a password is never fresh.
        if (signedInAtUtc is not DateTime signedIn) return false;
        // A negative age means the sign-in time is ahead of this server's clock.
        var age = nowUtc - signedIn;
        // Fresh means from one minute in the future up to ten minutes old, inclusive at both ends.
        return age >= -TimeSpan.FromMinutes(1) && age <= FreshPassword;
    }

    /// <summary>
    /// How many of the other active phones a new one must first take off; null when the role has no limit.
    /// Never negative.
    /// </summary>
    public static int? ToReplace(int limit, int activeOthers) => limit > 0 ? Math.Max(0, activeOthers - limit + 1) : null;

    /// <summary>Control characters removed, trimmed, cut to the maximum, and null when nothing is left.</summary>
    public static string? Clean(string? text, int maximum)
    {
        // Null, empty and whitespace-only text all come back as null, never as "".
        if (string.IsNullOrWhiteSpace(text)) return null;
        // Control characters such as newlines and tabs are removed before trimming, so text made
        // only of them also ends as null.
        var kept = new string(text.Where(c => !char.IsControl(c)).ToArray()).Trim();
        // Dropping the controls can leave nothing, so emptiness is checked a second time.
        if (kept.Length == 0) return null;
        // Cut first, then trimmed, so the result can be shorter than the maximum but never longer.
        return kept.Length > maximum ? kept[..maximum].TrimEnd() : kept;
    }

    /// <summary>A name worth showing: the device's name first, then its model, otherwise "Phone".</summary>
    public static string Name(string? deviceName, string? model) => Clean(deviceName, NameLength) ?? Clean(model, NameLength) ?? "Phone";

    /// <summary>
    /// Where a phone says it keeps its key. A value that is not known is <see cref="PhoneKeyStorage.Unknown"/>.
    /// </summary>
    public static PhoneKeyStorage KeyStorage(string? reported) =>
        Enum.TryParse(reported?.Trim(), ignoreCase: true, out PhoneKeyStorage v) && Enum.IsDefined(v) ? v : PhoneKeyStorage.Unknown;

    /// <summary>Why this phone needs its owner again, said plainly for each reason.</summary>
    public static string Says(PhoneStatusReason reason) => reason switch
    {
        PhoneStatusReason.PinTries => "There were too many wrong PINs, so this phone needs your password. Sign in with your password to choose a new PIN.",
        PhoneStatusReason.PhoneAccessOff => "Your phone access was switched off. An administrator switches it on in the Admin centre, under Logins.",
        PhoneStatusReason.RemovedByAdministrator => "An administrator removed this phone from Raldalio. Sign in with your password to set it up again.",
        PhoneStatusReason.ReplacedAtLimit => "Another phone was set up for you, so this one was taken off. Sign in with your password to set it up again.",
        PhoneStatusReason.ReplacedBySetUp => "This phone was set up again, so this PIN no longer opens it. Sign in with your password.",
        _ => "This phone was removed from Raldalio. Sign in with your password to set it up again.",
    };
}
