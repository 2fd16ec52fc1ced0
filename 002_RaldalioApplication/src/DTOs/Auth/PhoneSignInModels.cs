using System;

namespace Raldalio.Application.DTOs.Auth;

// The sign-in words a member's phone is given, and the shapes it is answered with.
// Every word the phone reads is kept here, in one place, so it is written once.

/// <summary>
/// A request that a member's staff phone change its PIN: the current PIN and the new one.
/// </summary>
public sealed record PhoneChangePinRequest(string CurrentPin, string NewPin);

/// <summary>What a member's staff phone is told, when their PIN changed.</summary>
public sealed record PhonePinChangedResponse(
    Guid     PhoneId,
    DateTime PinSetAt);

/// <summary>
/// The request that a member's staff phone be forgotten. It has no body.
/// </summary>
public sealed record PhoneRemoveRequest();

/// <summary>What a member's staff phone is told, when it was forgotten.</summary>
public sealed record PhoneRemovedResponse(
    Guid     PhoneId,
    DateTime RemovedAt);

/// <summary>
/// The body of a refusal a member's staff phone is told: how many tries are left, and why.
///
/// It is deliberately NOT <see cref="PhoneRefusal"/>, which is the whole envelope with
/// <c>status</c> and <c>code</c> in it.
/// </summary>
public sealed record PhoneRefusalDto(
    int?    TriesLeft = null,
    string? Reason    = null);

/// <summary>
/// A refusal, carrying the status, the refusal's own code, the message, and optionally
/// how many tries are left and why.
/// </summary>
public sealed record PhoneRefusal(
    int     Status,
    string  Code,
    string  Message,
    int?    TriesLeft = null,
    string? Reason    = null);

/// <summary>
/// What a path that CAN refuse returns: either a value, or a refusal.
/// </summary>
public sealed record PhoneOutcome<T>(T? Value, PhoneRefusal? Refusal)
{
    /// <summary>A boot that works.</summary>
    public static PhoneOutcome<T> Ok(T value) => new(value, null);

    /// <summary>A boot that did not.</summary>
    public static PhoneOutcome<T> Refused(PhoneRefusal refusal) => new(default, refusal);

    /// <summary>
    /// A refusal alone decides the outcome: a refused outcome always has a default Value, while an
    /// Ok outcome built with a null value still counts as Ok, so callers test IsOk rather than
    /// Value for null.
    /// </summary>
    public bool IsOk => Refusal is null;
}

/// <summary>
/// One tenant a staff phone may set up against: the same entry a username and password
/// sign-in is offered, plus the member's own user id and first name.
/// </summary>
public sealed record PhoneTenantEntry(
    SelectTenantResponse Response,
    int?                 UserId,
    string?              FirstName);

/// <summary>The words a phone is given, said once and said from here.</summary>
public static class PhoneSignInWords
{
    // ---- why biometric or face was not used ---------------------------------

    /// <summary>This position may not be signed in to with a fingerprint or a face.</summary>
    public const string BiometricNotAllowed =
        "Your position does not allow signing in with a fingerprint or face. Use your PIN.";

    /// <summary>This phone was never set up for a fingerprint or a face.</summary>
    public const string BiometricNotSetUp =
        "Fingerprint or face sign-in is not turned on for this phone. Use your PIN.";

    /// <summary>The check of the fingerprint or face answered no.</summary>
    public const string BiometricNotConfirmed =
        "Raldalio could not confirm your fingerprint or face. Use your PIN.";

    // ---- a check that did not complete --------------------------------------

    /// <summary>
    /// The server could not finish a check, so nothing was tried. It does not count as a try.
    /// </summary>
    public const string CheckIncomplete =
        "Raldalio could not check that just now, so nothing was tried. This does not count as a try.";

    /// <summary>
    /// The request could not be confirmed to be made from this phone's genuine copy of
    /// Raldalio, so nothing was tried.
    /// </summary>
    public const string DeviceNotConfirmed =
        "This phone could not be confirmed, so nothing was tried. This does not count as a try.";

    /// <summary>The phone has asked more often than the limit allows.</summary>
    public const string TooOften = "This phone asked too often. Wait a minute, then try again.";

    // ---- a request the server could not read --------------------------------

    /// <summary>The envelope, the phone id or the device key is not what it should be.</summary>
    public const string Unreadable = "Raldalio could not read what this phone sent.";

    /// <summary>The phone's key could not be read.</summary>
    public const string KeyUnreadable =
        "This phone's key could not be read. It must be an RSA key of at least 2048 bits.";

    // ---- the phone belongs to somebody else ---------------------------------

    /// <summary>A phone cannot be set up or repinned while somebody else is being viewed as.</summary>
    public const string ViewingAs =
        "Set up a phone, or change its PIN, as yourself. Stop viewing as somebody else first.";

    /// <summary>A ValraNix platform account does not sign in to Raldalio.</summary>
    public const string PlatformAccount = "A ValraNix platform account cannot sign in to Raldalio on a phone.";

    /// <summary>The person must sign in with their password again to set the phone up.</summary>
    public const string PasswordNeeded =
        "Sign in with your password on this phone again to set it up.";

    /// <summary>
    /// The member's device limit is zero, so they cannot set up a phone.
    /// </summary>
    public const string PhoneLimitZero =
        "You cannot set up a phone: your device limit is 0. An administrator changes it in the Admin centre, under Logins.";

    /// <summary>A phone already carries this id.</summary>
    public const string PhoneIdTaken = "Another phone already has this phone's id. Try again.";

    /// <summary>The phone's key is already registered.</summary>
    public const string PhoneKeyTaken = "This phone's key is already registered. Try again.";

    /// <summary>The phone is set up for another person or another organisation.</summary>
    public const string NotYourPhone = "This phone is set up for somebody else, or for another organisation.";

    /// <summary>The member was removed from the organisation.</summary>
    public const string MembershipRemoved = "You do not have access to this organisation.";

    /// <summary>The organisation has been deactivated.</summary>
    public const string OrganisationInactive = "This organisation is not active.";

    /// <summary>The member has no profile in the organisation.</summary>
    public const string NoProfile = "You do not have a profile in this organisation. Ask your administrator.";

    /// <summary>Only platform administrators may open this organisation.</summary>
    public const string NotAPlatformAccount = "Only ValraNix platform administrators can open this organisation.";

    // ---- a set-up code which did not work -----------------------------------

    /// <summary>
    /// Everything that can have gone wrong with a set-up code, in one breath: a mistyped one,
    /// a used one, a cancelled one, and one that has run out. One phrasing for all of them.
    /// </summary>
    public const string SetupCodeNotValid =
        "That set-up code does not work. It may have been typed wrong, used already, cancelled or "
        + "run out. Check it, or ask for a new one.";

    /// <summary>A set-up code that is the wrong shape. The shape is public; nothing is gained by hiding it.</summary>
    public const string SetupCodeUnreadable =
        "A set-up code is eight letters and numbers, like K7QM-2XPA. Check it and try again.";

    /// <summary>
    /// The code entered is an invitation to set up an account, not a set-up code for a phone.
    /// It is a different word from SetupCodeNotValid, and must stay one.
    /// </summary>
    public const string SetupCodeIsInvitation =
        "That code is an invitation to set up your Raldalio account. "
        + "Set up your account first, then choose your PIN.";

    /// <summary>
    /// The code entered prepares a work phone for a new staff member.
    /// </summary>
    public const string SetupCodeIsPreparation =
        "That code prepares a work phone for a new staff member. This phone will now be made "
        + "ready for them.";

    /// <summary>The organisation no longer sets phones up with set-up codes.</summary>
    public const string SetupCodesOff =
        "Your organisation no longer sets phones up with set-up codes. Choose "
        + "I already have a username and password.";

    /// <summary>
    /// The sign-in from the old Raldalio app could not be carried over.
    /// </summary>
    public const string CarryOverNotValid =
        "Your sign-in from the old Raldalio app could not be carried over. "
        + "Ask your manager for a set-up code.";

    /// <summary>The old app's sign-in was last used too long ago to carry over.</summary>
    public const string CarryOverTooOld =
        "Your sign-in from the old Raldalio app was last used too long ago to carry over. "
        + "Ask your manager for a set-up code.";

    /// <summary>Sign-ins from the old app are no longer carried over at all.</summary>
    public const string CarryOverEnded =
        "Sign-ins from the old Raldalio app are no longer carried over. "
        + "Ask your manager for a set-up code.";

    /// <summary>The old app's sign-in on this phone could not be read.</summary>
    public const string CarryOverUnreadable =
        "The old Raldalio app's sign-in on this phone could not be read. "
        + "Ask your manager for a set-up code.";

    /// <summary>The organisation sets phones up with a set-up code only.</summary>
    public const string PhonePasswordOff =
        "Your organisation sets phones up with a set-up code. Ask your manager for one, then "
        + "choose Enter your code.";

    /// <summary>Setting this phone up took too long, and the set-up code no longer works.</summary>
    public const string SetUpPassExpired =
        "Setting this phone up took too long, so the set-up code no longer works. Ask for a new one.";

    // ---- a phone which could not be opened without Raldalio -----------------

    /// <summary>Opening this phone without Raldalio is turned off.</summary>
    public const string PhoneOfflineOff =
        "This phone cannot open without Raldalio. It opens with Raldalio as it always has.";

    /// <summary>The security chip would not keep the PIN, or would not give it back.</summary>
    public const string PhoneOfflineKeyStorage =
        "This phone cannot keep its PIN in a security chip, so it opens only with Raldalio.";

    /// <summary>The phone's key for its offline copy is not 32 bytes.</summary>
    public const string BadNamingKey =
        "This phone's key for its offline copy could not be read. It must be 32 bytes.";

    /// <summary>
    /// Too many set-up codes that did not work were tried from here, so the person must wait
    /// the given time before trying again.
    /// </summary>
    public static string SetupCodePaused(TimeSpan wait) =>
        "Too many set-up codes that did not work were tried from here. Wait " + Minutes(wait)
        + ", then try again.";

    /// <summary>
    /// "a minute" or "n minutes", rounded up and never fewer than one.
    /// </summary>
    private static string Minutes(TimeSpan wait)
    {
        // Rounds up so the wait shown is never shorter than the real pause, and floors at one so a
        // pause with seconds left, or none at all, still reads "a minute" instead of "0 minutes".
        // For example, 90 seconds gives 1.5 minutes, which becomes "2 minutes"; 20 seconds gives
        // "a minute". A zero or negative wait also gives "a minute", because Math.Max lifts it to
        // one. The cast to int comes after Math.Ceiling, so the fraction is already rounded up
        // before it is dropped. A wait longer than int can hold is not shown here to be guarded
        // against, so callers keep waits to sensible lengths.
        var n = Math.Max(1, (int)Math.Ceiling(wait.TotalMinutes));
        // Exactly one minute is written as "a minute" so the sentence built in SetupCodePaused
        // reads "Wait a minute, then try again", which matches the wording of TooOften.
        return n == 1 ? "a minute" : $"{n} minutes";
    }

    /// <summary>A member whose access to an organisation has ended.</summary>
    public static string Deactivated(string organisation) =>
        string.IsNullOrWhiteSpace(organisation)
            ? "Your access to this organisation has ended."
            : $"Your access to {organisation} has ended.";
}
