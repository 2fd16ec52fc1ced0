using Raldalio.Core.People;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Where a client's own login sits in the precedence rule,
/// with the client added only when the client's ticks
/// differ from the primary's - a client on exactly the same ticks as their
/// representative stores nothing of their own and falls through to the
/// representative's dates and window. Same chooser as phone access:
/// has-own, gave-none, no-row-so-fall-through.
/// </summary>
public class ClientLogin
{
    /// <summary>
    /// No row means the client falls through to the representative's dates and window.
    /// </summary>
    public int Id { get; set; }
    public int ClientId { get; set; }
    public int PersonId { get; set; }
    public ClientLoginKind Kind { get; set; }
    public ClientLoginTicks Ticks { get; set; }
    public bool AddsOwnHours { get; set; }

    /// <summary>Whether this login gave the client app their staff sign-in options.</summary>
    public bool GaveSignIn { get; set; }

    /// <summary>When the representative suspended it. Never cleared by switching back on: the center keeps showing it against 'Turned on herself', which is what you are re-doing.</summary>
    public DateTime? SuspendedByPrimaryAt { get; set; }

    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
    /// <summary>
    /// Null while the login is current. Ended rows stay as history.
    /// </summary>
    public DateTime? EndedAt { get; set; }
    public int? EndedBy { get; set; }
}
