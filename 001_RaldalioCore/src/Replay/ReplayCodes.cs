namespace Raldalio.Core.Replay;

/// <summary>
/// The machine codes the replayable write protocol speaks.
/// A code, not an English sentence, is what a program must read: the
/// centre carries the plain-English text on the write response's message,
/// which the English-only offline webview renders directly.
/// </summary>
public static class ReplayCodes
{
    /// <summary>A REPLAY_SYNC key is already there with a different whole-object verdict — never apply the later file's claim.</summary>
    public const string KeyReusedChanged = "KEY_REUSED_CHANGED";

    /// <summary>Recorded, then deleted: replaying again must not resurrect a corrected record.</summary>
    public const string SentSinceDeleted = "SENT_SINCE_DELETED";

    /// <summary>The sign-in freshness window closed — sign back in before sending another of this kind.</summary>
    public const string AlreadySent = "ALREADY_SENT";

    /// <summary>A REPLAY_SYNC operation identity names the same source again.</summary>
    public const string KeyInUse = "REQUEST_KEY_IN_USE";

    /// <summary>The single SQL hop is occupied (servebusy) — a transient, surfaced as a code the way AlreadySent and KeyInUse are (DispositionCodes.BusyTryAgain).</summary>
    public const string Busy = "BUSY_TRY_AGAIN";

    /// <summary>Update in Raldalio Skywire is on: the contact feature is changing, so the write is refused until the window closes.</summary>
    public const string UpdateToSend = "UPDATE_TO_SEND";

    /// <summary>Raldalio entered an upgrade disconnect window mid-relationship: hold the outbox and sign in again to retry.</summary>
    public const string WaitingForRaldalio = "WAITING_FOR_RALDALIO";

    /// <summary>The replayable envelope is missing or malformed (version, kind, user or idempotency key).</summary>
    public const string HeaderInvalid = "REPLAY_HEADER_INVALID";

    /// <summary>A manager's read-only-elsewhere session switched to another shared phone — recording from it would wear the person beside the owner, so the write is refused until the guard lifts.</summary>
    public const string UnderViewAs = "REPLAY_UNDER_VIEW_AS";

    /// <summary>The verified device identity is barred — every submission refused before its gateway runs, the barred device's note paths included.</summary>
    public const string DeviceBarred = "DEVICE_BARRED";

    /// <summary>The device was barred while a held safety write exists — a newer record is waiting for it: the write is refused (kept-because-the-user-sent-while-offline: the work was real, the device was barred underneath it) and the pile is NOT told a newer record is waiting.</summary>
    public const string KeptOnBarred = "KEPT_ON_BARRED";

    /// <summary>A quarantined replay's base moment is older than the record's stored version — someone else's edit since the offline sign-in; merge against the current record rather than overwrite it. The claim is refused: the retried bytes never change, so the base in it stays Dated, and no client retry would pass.</summary>
    public const string BaseChanged = "BASE_CHANGED";
}
