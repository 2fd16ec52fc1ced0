namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How a session that opens an existing sitting on this computer ended.</summary>
public enum SittingOpenEnding
{
    /// <summary>It opened.</summary>
    Opened,

    /// <summary>It did not open, and the screen should leave quietly.</summary>
    Abandoned,

    /// <summary>The sitting is not here, and the screen should ask this computer for it.</summary>
    AskTheComputer,

    /// <summary>The sitting had already ended.</summary>
    Ended,

    /// <summary>A check refused it; the refusal says which.</summary>
    Refused,

    /// <summary>The PIN was not taken; the unlock outcome says why.</summary>
    PinNotAccepted,

    /// <summary>It opened, and the sitting was locked while it did.</summary>
    LockedMeanwhile
}

/// <summary>What a failed unlock read as.</summary>
public enum SittingRefusal
{
    /// <summary>Nothing refused.</summary>
    None,

    /// <summary>The PIN did not match.</summary>
    WrongPin,

    /// <summary>The copy would not open.</summary>
    CopyUnusable,

    /// <summary>The copy was removed.</summary>
    CopyRemoved,

    NotEnrolled,
    CouldNotRead,
    OffHere,
    NoCopy,
    NeedsUpdate,
    ClockBehind,
    Expired,
    CopyNotReadable,
    NotSetUp,
    NoTpm,
    DiskProtectionOff,
    AlreadyOpening,
    SessionHeld
}

/// <summary>How opening a sitting ended, with the sentence the screen shows.</summary>
public sealed record SittingOpenOutcome(
    SittingOpenEnding Ending,
    string? Sentence,
    SittingRefusal Refusal = SittingRefusal.None,
    UnlockOutcome? Unlock = null);
