namespace Raldalio.Core.Switches;

/// <summary>
/// What an offline copy holds and when it is brought up to date.
/// </summary>
public static class OfflineCopySwitches
{
    /// <summary>Whether computers allowed it are sent caseload copies.</summary>
    public static readonly SwitchKey Copy = new(
        "offline.copy",
        "Computers approved for offline access receive an encrypted, read-only copy of their " +
        "holder's caseload when the holder signs in online. When this is off, no copy is sent.");

    /// <summary>Whether the people a computer's holder opened online recently are held.</summary>
    public static readonly SwitchKey CopyRecent = new(
        "offline.copy-recent",
        "An offline copy also holds the people its holder opened online in the last " +
        "seven days. When this is off, the people its holder opened recently are not added.");

    /// <summary>Whether the people a computer's holder chose are held.</summary>
    public static readonly SwitchKey CopyPicks = new(
        "offline.copy-picks",
        "An offline copy also holds the people its holder chose to keep on their " +
        "computer. When this is off, the people its holder chose are not added.");

    /// <summary>Whether each computer's copy is brought up to date while nobody is signed in on it.</summary>
    public static readonly SwitchKey CopyBackground = new(
        "offline.copy-background",
        "A computer approved for offline access keeps its copy up to date while the " +
        "app is closed, for a time after its holder last signed in with their password. " +
        "When this is off, a copy is brought up to date only while its holder is signed in.");

    /// <summary>Every switch in this group, for a caller that needs one place's list.</summary>
    public static IReadOnlyList<SwitchKey> All { get; } =
        [Copy, CopyRecent, CopyPicks, CopyBackground];

    /// <summary>
    /// Whether phones are sent copies of their holder's roster.
    /// </summary>
    public static readonly SwitchKey Phone = new(
        "offline.phone",
        "Phones armed to open without Raldalio receive an encrypted, read-only copy of " +
        "their holder's roster and the clients on it. When this is off, no copy is sent to a phone.");
}
