namespace Raldalio.Application.Interfaces;

/// <summary>
/// A house as the roster model presents it: the stable place key, the saved
/// label, and the denormalised house id the ranking reads.
/// </summary>
public sealed record RosterPlace(
    int PlaceId,
    string Label,
    int HouseId);

/// <summary>
/// Thrown when the model cannot be reached or finish an answer.
/// </summary>
public sealed class PlanAssistUnavailableException(string message) : Exception(message);

/// <summary>
/// Options for the in-provider Claude scheduler. Section
/// "ClaudePlanAssist:*".
/// </summary>
public sealed class ClaudePlanAssistOptions
{
    /// <summary>
    /// Configuration binds the "ClaudePlanAssist:*" keys through this name, so renaming it silently
    /// leaves every option at its default.
    /// </summary>
    public const string SectionName = "ClaudePlanAssist";

    /// <summary>The master switch.</summary>
    public bool Enabled { get; set; }

    /// <summary>The model the data-path runs use.</summary>
    public string Model { get; set; } = "claude-sonnet-5-5";

    /// <summary>The model the help assistant's writing steps use.</summary>
    public string HelpModel { get; set; } = "claude-sonnet-5-5";

    /// <summary>The model the help assistant's retrieval pass uses.</summary>
    public string HelpFindModel { get; set; } = "claude-haiku-5-5";

    /// <summary>
    /// The upper bound on tokens one model answer may use; it applies to every run that reads these
    /// options.
    /// </summary>
    public int MaxTokens { get; set; } = 64000;
}
