/*
 * Immutable manager details; each text field defaults to an empty string rather than null.
 */
namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>The plan's current manager.</summary>
public sealed record CopyManager
{
    public string Name { get; init; } = string.Empty;
    public string Role { get; init; } = string.Empty;
    public string WorkPhone { get; init; } = string.Empty;
}
