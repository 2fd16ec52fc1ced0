namespace EvtaRel.UI.Platform;

public sealed record FaultTabItem(FaultTab Key, string Label, string Icon);

/// <summary>
/// The tabs of the Faults page, and the few facts about them the page needs.
/// </summary>
public static class FaultTabs
{
    /// <summary>
    /// The order of this list is the order the tabs are shown in.
    /// </summary>
    public static readonly IReadOnlyList<FaultTabItem> All =
    [
        new(FaultTab.Now, "Now", "pulse"),
        new(FaultTab.Failures, "Failures", "alert"),
        new(FaultTab.Issues, "Issues", "layers"),
        new(FaultTab.Speed, "Speed", "clock"),
        new(FaultTab.Stalls, "Stalls", "pause"),
        new(FaultTab.Writes, "Writes", "database"),
        new(FaultTab.UnreadClaims, "Unread claims", "document"),
        new(FaultTab.Feedback, "Feedback", "feedback"),
    ];

    /// <summary>
    /// What opening the Faults page without a tab lands on.
    /// </summary>
    public const FaultTab Default = FaultTab.Now;

    /// <summary>
    /// The tabs whose Count a sidebar badge may show as a figure.
    /// </summary>
    public static bool CountsAreMeaningful(FaultTab tab)
        => tab is FaultTab.Failures or FaultTab.Issues
            or FaultTab.UnreadClaims or FaultTab.Now
            or FaultTab.Stalls or FaultTab.Feedback;

    /// <summary>
    /// Whether a selection narrows this tab at all.
    /// </summary>
    public static bool SourceApplies(FaultTab tab)
        => tab is FaultTab.Issues or FaultTab.Failures;
}
