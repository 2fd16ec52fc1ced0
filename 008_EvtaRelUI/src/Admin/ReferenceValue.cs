namespace EvtaRel.UI.Admin;

using System.Collections.Generic;
using Raldalio.Core.Services;

/// <summary>
/// One reference-table value exactly as the utilities return it.
/// </summary>
public sealed record ReferenceValue(
    int Id, string Name, bool IsRetired,
    string Tag, bool TagWarns,
    string Usage,
    string? Note,
    int? UsageCount,
    int? SuccessorId    = null,
    string? SuccessorName = null,
    int SuccessorUses   = 0,
    IReadOnlyDictionary<string, string>? Settings = null,
    IReadOnlyList<string>? Facts = null,
    string? Pinned = null,
    bool CanRename = false) {

    /// <summary>
    /// Tag and Usage are non-nullable, so a plain length check is enough; Note may be null, so it
    /// needs the null-or-empty test.
    /// </summary>
    public bool HasTag     => Tag.Length > 0;
    public bool ShowUsage  => Usage.Length > 0;
    public bool HasNote    => !string.IsNullOrEmpty(Note);

    /// <summary><c>Settings</c> keyed by column; <c>null</c> for an unknown column or when there are no settings.</summary>
    public string? SettingOf(string column) => Settings?.GetValueOrDefault(column);

    /// <summary>
    /// The facts, joined. <c>null</c> when there are none.
    /// </summary>
    public string? FactLine => Facts?.Count > 0 ? string.Join(" · ", Facts) : null;

    /// <summary>
    /// The three pair members pass straight through to ServiceTransferPairRules, so the lock
    /// threshold and the wording are decided there, not in this record.
    /// </summary>
    public string PairLine => ServiceTransferPairRules.PairLine(SuccessorName);
    public bool   PairLocked    => ServiceTransferPairRules.IsLocked(SuccessorUses);
    public string PairLockedWhy => ServiceTransferPairRules.LockedNote(Name, SuccessorName, SuccessorUses);
}
