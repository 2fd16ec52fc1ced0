namespace Raldalio.Application.Search;

/// <summary>
/// Configuration for the hosted smart-search model. Bound from the
/// <see cref="SectionName"/> section of appsettings.
/// </summary>
public sealed class ClaudeSearchOptions
{
    public const string SectionName = "ClaudeSearch";

    /// <summary>
    /// Off by default.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Used when the section does not set a model.
    /// </summary>
    public string Model { get; set; } = "claude-sonnet-5-5";

    /// <summary>
    /// Used when the section does not set a limit.
    /// </summary>
    public int MaxTokens { get; set; } = 2048;
}
