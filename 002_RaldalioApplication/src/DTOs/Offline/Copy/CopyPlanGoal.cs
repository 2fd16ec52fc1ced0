/*
 * Immutable snapshot of one goal in a copied plan, pairing each enum value with a ready-made
 * display string. A domain refers to its items by id, but a goal embeds its ladders and milestones
 * as nested records, and both lists default to empty arrays.
 */
using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Offline.Copy
{
    /// <summary>
    /// One goal in its final form within a copied plan.
    /// </summary>
    public sealed record CopyPlanGoal
    {
        public int ObjectiveId { get; init; }
        public int LifeDomainId { get; init; }
        public string Statement { get; init; }
        public MyPlanObjectiveType Kind { get; init; }
        public string KindDisplay { get; init; } = string.Empty;
        public MyPlanObjectiveStatus Status { get; init; }
        public string StatusDisplay { get; init; } = string.Empty;
        /// <summary>
        /// Decision is nullable and DecisionDisplay has no default, so either can be absent, while
        /// Kind and Status always hold an enum value.
        /// </summary>
        public string DecisionDisplay { get; init; }
        public MyPlanObjectiveDecision? Decision { get; init; }

        public string Category { get; init; }
        public string SupportLevelDisplay { get; init; } = string.Empty;
        public float Hours { get; init; }
        public string Frequency { get; init; }
        public string Cadence { get; init; }
        public string WhereWeAre { get; init; }
        public string WhatStaffDo { get; init; }
        public string Safeguards { get; init; }
        public string ProgressComment { get; init; }
        public string WhenToReview { get; init; }

        public IReadOnlyList<CopyPlanLadder> Ladders { get; init; } = Array.Empty<CopyPlanLadder>();
        public IReadOnlyList<CopyPlanMilestone> Milestones { get; init; } = Array.Empty<CopyPlanMilestone>();
    }
}
