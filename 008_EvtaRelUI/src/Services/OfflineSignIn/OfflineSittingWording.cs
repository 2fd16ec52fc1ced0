using Raldalio.Core.Time;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The screen wording for the held sitting. Pure presentation - the truths
/// behind these words are decided elsewhere and never re-decided here.
/// </summary>
public static class OfflineSittingWording
{
    /// <summary>
    /// Raldalio answers, so sign-in goes online with the password.
    /// </summary>
    public const string Answering =
        "Raldalio is answering. Sign in with your password.";

    /// <summary>
    /// Disk protection is off. Its absence turns offline sign-in off, so the screen
    /// speaks it plainly with the fix.
    /// </summary>
    public const string DiskProtectionOff =
        "This computer's disk protection is off, so the offline copy cannot open. Ask IT to turn BitLocker back on.";

    /// <summary>Offline sign-in was withdrawn on this computer.</summary>
    public const string OffHere =
        "Offline sign-in is off on this computer. Sign in online to see why.";

    /// <summary>The computer's clock is behind.</summary>
    public const string ClockBehind =
        "This computer's clock is behind. Check the date and time.";

    /// <summary>No copy at all.</summary>
    public const string NoCopy =
        "There is no offline copy on this computer. Sign in online to make one.";

    /// <summary>The copy cannot be read; changes waiting to send are kept.</summary>
    public const string CopyNotReadable =
        "The offline copy on this computer cannot be read. Changes waiting to send are kept. Sign in online to get a new copy.";

    /// <summary>An ordinary stall - the copy may be fine, so no claim is made about it.</summary>
    public const string CouldNotRead =
        "The offline copy could not be read just now. Try again.";

    /// <summary>The screen-level reentrancy guard: one attempt tries the PIN once.</summary>
    public const string AlreadyOpening =
        "The offline copy is already being opened.";

    /// <summary>
    /// An online session holds this login.
    /// </summary>
    public const string SessionHeld =
        "The offline copy cannot open while you are signed in online.";

    /// <summary>
    /// The enrolment is a request, and no message may claim offline access.
    /// </summary>
    public const string Enrolled =
        "This computer is registered for offline access. An administrator needs to approve it before the offline copy is made.";

    /// <summary>
    /// Signed out on this computer: without a session there is no enrolment to make.
    /// </summary>
    public const string EnrolNotSignedIn =
        "Sign in online to set up offline access on this computer.";

    /// <summary>No enrolment while viewing as someone else.</summary>
    public const string EnrolViewingAs =
        "Offline access cannot be set up while you are viewing as someone else.";

    /// <summary>An enrolment is already recorded here for this login.</summary>
    public const string AlreadyEnrolled =
        "This computer is already registered for offline access.";

    /// <summary>No answer ever arrived. Neither truth is claimed - the attempt may still have run server side.</summary>
    public const string EnrolNotComplete =
        "Raldalio did not answer in time, so this computer may or may not be registered. Try again when Raldalio answers.";

    /// <summary>Offline access is switched off or not available in this build.</summary>
    public const string EnrolOff =
        "Offline access is not available.";

    /// <summary>The enrolment was refused.</summary>
    public const string EnrolRefused =
        "Offline access could not be set up on this computer.";

    /// <summary>
    /// The device key could not be made, so the enrolment is refused.
    /// </summary>
    public const string NoDeviceKey =
        "This computer's security chip could not make its key, so offline access cannot be set up here.";

    /// <summary>The computer was registered, but the local record of it was not kept.</summary>
    public const string EnrolNotKept =
        "This computer was registered, but the record of it was not kept on this computer. Try again.";

    /// <summary>
    /// The PIN is changed and the server agreed.
    /// </summary>
    public const string PinChanged =
        "Your new PIN is set.";

    /// <summary>
    /// The PIN is changed on this computer; the server learns of it at the next online sign-in.
    /// </summary>
    public const string PinChangedPending =
        "Your new PIN is set on this computer. Raldalio is told about it the next time you sign in online.";

    /// <summary>
    /// Viewing as someone else blocks the PIN change, as it blocks enrolment.
    /// </summary>
    public const string PinChangeViewingAs =
        "The PIN cannot be changed while you are viewing as someone else.";

    /// <summary>
    /// Signed out: the PIN change needs an online session.
    /// </summary>
    public const string PinChangeNotSignedIn =
        "Sign in online to change the PIN on this computer.";

    /// <summary>
    /// Used when offline sign-in has been withdrawn on this computer: the PIN of a barred enrolment
    /// is not changed.
    /// </summary>
    public const string PinChangeBarred =
        "Offline sign-in is off on this computer, so its PIN cannot be changed.";

    /// <summary>
    /// Reading a copy's record, or its crypto, hit a stall. The copy is left alone.
    /// </summary>
    public const string PinChangeCouldNotRead =
        "The PIN could not be changed just now. Try again.";

    /// <summary>
    /// Raldalio does not answer: offline sign-in is offered, with the copy's age and how long
    /// it stays usable.
    /// </summary>
    public static string OfferPin(DateTime asOfUtc, DateTime usableUntilUtc,
        DateTimeOffset now) =>
        $"Raldalio is not answering. You can sign in on this computer. Copy from {Stamp(asOfUtc, now)}, usable until {Stamp(usableUntilUtc, now)}.";

    /// <summary>Past the usability bound.</summary>
    public static string Expired(DateTime usableUntilUtc, DateTimeOffset now) =>
        "Your offline copy ran out " + When(usableUntilUtc, now) + ". Sign in online to make a new one.";

    /// <summary>Raldalio answered during the sitting: the next try becomes online sign-in.</summary>
    public static string ReturnOffered(DateTime closesAtUtc, DateTimeOffset now) =>
        "Raldalio is answering. Sign in with your password to carry on. The offline copy closes "
        + When(closesAtUtc, now) + ".";

    /// <summary>
    /// The stored value is taken as UTC whatever its Kind, so an Unspecified value read from
    /// storage is not shifted as local time.
    /// </summary>
    private static string When(DateTime utc, DateTimeOffset now) =>
        OfflineSignInWording.When(new(DateTime.SpecifyKind(utc, DateTimeKind.Utc)), now);

    /// <summary>The time of day, with the day in front when it is not today.</summary>
    private static string Stamp(DateTime utc, DateTimeOffset now)
    {
        // The kind is forced to UTC before conversion so every stamp is shown in New Zealand time,
        // whatever the machine's own zone.
        var nz = NzClock.ToNz(DateTime.SpecifyKind(utc, DateTimeKind.Utc));
        var clock = NzStamp.Clock(nz);
        // The comparison of days is done in New Zealand time on both sides, so a UTC date that
        // falls on a different day there still reads correctly: a copy stamped today shows only
        // the time, while one from another day gets the day in front, as in "Tue 4 Mar, " followed
        // by the time.
        return nz.Date == NzClock.ToNz(now.UtcDateTime).Date
            ? clock
            : nz.ToString("ddd d MMM", Raldalio.Core.NzCulture.Nz) + ", " + clock;
    }
}
