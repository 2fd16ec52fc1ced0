using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Language detail data for copy tray preview. Maps to employee_language_detail.
/// </summary>
public sealed record CopyLanguageDetail
{
    /// <summary>The language ID.</summary>
    public required int LanguageId { get; init; }

    /// <summary>The language name for display.</summary>
    public required string Name { get; init; } = string.Empty;

    /// <summary>Proficiency level for this language (Basic, Conversational, Fluent).</summary>
    public required ProficiencyLevel ProficiencyLevel { get; init; }

    /// <summary>Whether the employee is certified as an interpreter in this language.</summary>
    public required bool IsInterpreterCertified { get; init; }
}
