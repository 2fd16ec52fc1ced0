namespace Raldalio.Core.Switches;

/// <summary>
/// How a caller's 300 requests a minute are counted.
/// </summary>
public static class RateLimitSwitches
{
    /// <summary>Every address of one IPv6 line counts as one caller.</summary>
    public static readonly SwitchKey IPv6ByLine = new(
        "ratelimit.ipv6-by-line",
        "Count every address of one IPv6 line as one caller under the limit of " +
        "300 requests a minute.");

    /// <summary>Every switch in this group, for a caller that needs one place's list.</summary>
    public static readonly IReadOnlyList<SwitchKey> All = [IPv6ByLine];
}
