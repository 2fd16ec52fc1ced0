using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// A goal as it will read on the printed copy: the configured wording and the
/// staff's narrative.
/// </summary>
public sealed record CopyPlanReviewGoal
{
    public int ObjectiveId { get; init; }

    public string? Statement { get; init; }

    /// <summary>The decision expressed as the words shown on the printed form.</summary>
    public string DecisionDisplay { get; init; } = string.Empty;

    /// <summary>
    /// The machine value behind <see cref="DecisionDisplay"/> — callers that
    /// need a machine-readable identifier should prefer this over the display
    /// string.
    /// </summary>
    public MyPlanObjectiveDecision? Decision { get; init; }

    public bool IsNew { get; init; }

    public string? WhereWeAre { get; init; }

    public string? ProgressComment { get; init; }

    public string? WhatStaffDo { get; init; }

    public string? Safeguards { get; init; }

    public string? ClosingStatement { get; init; }

    public string? AdjustedSupportActions { get; init; }

    public string? SupportLevelDisplay { get; init; }

    /// <summary>
    /// Nullable so an absent hours value stays distinct from zero hours.
    /// </summary>
    public float? Hours { get; init; }

    public int? LadderStage { get; init; }

    public string? Rate { get; init; }

    /// <summary>
    /// The three lists default to empty rather than null, so a goal with no ladders, milestones or
    /// routines can be iterated without null checks.
    /// </summary>
    public IReadOnlyList<CopyPlanLadder> Ladders { get; init; } = [];

    public IReadOnlyList<CopyPlanMilestone> Milestones { get; init; } = [];

    public IReadOnlyList<CopyPlanRoutine> Routines { get; init; } = [];
}

/// <summary>A risk as it will read on the printed copy.</summary>
public sealed record CopyPlanReviewRisk
{
    /// <summary>
    /// Nullable, unlike a goal's ObjectiveId, so a risk can appear on the copy without a stored
    /// identifier.
    /// </summary>
    public int? RiskId { get; init; }

    public string? Title { get; init; }

    /// <summary>
    /// Defaults to an empty string, never null, so the printed form always has a value to render
    /// even when no action was chosen.
    /// </summary>
    public string ActionDisplay { get; init; } = string.Empty;

    public string? Category { get; init; }

    public string? Description { get; init; }

    public string? EarlyWarningSigns { get; init; }

    public string? Safeguards { get; init; }

    public string? ResolvedReason { get; init; }

    public string? Notes { get; init; }

    public string? ProbabilityDisplay { get; init; }

    public string? SeverityDisplay { get; init; }
}
