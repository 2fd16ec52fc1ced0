using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>One offline notice's sentences.</summary>
/// <param name="Lead">The cause — why nothing goes onto the server.</param>
/// <param name="Works">What still works.</param>
/// <param name="When">When answering was last thought to be possible, or nothing when no such time is known.</param>
public sealed record OfflineNoticeText(string Lead, string Works, string? When);

/// <summary>The offline notice's words, said in one agreed way.</summary>
public static class OfflineNoticeWords
{
    /// <summary>The notice's title.</summary>
    public const string Title = "Cannot reach Raldalio";
    /// <summary>The notice's acknowledge button.</summary>
    public const string Button = "I understand";

    /// <summary>The lead when this computer has no network.</summary>
    public const string ComputerNoNetwork = "This computer has no network, so Raldalio cannot be reached.";
    /// <summary>When the cause cannot be named — the plain words, never a guess at the reason.</summary>
    public const string CannotBeReached = "Raldalio cannot be reached.";

    /// <summary>The look's sentences for this computer — one lead naming a cause or none, what still
    /// works, and when Raldalio last answered.</summary>
    public static OfflineNoticeText Computer(OfflineMoment moment)
        => new(
            Lead: moment.Reason == OfflineReason.NoNetwork ? ComputerNoNetwork : Lead(moment),
            Works: moment.InSitting ? "You are reading the copy kept on this computer, and nothing can be changed until you sign in online." : moment.Reason == OfflineReason.Maintenance ? PlannedOutageRules.Rest(moment.KeepsTyping) : OutageBannerRules.Rest(moment.KeepsTyping),
            When: When(moment));

    /// <summary>The sentence that says why nothing goes onto the server: the stop's lead while a
    /// planned stop is the reason, the side the connection stopped on where it can be named, and the
    /// plain reading otherwise.</summary>
    public static string Lead(OfflineMoment moment)
    {
        // Without a booked window, an empty window is passed, so the planned lead still gets a
        // window to word.
        if (moment.Reason == OfflineReason.Maintenance) return PlannedOutageRules.Lead(moment.Planned ?? new PlannedWindow(null), (moment.NowUtc).UtcDateTime);
        // Only these three sides are named; any other side gets the plain words, never a guessed
        // cause.
        return moment.Side is ConnectionSide.NoNetwork or ConnectionSide.NotAnsweringInTime or ConnectionSide.NotAnswering ? ConnectionWords.For(moment.Side) + "." : CannotBeReached;
    }

    /// <summary>When Raldalio was last thought to answer, as one sentence. Nothing when the instant
    /// is not known.</summary>
    public static string? When(OfflineMoment moment)
    {
        // In a sitting the copy's age matters more than the outage; with no copy time there is no
        // sentence, rather than a fallback to the outage time.
        if (moment.InSitting)
        {
            if (moment.CopyMadeUtc is not { } made) return null;
            return "Your offline copy was made at " + SittingShellWording.Stamp(made, moment.NowUtc) + ".";
        }
        if (moment.NotAnsweringSince is not { } since) return null;
        return "Raldalio has not answered since " + SittingShellWording.Stamp(since.UtcDateTime, moment.NowUtc) + ".";
    }
}
