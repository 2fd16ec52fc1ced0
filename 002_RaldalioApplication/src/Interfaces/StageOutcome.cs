namespace Raldalio.Application.Interfaces;

/// <summary>
/// How staging one identifier went.
/// </summary>
public enum StageOutcome
{
    /// <summary>The identifier is taken against content this node holds under it.</summary>
    Stored,

    /// <summary>Content on this node is held under the identifier, and it is not the same content.</summary>
    HashMismatch,

    /// <summary>Something this node holds carries the identifier's bytes.</summary>
    IdInUse,

    /// <summary>The node could not take the identifier just now; nothing was stored.</summary>
    Busy,

    /// <summary>
    /// The caller had viewed another tenant's updates when this arrived — refused before a single row
    /// is written, because the journal tables this stages to sit in the platform database whatever
    /// tenant was named, so one tenant's idea of today would go out and be handed to, and carried on
    /// as, the tenant being watched. As <see cref="NoTable"/>: nothing was stored.
    /// </summary>
    ViewingAs,

    /// <summary>
    /// This node has no IT_HST_SNP table at all — a database provisioned before IT_HST_022 added
    /// it and never since upgraded. Nothing was stored.
    /// </summary>
    NoTable,
}
