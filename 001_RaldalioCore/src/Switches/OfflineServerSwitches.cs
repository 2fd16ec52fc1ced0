namespace Raldalio.Core.Switches;

/// <summary>
/// One server's own gates on the offline service.
/// </summary>
public static class OfflineServerSwitches
{
    /// <summary>
    /// Whether this server serves an unattended caseload copy to a computer signing in by itself,
    /// for an organisation that also holds <see cref="OfflineCopySwitches.CopyBackground"/>.
    /// </summary>
    public static readonly SwitchKey CopyBackground = new(
        "offline.copy-background-server",
        "This server answers a copy refresh that a computer signs by itself while nobody is " +
        "signed in, for each organisation that also has offline.copy-background on. When this " +
        "is off, such a request is answered as a route that does not exist, and nothing is read for it.");

    /// <summary>Every switch in this group, for a caller that needs one place's list.</summary>
    public static readonly IReadOnlyList<SwitchKey> All = [CopyBackground];
}
