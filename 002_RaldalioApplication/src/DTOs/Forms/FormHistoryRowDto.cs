using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// One row of the form audit log, already decoded for a person who just wants to read it.
/// </summary>
public sealed record FormHistoryRowDto
{
    public int Id { get; init; }
    public DateTime At { get; init; }
    public FormEventArea Area { get; init; }
    /// <summary>
    /// Empty rather than null when unset, so a reader can print it without a null check.
    /// </summary>
    public string Event { get; init; } = "";
    public string TypeName { get; init; } = "";
    /// <summary>
    /// Null when the record has no display reference.
    /// </summary>
    public string? Reference { get; init; }
    public int? RecordId { get; init; }
    public string? Detail { get; init; }
    /// <summary>
    /// Empty rather than null when unset, like the other display strings.
    /// </summary>
    public string By { get; init; } = "";
}
