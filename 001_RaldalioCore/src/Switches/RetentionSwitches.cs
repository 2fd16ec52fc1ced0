namespace Raldalio.Core.Switches;

/// <summary>How an organisation's server keeps its own record of what each computer did.</summary>
public static class RetentionSwitches
{
    /// <summary>Whether the server deletes its own long record.</summary>
    public static readonly SwitchKey Purge = new(
        "retention.purge",
        "The server deletes its record of each change sent from the app once that record is " +
        "180 days old, the app version it noted for each sign-in once that sign-in has ended, " +
        "each file sent ahead of work that was not used within a day, and each file attached to " +
        "a message and not sent within a day.");

    /// <summary>Every switch in this group, for a caller that needs one place's list.</summary>
    public static readonly IReadOnlyList<SwitchKey> All = [Purge];
}
