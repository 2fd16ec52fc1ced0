namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// Sets what the connection caption says for each state. It also sets the
/// order in which the caption's parts fold away on narrow screens.
/// </summary>
public static class ConnectionCaptionRules
{
    /// <summary>The caption's key word while the connection is slow.</summary>
    public const string Slow = "Slow";

    /// <summary>The detail shown beside <see cref="Slow"/>.</summary>
    public const string SlowDetail = "Raldalio is slow to answer";
    /// <summary>
    /// The key word while the connection cannot be reached; the detail holds the words for the
    /// failing side.
    /// </summary>
    public const string NotConnected = "Offline";

    /// <summary>The key word when a planned maintenance window is known. The
    /// planned text goes in the detail.</summary>
    public const string Maintenance = "Maintenance";
    /// <summary>
    /// Both go with captions that offer a retry; Maintenance and NotConnected offer it, Slow does
    /// not.
    /// </summary>
    public const string TryNow = "Try now";
    public const string Checking = "Checking…";

    /// <summary>Returns the caption for a slow or unreachable connection, and
    /// null for any other state.</summary>
    public static CaptionState For(ConnectionStatus status, ConnectionSide side, string? planned = null) =>
        status switch
        {
            ConnectionStatus.Slow => new CaptionState(Slow, SlowDetail, OffersTryNow: false),
            ConnectionStatus.NotConnected when planned != null
                => new CaptionState(ConnectionCaptionRules.Maintenance, planned, OffersTryNow: true),
            ConnectionStatus.NotConnected
                => new CaptionState(NotConnected, ConnectionWords.For(side), OffersTryNow: true),
            _ => null!
        };

    /// <summary>Returns the caption as one line: the key word, followed by the
    /// detail when there is one.</summary>
    public static string Line(CaptionState state) =>
        state.Detail.Length == 0 ? state.KeyWord : $"{state.KeyWord} · {state.Detail}";

    /// <summary>The caption parts, in the order they fold away as the screen narrows.</summary>
    public static IReadOnlyList<string> Folds { get; } =
        [
            "ds-caption-kbd", "ds-caption-search-label", "ds-caption-popout-label", "ds-caption-freshtime"
        ];

    /// <summary>The same caption parts for the Today view, which fold away in
    /// the reverse order.</summary>
    public static IReadOnlyList<string> TodaysFolds { get; } =
        [
            "ds-caption-freshtime", "ds-caption-popout-label", "ds-caption-search-label", "ds-caption-kbd"
        ];
}

/// <summary>
/// The caption's key word, its detail (which may be empty), and whether it
/// offers to try again now.
/// </summary>
public sealed record CaptionState(string KeyWord, string Detail, bool OffersTryNow);
