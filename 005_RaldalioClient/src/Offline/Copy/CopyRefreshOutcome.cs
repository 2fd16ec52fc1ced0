namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// How one refresh ended.
/// </summary>
public enum CopyRefreshEnding
{
    /// <summary>The refresh completed.</summary>
    Done,

    /// <summary>The refresh did not run.</summary>
    Skipped,

    /// <summary>The host refused the attempt.</summary>
    Blocked,

    /// <summary>The network was not to be had.</summary>
    Offline,
}

/// <summary>Why a refresh did not run.</summary>
public enum CopyRefreshSkip
{
    /// <summary>The refresh ran; nothing was skipped.</summary>
    None,

    /// <summary>The refresh at startup is turned off.</summary>
    StartupRefreshOff,

    /// <summary>The copy already stands where the host stands.</summary>
    Clean,

    /// <summary>The host's wait has not passed.</summary>
    Denied,

    /// <summary>A refresh was already running for the copy and was awaited.</summary>
    WaitedOnExisting,
}

/// <summary>
/// The result of one refresh, saying what happened rather than making a caller read the copy-meta
/// record for it.
/// </summary>
public sealed record CopyRefreshOutcome(
    CopyRefreshEnding Ending,
    CopyRefreshSkip Skip = CopyRefreshSkip.None,
    string? Code = null,
    TimeSpan? Wait = null,
    int Generation = 0,
    bool Acknowledged = false,
    int People = 0)
{
    /// <summary>An outcome that was skipped, so nothing else is read from it.</summary>
    public static CopyRefreshOutcome Skipped(CopyRefreshSkip skip) =>
        new(CopyRefreshEnding.Skipped, skip);

    /// <summary>True when the refresh ran to completion.</summary>
    public bool Succeeded => Ending == CopyRefreshEnding.Done;
}
