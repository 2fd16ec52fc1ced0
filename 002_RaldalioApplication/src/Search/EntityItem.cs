namespace Raldalio.Application.Search;
/// <summary>One name-valued search field: its id, display name, optional code and aliases.</summary>
public sealed record EntityItem(int Id, string Name, string? Code = null, IReadOnlyList<string>? Aliases = null);
