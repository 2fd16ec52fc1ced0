namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Leaving reservations for one person, layered beside the employment period
/// rather than rewriting it. For the
/// same reason employment is a sequence of periods: a person may be
/// terminated within hours two years running, and "was this one done?" has to
/// be one seek with a boolean answer rather than a walk.
/// </summary>
public class OffboardingMark
{
    public int Id { get; set; }

    /// <summary>Which mark this is.</summary>
    public string MarkKey { get; set; } = "";

    public int UserId { get; set; }
    public DateTime At { get; set; }

    /// <summary>Null for a fact the system reserved about itself.</summary>
    public int? ByUserId { get; set; }

    /// <summary>Free text, so a renamed subsystem cannot strand a code.</summary>
    public string? Reason { get; set; }

    public string? Note { get; set; }

    /// <summary>Null while the reservation stands.</summary>
    public DateTime? ClearedAt { get; set; }

    public int? ClearedByUserId { get; set; }
}
