namespace Raldalio.Application.DTOs.Screens;

/// <summary>One ask of the people screen: the list, its facets, or one grouping's counts.</summary>
public sealed class PeopleAskDto
{
    /// <summary>Names the answer in the screen bundle.</summary>
    public string Key { get; set; } = string.Empty;
    /// <summary>"list", "facets" or "groups".</summary>
    public string Kind { get; set; } = string.Empty;
    /// <summary>What a "groups" ask counts by; null for the other kinds.</summary>
    public string? GroupBy { get; set; }
    public PeopleQueryDto Query { get; set; } = new();
}
