using System;

namespace Raldalio.Core.Entities.Tenant.Offline;

/// <summary>
/// The cleanup register: the second of the two databases,
/// STRICTLY ISOLATED — nothing
/// joins into it and it joins into nothing. There is no createdDevice:
/// the creating device is recorded only on the seed-list item the cleanup
/// read, and never becomes an ongoing operational link.
/// </summary>
public class OfflineRegisterRow
{
    /// <summary>The copied item's own id.</summary>
    public int SubjectId { get; set; }

    /// <summary>
    /// Section x gate class — the anonymous aggregate nobody names from
    /// outside the engine.
    /// </summary>
    public string Section { get; set; } = "";

    /// <summary>
    /// Together with Section it forms the aggregate the register groups copies by.
    /// </summary>
    public string GateClass { get; set; } = "";

    /// <summary>
    /// The bytes and the gate-bearing content of the copy:
    /// a re-seed is answered from here alone, and only bytes NEWER than this
    /// answer may enrol the item again.
    /// </summary>
    public string RawHash { get; set; } = "";

    /// <summary>
    /// Held beside RawHash, so a changed byte layout with the same content still compares by
    /// content.
    /// </summary>
    public string CanonicalHash { get; set; } = "";

    /// <summary>
    /// The copy format version the hashes were taken under.
    /// </summary>
    public int CopySchemaVersion { get; set; }

    /// <summary>The generation that registered the copy; removal retires every row at or below it.</summary>
    public long Generation { get; set; }

    /// <summary>The execution rules have no clock: the timestamp stays provenance only.</summary>
    public DateTime ChangedAt { get; set; }
}
