using Raldalio.Core;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The sentences the offline sign-in screens say.
/// 
/// <para>Keeping them in one place gives the same answer the same words, and the sentences
/// say how close the copy is to being erased.</para>
/// </summary>
public static class OfflineSignInWording
{
    /// <summary>The sentence on the last try left.</summary>
    public const string LastTryWarning =
        "One try left. A wrong PIN now removes the offline copy from this computer. Changes waiting to send are kept.";

    /// <summary>The sentence after the copy was erased.</summary>
    public const string Erased =
        "That PIN is not right. The offline copy has been removed from this computer. Changes waiting to send are kept. Sign in online to set a new PIN.";

    /// <summary>The sentence after several PIN tries in a row were counted.</summary>
    public const string ErasedAfterTooManyTries =
        "Too many PIN tries in a row were counted, so the offline copy has been removed from this computer. Changes waiting to send are kept. Sign in online to set a new PIN.";

    /// <summary>
    /// The sentence when a wrong PIN meant the copy should go but removing it did not finish.
    /// 
    /// <para>It says offline sign-in has stopped, not that the copy was removed, because it
    /// was not.</para>
    /// </summary>
    public const string WrongPinEraseUnfinished =
        "That PIN is not right. Offline sign-in has stopped on this computer. Changes waiting to send are kept. Sign in online to set a new PIN.";

    /// <summary>The sentence when several PIN tries were counted but removing the copy stopped.</summary>
    public const string EraseUnfinished =
        "Too many PIN tries in a row were counted, so offline sign-in has stopped on this computer. Changes waiting to send are kept. Sign in online to set a new PIN.";

    /// <summary>The sentence when this computer has no offline copy waiting.</summary>
    public const string NotSetUp =
        "Offline sign-in is not set up on this computer. Sign in online to set a PIN.";

    /// <summary>The sentence when this computer cannot use the offline key store at all.</summary>
    public const string NoTpm =
        "This computer's security chip cannot be used, so offline sign-in is not available here.";

    /// <summary>The sentence when the service could not check the PIN.</summary>
    public const string Failed = "The PIN could not be checked. Try again.";

    /// <summary>The sentence when the PIN was right but the copy would not open after it.</summary>
    public const string FailedAfterPinTaken =
        "The PIN is right, but the offline copy could not be opened just now. Try again.";

    /// <summary>The sentence when the copy would not open.</summary>
    public const string CopyNotOpened =
        "The offline copy on this computer cannot be opened. Changes waiting to send are kept. Sign in online to get a new copy.";

    /// <summary>The sentence when this version cannot read the copy's layout.</summary>
    public const string CopyNeedsUpdate =
        "This version cannot open this offline copy. Connect to update.";

    /// <summary>The sentence when the repeated PIN does not match the first.</summary>
    public const string PinsDoNotMatch = "The two PINs do not match.";

    /// <summary>The sentence when the service could not write the PIN on this computer.</summary>
    public const string PinNotSet = "The PIN could not be set. Try again.";

    /// <summary>The sentence before a try: the warning at one try left, the count above that, nothing at none.</summary>
    public static string BeforeTry(int triesLeft) =>
        triesLeft switch
        {
            <= 0 => string.Empty,
            1 => LastTryWarning,
            var many => $"{many} tries left."
        };

    /// <summary>
    /// The sentence after a wrong PIN. It gives the warning for one try left, the count otherwise,
    /// and, when checks are paused, when the next try can be made.
    /// </summary>
    public static string WrongPin(int triesLeft, DateTimeOffset? pausedUntil, DateTimeOffset now)
    {
        // One try left gets the full warning that the next wrong PIN removes the copy; zero or
        // fewer still reads as a count, such as "0 tries left."
        var sentence = triesLeft == 1
            ? "That PIN is not right. One try left. A wrong PIN now removes the offline copy from this computer. Changes waiting to send are kept."
            : $"That PIN is not right. {triesLeft} tries left.";

        // The pause time is added only when one is given; with null the sentence ends at the tries
        // left.
        return pausedUntil is not { } until
            ? sentence
            : $"{sentence} Try again {When(until, now)}.";
    }

    /// <summary>
    /// The sentence while the app has paused PIN checks after several wrong tries. It includes
    /// the tries left, when there are any, and when the next try can be made.
    /// </summary>
    public static string AppPaused(int triesLeft, DateTimeOffset until, DateTimeOffset now)
    {
        // BeforeTry gives an empty string at zero or fewer tries, and the tries part is then left
        // out so no gap or empty clause shows.
        var before = BeforeTry(triesLeft);
        return before is { Length: > 0 }
            ? $"PIN checks are paused after several wrong tries. {before} Try again {When(until, now)}."
            : $"PIN checks are paused after several wrong tries. Try again {When(until, now)}.";
    }

    /// <summary>
    /// The sentence while the computer's security chip stops checking PINs. It says when to try
    /// again when the time is known, and to try again later otherwise.
    /// </summary>
    public static string ChipPaused(DateTimeOffset? retryAt, DateTimeOffset now) =>
        retryAt is not { } at
            ? "This computer's security chip is pausing PIN checks. Try again later."
            : $"This computer's security chip is pausing PIN checks. Try again {When(at, now)}.";

    /// <summary>
    /// The time in New Zealand time, with the date in front when it is not today.
    /// </summary>
    public static string When(DateTimeOffset at, DateTimeOffset now)
    {
        // Both times are turned into New Zealand time before their dates are compared, so "today"
        // means the New Zealand day, not the UTC day. A pause ending at 11:30 UTC on one date can
        // fall on the next New Zealand day and so carries the date.
        var clock = NzClock.ToNz(at.UtcDateTime);
        var time = NzStamp.Clock(clock);

        // With the same New Zealand date this gives "at" and the time; otherwise it gives "on 5
        // Mar 2025 at" and the time, using the New Zealand culture for the month name.
        return NzClock.ToNz(now.UtcDateTime).Date == clock.Date
            ? $"at {time}"
            : $"on {clock.ToString("d MMM yyyy", NzCulture.Nz)} at {time}";
    }
}
