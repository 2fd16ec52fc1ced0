using System.Collections.Generic;
using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// Everything the Role Permissions editor needs for the
/// <i>Access to records</i> table.
/// </summary>
public class RecordAccessDto
{
    /// <summary>
    /// The columns of the table, one per section or pair.
    /// </summary>
    public List<RecordSectionDto> Sections { get; set; } = new();

    /// <summary>Every position, with the value on every column.</summary>
    public List<PositionRecordAccessDto> Positions { get; set; } = new();
}

/// <summary>
/// One column.
/// </summary>
public class RecordSectionDto
{
    /// <summary>The section's key, or the pair's.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>The centre the people are from — set on a pair's column.</summary>
    public string Centre { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Text shown for where the column's records come from; empty unless set.
    /// </summary>
    public string Where { get; set; } = string.Empty;

    /// <summary>
    /// How this column's records are scoped for every position.
    /// </summary>
    public OwnPeopleScope Scope { get; set; }
}

/// <summary>One cell's choice — a section's, or a pair's.</summary>
public class RecordAccessChange
{
    /// <summary>
    /// The position whose cell this change is for.
    /// </summary>
    public int RoleId { get; set; }

    /// <summary>The section's key, or the pair's — <c>my.view.client.team</c>.</summary>
    public string SectionKey { get; set; } = string.Empty;

    /// <summary>
    /// Null falls back to the default, see <see cref="Effective"/>.
    /// </summary>
    public RecordAccessValue? Value { get; set; }

    /// <summary>
    /// Only matters while Value is null: it picks which default Effective returns.
    /// </summary>
    public bool NeedsReason { get; set; }

    /// <summary>
    /// The chosen value, or, when none is chosen, <b>Reason</b> where a reason
    /// is needed and <b>Open</b> otherwise.
    /// </summary>
    public RecordAccessValue Effective
        => Value ?? (NeedsReason
            ? RecordAccessValue.Reason
            : RecordAccessValue.Open);
}

/// <summary>One whole column's scope — a section's option, or a pair's word.</summary>
public class SectionScopeChange
{
    /// <summary>The section's key, or the pair's — <c>my.view.client.team</c>.</summary>
    public string SectionKey { get; set; } = string.Empty;

    /// <summary>
    /// Applies to the whole column, across every position.
    /// </summary>
    public OwnPeopleScope Scope { get; set; }
}

/// <summary>
/// Carries per-cell choices and per-column scopes as two lists; either may be empty.
/// </summary>
public class UpdateRecordAccessRequest
{
    public List<RecordAccessChange> Changes { get; set; } = new();

    /// <summary>
    /// How each section's records are scoped.
    /// </summary>
    public List<SectionScopeChange> Scopes { get; set; } = new();
}
