using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Access;

/// <summary>One person with a sign-in at the firm, as the manager sees them.</summary>
public class AccessUserDto
{
    public int UserId { get; set; }
    public string Username { get; set; } = string.Empty;

    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;

    /// <summary>
    /// Falls back to Username when both names are blank or only spaces, e.g. "" and " " give
    /// "jsmith"; one missing name leaves no stray space, since the joined text is trimmed.
    /// </summary>
    public string FullName => $"{FirstName} {LastName}".Trim() is { Length: > 0 } full ? full : Username;

    public string? Email { get; set; }
    public string? Phone { get; set; }

    /// <summary>A person with a higher number outranks one with a lower number.</summary>
    public int RoleRank { get; set; }
    public string RoleName { get; set; } = string.Empty;

    /// <summary>Every team that shifts this person works (none = office-based).</summary>
    public int[] TeamIds { get; set; } = [];

    /// <summary>The first scheduling team the person is on, for the table's Team column.</summary>
    public int? TeamId { get; set; }
    public string? TeamName { get; set; }

    /// <summary>Set when the person has been removed from the firm.</summary>
    public bool IsTerminated { get; set; }

    public DateTime? SignInHeldSince { get; set; }

    /// <summary>May sign in on a desktop.</summary>
    public bool PCActive { get; set; }

    /// <summary>May sign in on a phone or tablet.</summary>
    public bool PhoneAccess { get; set; }
    public DateTime? PhoneAccessSince { get; set; }

    /// <summary>Phones/tablets currently signed in (so a manager sees how many are out).</summary>
    public int PhoneCount { get; set; }

    /// <summary>The person is still signing in with a temporary password.</summary>
    public bool UsingTempPassword { get; set; }

    /// <summary>How many phones or tablets they may have on the account at once.</summary>
    public int MobileLimit { get; set; }

    /// <summary>They may sign in with a PIN instead of a password.</summary>
    public bool SimplePin { get; set; }

    /// <summary>The account may sign in on the web.</summary>
    public bool WebAccess { get; set; }

    /// <summary>The account signs in at a terminal.</summary>
    public bool TerminalAccess { get; set; }

    /// <summary>Used for Quality Assurance and training.</summary>
    public bool IsTestUser { get; set; }

    public DateTime? LastPcLogin { get; set; }

    public string? PcVersion { get; set; }

    /// <summary>True when the caller may change this person's sign-in. Null = not computed.</summary>
    public bool? CanManage { get; set; }

    /// <summary>The screen they were just using — to see who is stuck where.</summary>
    public string? LastScreen { get; set; }
    public DateTime? LastScreenAt { get; set; }

    /// <summary>Live, Lapsed or NotStarted.</summary>
    public string? AccountState { get; set; }
    public DateTime? InvitationExpiresAt { get; set; }

    /// <summary>When this person was last sent something, by whom, and what it was.</summary>
    public DateTime? LastSentAt { get; set; }
    public string? LastSentBy { get; set; }
    public string? LastSentWhat { get; set; }

    /// <summary>The client this person is the outside provider for.</summary>
    public string? ForClient { get; set; }
}

/// <summary>
/// Nullable flags leave it open to the handler whether null means keep the current setting; the
/// plain bools are always sent as a value.
/// </summary>
public class UpdateAccessLoginRequest
{
    public bool PCActive { get; set; }

    /// <summary>
    /// Validation accepts 0 through 10 inclusive, so a limit of 0 passes.
    /// </summary>
    [Range(0, 10)]
    public int MobileDeviceLimit { get; set; }

    public bool? SimplePin { get; set; }
    public bool IsTestUser { get; set; }

    public bool? PhoneAccess { get; set; }
    public bool? WebAccess { get; set; }
    public bool? TerminalAccess { get; set; }

    /// <summary>
    /// Only the length is checked, so an empty username passes validation.
    /// </summary>
    [StringLength(40)]
    public string Username { get; set; } = string.Empty;
}

/// <summary>
/// One phone or tablet a person has signed in with. A manager sees
/// who holds which phone.
/// </summary>
public class AccessPhoneDto
{
    public Guid Id { get; set; }
    public int UserId { get; set; }

    /// <summary>The stable id the phone sent when it signed in.</summary>
    public string DeviceName { get; set; } = string.Empty;
    public string? Model { get; set; }
    public string? OsVersion { get; set; }
    public string? AppVersion { get; set; }

    /// <summary>Where the phone keeps its keys, or None when the OS had none.</summary>
    public string KeyStorage { get; set; } = string.Empty;

    public string Status { get; set; } = string.Empty;
    public string StatusReason { get; set; } = string.Empty;
    public DateTime StatusAt { get; set; }
    public DateTime EnrolledAt { get; set; }
    public DateTime? LastSignInAt { get; set; }

    /// <summary>When the current PIN was chosen.</summary>
    public DateTime PinSetAt { get; set; }
    /// <summary>
    /// A count of consecutive wrong PINs; the type alone does not show when it returns to 0.
    /// </summary>
    public int WrongPinsInARow { get; set; }

    /// <summary>Whether the phone is carried for work.</summary>
    public bool IsWorkPhone { get; set; }

    /// <summary>May the caller say whether it is a work phone?</summary>
    public bool? CanMarkWorkPhone { get; set; }

    /// <summary>May the caller act on this person's phones?</summary>
    public bool? CanManage { get; set; }
}

/// <summary>Whether the phone is carried for work.</summary>
public sealed record SetWorkPhoneRequest(bool WorkPhone);

/// <summary>What changed when a person's phone-sign-in was switched — so
/// the caller can say who was signed out of what.</summary>
public sealed record PhoneAccessChange(
    bool WasOn,
    bool IsOn,
    int PhonesWithdrawn,
    int SessionsEnded)
{
    /// <summary>True when the setting was switched.</summary>
    public bool Changed => WasOn != IsOn;
}

public class ResetPasswordResultDto
{
    /// <summary>
    /// Carries the plain-text temporary password back to the caller, so this object should not be
    /// logged.
    /// </summary>
    public string TempPassword { get; set; } = string.Empty;
}

/// <summary>
/// What the login code says about the username and password that were given:
/// whether they were given at all, and — if they were — what it says about
/// them, so the sign-in can record what was offered.
/// </summary>
public sealed record LoginGiven(
    bool Gave,
    string Username,
    string CodeSays);

/// <summary>One sign-in on one device: a person may have a phone, a
/// tablet and a desktop going at once.</summary>
public class AccessMobileSessionDto
{
    public Guid Id { get; set; }
    public int UserId { get; set; }

    /// <summary>Null for a desktop session.</summary>
    public int? TeamId { get; set; }
    public string? TeamName { get; set; }

    /// <summary>
    /// No default value, unlike most string properties here; until assigned, these two stay null
    /// even though declared non-nullable.
    /// </summary>
    public string DeviceName { get; set; }
    public string Platform { get; set; }
    public string? OsVersion { get; set; }
    public string? AppVersion { get; set; }

    /// <summary>The address the device signed in from, IP4 or IP6.</summary>
    public string? LastIpAddress { get; set; }

    public DateTime ActivatedAt { get; set; }
    public DateTime LastSeenAt { get; set; }

    /// <summary>int form of MobileSessionStatus.</summary>
    public int Status { get; set; }

    /// <summary>int form of MobileRevokeReason — why a revoked session was
    /// ended, shown in the history view.</summary>
    public int RevokeReason { get; set; }
    public string? RevokeNotes { get; set; }
    public string? RevokedByName { get; set; }

    /// <summary>True while the person is signed in.</summary>
    public bool IsOnline { get; set; }

    public string? Channel { get; set; }

    /// <summary>How high the caller ranks against this person. Null where the
    /// caller was not matched.</summary>
    public int? RoleRank { get; set; }

    /// <summary>True if the caller may revoke. Null = unknown → fail closed
    /// in the UI.</summary>
    public bool? CanManage { get; set; }

    public string UserFullName { get; set; } = string.Empty;
    public string RoleName { get; set; } = string.Empty;
    public int[] TeamIds { get; set; } = [];

    /// <summary>The hardware's identifier. Opaque, not a name — shown
    /// so support can tell two identical phones apart.</summary>
    public string DeviceIdentifier { get; set; } = string.Empty;
}

/// <summary>The person a sign-in belongs to, and whether they still exist.</summary>
public sealed record ActiveSessionOwner(int UserId, bool PersonExists);

/// <summary>Ending one sign-in. The reason is MobileRevokeReason, sent
/// as a number.</summary>
public class RevokeSessionRequest
{
    /// <summary>int form of MobileRevokeReason</summary>
    [Range(1, 6)]
    public int Reason { get; set; }

    /// <summary>
    /// Null passes; only a note longer than 256 characters is refused.
    /// </summary>
    [StringLength(256)]
    public string? Notes { get; set; }
}

// ===== Agency Login — an outside provider's sign-in into the portal =====

/// <summary>One agency's sign-in card.</summary>
public sealed class AgencyLoginDto
{
    public int AgencyId { get; set; }
    /// <summary>
    /// These classes start with "" instead of string.Empty; both give the same empty string.
    /// </summary>
    public string AgencyName { get; set; } = "";
    public bool IsOn { get; set; }

    /// <summary>Their username for the portal.</summary>
    public string? Username { get; set; }

    /// <summary>The sites the agency may reach.</summary>
    public List<AgencyLoginSiteDto> Sites { get; set; } = new();

    public List<AgencySignInRowDto> SignIns { get; set; } = new();

    /// <summary>Has an email address.</summary>
    public bool HasEmail { get; set; }

    public bool CanChange { get; set; }

    public bool HasOutsidePosition { get; set; }

    public bool CanSetPassword { get; set; }
}

/// <summary>One site on the agency's card.</summary>
public sealed class AgencyLoginSiteDto
{
    public int SiteId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// True when the agency may reach this site; the list can also show sites it may not reach.
    /// </summary>
    public bool Reaches { get; set; }
}

/// <summary>One sign-in by an agency person, as the card shows it.</summary>
public sealed class AgencySignInRowDto
{
    public string? SiteName { get; set; }

    public string Name { get; set; } = "";
    public DateTime StartedAt { get; set; }
    /// <summary>
    /// Null while the sign-in has not ended.
    /// </summary>
    public DateTime? EndedAt { get; set; }
}

/// <summary>The username and password given — left blank when none was given.</summary>
public sealed class AgencyLoginGivenDto
{
    public string? Username { get; set; }
    public string? Password { get; set; }
}

/// <summary>The sites an agency may reach.</summary>
public sealed class SetAgencySitesRequest
{
    /// <summary>
    /// Nothing here stops duplicates or an empty list.
    /// </summary>
    public List<int> SiteIds { get; set; } = new();
}

/// <summary>A sign-in for an agency person, found by name.</summary>
public sealed class AgencySignInRequest
{
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
}

/// <summary>Names a site.</summary>
public sealed class AgencySiteRequest
{
    public int SiteId { get; set; }
}

/// <summary>What was not in place for an agency's sitting.</summary>
public sealed class AgencySittingDto
{
    public bool IsAgency { get; set; }
    public string? AgencyName { get; set; }

    /// <summary>What was typed to work — kept exactly as typed for the record.</summary>
    public string? TypedName { get; set; }

    public int? SiteId { get; set; }
    public string? Problem { get; set; }
}
