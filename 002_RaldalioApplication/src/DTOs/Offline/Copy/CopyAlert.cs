using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Alert data for copy tray preview. Maps to person_alert.
/// </summary>
public sealed record CopyAlert
{
    /// <summary>The alert's id. Matches the integer answer stored on the wizard step model, which references alerts by
    /// id rather than by type, so current-state drills match by value alone. Negative ids are optimistic temps the
    /// alert collector assigned to alerts not yet committed.</summary>
    public required int Id { get; init; }

    /// <summary>The type of alert.</summary>
    public required AlertType AlertType { get; init; }

    /// <summary>What the alert says. For a Plan alert this carries the combined post-edit plan label, so the carry
    /// reads exactly as saved.</summary>
    public required string Note { get; init; } = string.Empty;

    /// <summary>Whether this alert is still active.</summary>
    public required bool IsActive { get; init; }

    /// <summary>Display order (lower = first).</summary>
    public required int DisplayOrder { get; init; }

    /// <summary>Optional expiration for time-limited alerts.</summary>
    public DateTime? ExpiresAt { get; init; }

    /// <summary>Plan alerts only: the plan-entry's remembered description paired with its current steps — what an
    /// edit session re-opens. Null when there is nothing set (a description-only plan saves as a description alert,
    /// with no structured plan to carry).</summary>
    public string? PlanLabel { get; init; }

    /// <summary>Plan alerts only: the structured plan's current steps, newline-separated — the plan's own change
    /// detail, since its note line holds the combined label. Null when the alert label contains no structured
    /// plan.</summary>
    public string? PlanSteps { get; init; }

    /// <summary>Plan alerts only: the plan-entry's direction alert, when it carries one. Null otherwise.</summary>
    public string? StaffDirective { get; init; }
}
