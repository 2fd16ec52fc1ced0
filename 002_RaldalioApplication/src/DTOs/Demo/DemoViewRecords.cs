/*
 * Shapes the demo views: outbox messages, the people behind each role, and scenarios with the
 * records they touch. All are plain mutable classes. Non-nullable strings default to empty, so
 * only the nullable members (Subject, ToName, Line, a record's Route) can tell an absent value
 * from an empty one.
 */
namespace Raldalio.Application.DTOs.Demo;

public sealed class DemoOutboxMessageDto
{
    public DateTime At { get; set; }
    public string Body { get; set; } = string.Empty;
    public string Channel { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public int Id { get; set; }
    public string Link { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a message on a channel without subjects can leave it unset.
    /// </summary>
    public string? Subject { get; set; }
    public string To { get; set; } = string.Empty;
    public string? ToName { get; set; }
}

public sealed class DemoRoleDto
{
    public string Line { get; set; } = string.Empty;
    public int PersonId { get; set; }
    public string PersonName { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public int RoleId { get; set; }
}

/// <summary>
/// A scenario groups the records it touches under one Key.
/// </summary>
public sealed class DemoScenarioDto
{
    public string Centre { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Route { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string? Line { get; set; }
    /// <summary>
    /// Starts empty rather than null, so callers can add to it or loop over it without a null
    /// check.
    /// </summary>
    public List<DemoScenarioRecordDto> Records { get; set; } = new();
}

/// <summary>A record a demo scenario touches; Route is null where it has no page.</summary>
public sealed class DemoScenarioRecordDto
{
    public string Name { get; set; } = string.Empty;
    public string? Route { get; set; }
}
