using Raldalio.Core.Offline.Sealing;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// What unlocking the sign-in copy with the PIN came to: what happened, the sentence to show,
/// the tries left, and on success the opened key ring (<see cref="Ring"/>).
/// </summary>
public sealed class UnlockOutcome
{
    private UnlockOutcome(UnlockKind kind, string sentence, int triesLeft, DateTimeOffset? tryAgainAt,
        KeyRingOpened? ring, SealFailure? copyFailure)
    {
        Kind = kind;
        Sentence = sentence;
        TriesLeft = triesLeft;
        TryAgainAt = tryAgainAt;
        Ring = ring;
        CopyFailure = copyFailure;
    }

    /// <summary>What happened.</summary>
    public UnlockKind Kind { get; }

    /// <summary>
    /// For the people: what happened and what to do now. Empty when the copy was unlocked.
    /// </summary>
    public string Sentence { get; }

    /// <summary>How many tries are left before the copy is erased on this computer.</summary>
    public int TriesLeft { get; }

    /// <summary>When, at the earliest, the next try is allowed (a wrong PIN, or the chip declined).</summary>
    public DateTimeOffset? TryAgainAt { get; }

    /// <summary>The opened key ring, only when <see cref="Kind"/> is <see cref="UnlockKind.Unlocked"/>.</summary>
    public KeyRingOpened? Ring { get; }

    /// <summary>
    /// Why the copy would not open, when <see cref="Kind"/> is <see cref="UnlockKind.CopyNotOpened"/>.
    /// Null in every other case.
    /// </summary>
    public SealFailure? CopyFailure { get; }

    /// <summary>
    /// Tries left is whatever the caller passes; after a successful unlock that is the full policy
    /// limit, since the count starts fresh.
    /// </summary>
    internal static UnlockOutcome Unlocked(KeyRingOpened ring, int triesLeft)
        => new(UnlockKind.Unlocked, "", triesLeft, null, ring, null);

    /// <summary>
    /// Ring and copy failure are always null here, so the Unlocked and CopyNotOpened kinds should
    /// be built through their own factories.
    /// </summary>
    internal static UnlockOutcome Of(UnlockKind kind, string sentence, int triesLeft,
        DateTimeOffset? tryAgainAt = null)
        => new(kind, sentence, triesLeft, tryAgainAt, null, null);

    /// <summary>
    /// Only an unsupported format gets the update sentence; every other seal failure tells the user
    /// to sign in online for a new copy.
    /// </summary>
    internal static UnlockOutcome NotOpened(SealFailure failure, int triesLeft)
        => new(UnlockKind.CopyNotOpened,
            failure == SealFailure.UnsupportedFormat
                ? "This version cannot open this offline copy. Connect to update."
                : "The offline copy on this computer cannot be opened. Changes waiting to send are kept. "
                  + "Sign in online to get a new copy.",
            triesLeft, null, null, failure);
}
