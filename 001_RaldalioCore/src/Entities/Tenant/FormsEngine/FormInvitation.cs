namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// An invitation to a pre-employment agreement, sent to a person from outside the system: a
/// contractor who is signing up to work, saying where in the system they are meant to end up
/// and how to reach their online step.
///
/// So it is not a login, and it is not kept in the users' store, which is full of users who
/// have one. It is kept here, in the tenant, next to what came of it.
/// 
/// The token is the whole of the start: whoever knows it may open the link, and a wrong code
/// is locked out.
/// </summary>
public class FormInvitation
{
    /// <summary>
    /// Length limits: 254 matches the longest email address the standard allows.
    /// </summary>
    public const int MaxNameLength = 120;
    public const int MaxEmailLength = 254;
    public const int MaxMobileLength = 30;

    /// <summary>
    /// An outside person's invitation to an agreement, reached by a token and not a login.
    /// </summary>
    public int Id { get; set; }
    public int FormRecordId { get; set; }
    public string Name { get; set; } = "";
    public string? Email { get; set; }
    public string? Mobile { get; set; }
    public DateTime? StartsOn { get; set; } // when the placing begins, which on a contract's run is when pay runs
    public string? PositionLabel { get; set; } // the title agreed there

    // What the person lands with, as people are elsewhere in the tenant.
    public int? RoleId { get; set; } // the tenant's Tenant.Role the person lands on
    public int? TeamId { get; set; } // the tenant's Tenant.WorkTeam for that role.

    // The person's induction: which day, what span of it, what place.
    public DateTime? InductionOn { get; set; }
    public TimeSpan? InductionFrom { get; set; }
    public TimeSpan? InductionTo { get; set; }
    public int? InductionPlaceId { get; set; }

    // The token, which the person holds: only the hash is kept, as with a password's.
    public string? TokenHash { get; set; }
    /// <summary>
    /// Past this the token is refused even if it is correct.
    /// </summary>
    public DateTime ExpiresAt { get; set; }
    public DateTime? SentAt { get; set; }
    public int? SentByUserId { get; set; }
    public DateTime? OpenedAt { get; set; }
    public DateTime? SubmittedAt { get; set; }
    /// <summary>
    /// Set to withdraw it, for example when sent to the wrong person.
    /// </summary>
    public DateTime? RevokedAt { get; set; } // for sending to another person, say the wrong one
    public int? RevokedByUserId { get; set; }

    // Proving the mobile with a code, then a session on the mobile.
    public string? CodeHash { get; set; }
    public DateTime? CodeSentAt { get; set; }
    public DateTime? CodeExpiresAt { get; set; }
    /// <summary>
    /// Counts wrong codes; enough misses sets LockedUntil.
    /// </summary>
    public int CodeMisses { get; set; }
    public DateTime? LockedUntil { get; set; }
    /// <summary>
    /// The session after the code, kept as a hash with its own expiry.
    /// </summary>
    public string? SessionHash { get; set; }
    public DateTime? SessionExpiresAt { get; set; }

    // For a contract, the bank account is checked by the tenant's staff, by hand, before pay
    // goes in - and so the tenant, alone, says when it has been.
    public DateTime? BankCheckedAt { get; set; }
    public int? BankCheckedByUserId { get; set; }

    // When the agreement is accepted and the person is connected to a staff account: who, when,
    // and who did it.
    public int? StaffUserId { get; set; }
    public DateTime? StaffAppliedAt { get; set; }
    public int? StaffAppliedByUserId { get; set; }

    /// <summary>
    /// A practice invitation that goes through every step like any other.
    /// </summary>
    public bool IsTest { get; set; } // a practice invitation, to be signed and taken apart like any other
    public DateTime CreatedAt { get; set; }
}
