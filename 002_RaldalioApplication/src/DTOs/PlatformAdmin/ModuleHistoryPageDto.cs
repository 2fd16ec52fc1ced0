/*
 * Holds one page of module change history: its lines, page number, page size, whether more pages
 * follow and an optional NotSetUp text. Each ModuleHistoryLineDto records a change id, when it
 * happened, its keys and part, an optional on or off state, who made it, where from, an optional
 * reason and a source.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public sealed class ModuleHistoryPageDto
{
    public List<ModuleHistoryLineDto> Lines { get; set; } = new();

    public int Page { get; set; }

    public int PageSize { get; set; }

    public bool HasMore { get; set; }

    public string? NotSetUp { get; set; }
}

public sealed class ModuleHistoryLineDto
{
    public Guid ChangeId { get; set; }

    public DateTime At { get; set; }

    public List<string> Keys { get; set; } = new();

    public string Part { get; set; } = string.Empty;

    public bool? IsOn { get; set; }

    public string Who { get; set; } = string.Empty;

    public string WhereFrom { get; set; } = string.Empty;

    public string? Reason { get; set; }

    public string Source { get; set; } = string.Empty;
}
