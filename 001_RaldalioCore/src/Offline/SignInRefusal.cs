namespace Raldalio.Core.Offline;

/// <summary>
/// Why a desktop-offline sign-in is refused, at the first sign-in on the device or
/// at the refresh — and, through the entitlement, the wall of the whole without
/// desktop access (built v13+1) — while
/// the organisation has offline yet this account may not use it. Six refusals:
/// "your account has been switched off", "you've been taken off the organisation",
/// "the organisation has been switched off", "this account is switched off", "no
/// profile on side", "deactivated" — and "this account is no longer with the
/// organisation" when a termination date has passed, and "sign-in held" for the
/// sign-in hold.
/// </summary>
public enum SignInRefusal
{
    /// <summary>The account has desktop sign-in switched off.</summary>
    AccountSwitchedOff,

    /// <summary>The account's membership of the organisation was removed.</summary>
    MembershipRemoved,

    /// <summary>The organisation's application access is turned off.</summary>
    OrganisationInactive,

    /// <summary>A platform-only account signing in outside ValraNix.</summary>
    PlatformAccountOutsideValraNix,

    /// <summary>A member account signing into ValraNix itself.</summary>
    NotAPlatformAccount,

    /// <summary>The account has no user profile.</summary>
    NoProfile,

    /// <summary>The account is deactivated.</summary>
    Deactivated,

    /// <summary>
    /// The person's termination date has passed: from that date they
    /// are no longer with the organisation, so this sign-in, and the desktop door,
    /// refuse — while the well-being record is still readable at the organisation.
    /// </summary>
    TerminationDatePassed,

    /// <summary>
    /// A HOLD_ON_SIGN: the account may not
    /// sign in right now — every offline path (new sign-ins, restores, the rolling
    /// refresh) that already holds that outage.
    /// </summary>
    SignInHeld,

    /// <summary>
    /// The account may not come in at any door: the desktop-access tick is off.
    /// No profile is required, so this reason
    /// outranks a missing profile at the entitlement wall.
    /// </summary>
    DesktopAccessOff,

    /// <summary>
    /// The account is not wanted on ValraNix — every platform account has a
    /// same-number organisation-side copy carrying ClientLogin=off —
    /// however old its preferences say it greeted there.
    /// </summary>
    ClientLoginOff
}
