/*
 * Holds employment facts for a staff member: the current period's dates, reason, and who requested
 * and confirmed it, plus a list of earlier periods. Every current-period field is nullable, so any
 * of them may be unset.
 */
using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Users;

/// <summary>Employment facts: the current period plus prior-engagement
/// history.</summary>
public class LifecycleFactsDto
{
    public DateTime? EffectiveDate { get; set; }
    public string? Reason { get; set; }
    public DateTime? LastWorkingDay { get; set; }
    public DateTime? RequestedAt { get; set; }
    public string? RequestedBy { get; set; }
    public DateTime? ConfirmedAt { get; set; }
    public string? ConfirmedBy { get; set; }
    public string? ConfirmedByRole { get; set; }
    public DateTime? AccessEndedAt { get; set; }
    /// <summary>
    /// Defaults to an empty list, so callers can enumerate it when there is no history.
    /// </summary>
    public List<EmploymentPeriodDto> PreviousEngagements { get; set; } = new();
}

public class EmploymentPeriodDto
{
    public int Id { get; set; }
    public DateTime? StartDate { get; set; }
    /// <summary>
    /// EndDate and ClosedAt are non-nullable, unlike the other dates, so each prior period always
    /// carries both.
    /// </summary>
    public DateTime EndDate { get; set; }
    public DateTime? LastWorkingDay { get; set; }
    public string? Reason { get; set; }
    public string? PositionName { get; set; }
    public string? PrimaryTeamName { get; set; }
    public DateTime? TerminatedAt { get; set; }
    public DateTime ClosedAt { get; set; }
    public string? ClosedBy { get; set; }
    public bool IsSignInHeld { get; set; }
}
