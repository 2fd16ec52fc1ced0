namespace Raldalio.Application.Interfaces;

/// <summary>
/// One team-level change being recorded: who it was for, what kind of change
/// it was, and what it was about — as a template key and its arguments.
/// </summary>
public sealed record TeamAuditRecord(
    int TeamId,
    string Category,
    int? ActorUserId,
    string TemplateKey,
    object? TemplateArgs = null,
    string? DisplayText = null,
    string? EntityType = null,
    string? EntityId = null,
    string? EntityIdentifier = null);
