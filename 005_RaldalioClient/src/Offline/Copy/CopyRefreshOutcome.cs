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

    /// <summary>The service is busy or in maintenance: try again after the outcome's wait.</summary>
    Busy,

    /// <summary>A server fault, a timeout or a transport failure.</summary>
    Failed,

    /// <summary>Offline copies are switched off for the organisation.</summary>
    Off,

    /// <summary>The service no longer takes this computer's PIN key.</summary>
    StalePinKey,

    /// <summary>The service does not hold the account's naming key.</summary>
    NamingKeyMissing,

    /// <summary>This build cannot read the copy the service makes.</summary>
    ReaderTooOld,

    /// <summary>The copy's format is not the one this build writes.</summary>
    FormatMismatch,

    /// <summary>The service refused, with its code.</summary>
    Refused,

    /// <summary>What the refresh brought could not be kept on this computer.</summary>
    NotKept,

    /// <summary>The copy was committed; the outcome says whether it was acknowledged.</summary>
    Committed = Done,

    // The names the settings page reads.
    Passed = Done,
    Switched = Off,
    Reissue = StalePinKey,
    Gone = NamingKeyMissing,
    TooOld = ReaderTooOld,
    Locked = FormatMismatch,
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

    /// <summary>A refresh was already running for the copy; this one did not start.</summary>
    AlreadyRunning,

    /// <summary>Offline copies are off.</summary>
    CopyOff,

    /// <summary>The copy was erased while the refresh ran.</summary>
    Erased,

    /// <summary>Too little free disk for the copy.</summary>
    LowDisk,

    /// <summary>The account's naming key changed under the refresh.</summary>
    NamingKeyChanged,

    /// <summary>This computer's device key could not be had.</summary>
    NoDeviceKey,

    /// <summary>The PIN key could not be had.</summary>
    NoPinKey,

    /// <summary>The computer's enrolment is not active.</summary>
    NotActive,

    /// <summary>The account is not enrolled on this computer.</summary>
    NotEnrolled,

    /// <summary>A session is present, so a signed refresh does not run.</summary>
    NotThisSession,

    /// <summary>The PIN key waits to be replaced at the next registration.</summary>
    PinKeyReplacePending,

    /// <summary>Inside the quiet band, when no refresh runs.</summary>
    QuietBand,

    /// <summary>What the refresh needed could not be read.</summary>
    ReadFailed,

    /// <summary>The computer's enrolment was revoked.</summary>
    Revoked,

    /// <summary>Asked to stand aside.</summary>
    StoodAside,

    /// <summary>The profile being viewed is not this computer's own.</summary>
    ViewingAs,

    /// <summary>The offline copy is open.</summary>
    Open,

    // The names the settings page reads.
    Concurrent = AlreadyRunning,
    NotApproved = NotActive,
    FreeSpace = LowDisk,
    Superseded = PinKeyReplacePending,
}

/// <summary>
/// The result of one refresh, saying what happened rather than making a caller read the copy-meta
/// record for it.
/// </summary>
public sealed record CopyRefreshOutcome(
    CopyRefreshEnding Ending,
    CopyRefreshSkip Skip = CopyRefreshSkip.None,
    string? Code = null,
    TimeSpan? RetryAfter = null,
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
