using Raldalio.Core.Entities.Tenant.Consents;

namespace Raldalio.Application.DTOs.Consents;

/// <summary>
/// One piece of paper a client signed — photography, research, activities,
/// resuscitation, a medical procedure — or, a <c>Decision</c>, a decision made
/// FOR them (an advance care plan, a life-sustaining treatment plan, a
/// substitute decision-maker).
/// </summary>
public class ClientConsentDto
{
    /// <summary>
    /// MediaUse is set only for photography and stays null for every other Kind.
    /// </summary>
    public int Id { get; set; }
    public ConsentKind Kind { get; set; }
    /// <summary>Photography only.</summary>
    public ConsentMediaUse? MediaUse { get; set; }
    /// <summary>Free text; for a <c>Decision</c>, who the decision is ABOUT instead
    /// (see <see cref="Note"/> for who made it).</summary>
    public string? Name { get; set; }
    /// <summary>The record was made by someone else: a decision-maker's relationship to
    /// the client, a media release's subject's relationship to the client.</summary>
    public string? Relationship { get; set; }
    public string? Organisation { get; set; }
    /// <summary>Research or a medical procedure — what it was for.</summary>
    public string? Note { get; set; }
    /// <summary>
    /// GivenOn is when the consent was given, not when it was entered.
    /// </summary>
    public DateTime GivenOn { get; set; }
    /// <summary>
    /// Null while the consent stands; withdrawing sets a date and keeps the record.
    /// </summary>
    public DateTime? WithdrawnOn { get; set; }
    public string? WithdrawnByName { get; set; }
    /// <summary>The staff member who entered it.</summary>
    public string? RecordedByName { get; set; }
    /// <summary>
    /// Copied across by the one-way PC3 migration.
    /// </summary>
    public bool FromPc3 { get; set; }
}

public class ClientConsentsDto
{
    public int ClientId { get; set; }
    public List<ClientConsentDto> Consents { get; set; } = new();
}

public class SaveClientConsentRequest
{
    /// <summary>
    /// Carries no Id, WithdrawnOn or RecordedByName: withdrawal has its own request and the
    /// recorder is taken from the session.
    /// </summary>
    public ConsentKind Kind { get; set; }
    public ConsentMediaUse? MediaUse { get; set; }
    public string? Name { get; set; }
    public string? Relationship { get; set; }
    public string? Organisation { get; set; }
    public string? Note { get; set; }
    public DateTime GivenOn { get; set; }
}

/// <summary>Record that a consent was withdrawn (kept, not deleted).</summary>
public class WithdrawClientConsentRequest
{
    /// <summary>
    /// Only a date is sent; the record itself is never removed.
    /// </summary>
    public DateTime WithdrawnOn { get; set; }
}
