/*
 * Holds named roster views, each listing person ids, and optionally the last view picked.
 */
namespace Raldalio.Application.DTOs.Users;

public sealed class RosterPicksDto
{
    public RosterPickDto? Last { get; set; }
    public List<RosterPickDto> Views { get; set; } = new();
}

public sealed class RosterPickDto
{
    public string Name { get; set; } = "";
    public List<int> People { get; set; } = new();
}
