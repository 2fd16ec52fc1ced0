namespace Raldalio.Core.Entities.Tenant.Consents;

/// <summary>
/// A client's consent to one distinct thing that needs it individually, such as being
/// photographed. Carries "was it consented to, by whom, and when", and can be withdrawn
/// once given.
/// </summary>
public class ClientConsent
{
    /// <summary>
    /// Store key for one consent; a client holds one row per distinct thing consented to, and a
    /// withdrawn row stays rather than being replaced.
    /// </summary>
    public int Id { get; set; }
    public int ClientId { get; set; }

    /// <summary>
    /// Decides whether MediaUse means anything: it is set only for photography or recording and
    /// stays null for every other kind.
    /// </summary>
    public ConsentKind Kind { get; set; }

    /// <summary>
    /// For photography or recording only - how the media may be used. Always null for any
    /// other kind.
    /// </summary>
    public ConsentMediaUse? MediaUse { get; set; }

    /// <summary>Who consented - the client, a guardian, or whoever else gave it.</summary>
    public string? Name { get; set; }

    /// <summary>What they are to the client - "Foster carer", "Guardian", whatever fits.</summary>
    public string? Relationship { get; set; }

    /// <summary>The organisation they are with, where it applies. Null for a guardian, which needs no such thing.</summary>
    public string? Organisation { get; set; }

    /// <summary>
    /// Free text kept alongside the consent; nothing in this record reads or checks it.
    /// </summary>
    public string? Note { get; set; }

    /// <summary>The day the consent itself was given, which need not be today.</summary>
    public DateTime GivenOn { get; set; }

    /// <summary>Set once consent has been taken back - carried on this same row rather than deleted, so a withdrawn consent can still be seen for what it was afterwards.</summary>
    public DateTime? WithdrawnOn { get; set; }
    /// <summary>
    /// Set together with WithdrawnOn, so a withdrawn consent also records who took it back.
    /// </summary>
    public int? WithdrawnById { get; set; }

    /// <summary>The old database's own table name, kept so re-running the migration finds what was already done rather than making this row again. Null on every row recorded in the app itself.</summary>
    public string? LegacyTable { get; set; }

    /// <summary>The old database's own identifier for the record within <see cref="LegacyTable"/>, used together with it for the same purpose. Null on every row recorded in the app itself.</summary>
    public int? LegacyId { get; set; }

    /// <summary>
    /// When the row was written, which differs from GivenOn when a consent given earlier is
    /// recorded later.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public int CreatedById { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedById { get; set; }
}
