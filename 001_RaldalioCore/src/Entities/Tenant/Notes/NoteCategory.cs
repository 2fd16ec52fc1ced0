/*
 * One category a Note refers to through its CategoryId, marked with the target type it belongs to
 * and its sort position.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Notes;

public class NoteCategory
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public NoteTargetType ForTargetType { get; set; }
    public int? ForUserRole { get; set; }
    public int SortOrder { get; set; }
}
