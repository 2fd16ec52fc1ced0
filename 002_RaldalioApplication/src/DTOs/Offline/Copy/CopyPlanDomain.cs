/*
 * Immutable snapshot of one life domain in a copied plan: its init-only properties are fixed at
 * construction, and the record compares by value. Linked goals, risks and routines are held as
 * integer ids rather than nested objects.
 */
using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Offline.Copy
{
    /// <summary>
    /// One L2 Life Domain in its final form within a copied plan.
    /// </summary>
    public sealed record CopyPlanDomain
    {
        public int LifeDomainId { get; init; }
        public string Name { get; init; } = string.Empty;
        public int SortOrder { get; init; }

        /// <summary>True for the inbox domain holding unassigned goals.</summary>
        public bool IsUnassigned { get; init; }

        public int Rating { get; init; }
        /// <summary>
        /// Null means no target, while Rating is non-nullable and defaults to zero.
        /// </summary>
        public int? TargetRating { get; init; }

        /// <summary>
        /// Unlike Name, these strings have no initializer and stay null when not supplied.
        /// </summary>
        public string WorkingWell { get; init; }
        public string GetThere { get; init; }
        public string YearInReview { get; init; }
        public string SupportLevelDisplay { get; init; } = string.Empty;
        public string SupportSourceDisplay { get; init; }
        public string HowSupported { get; init; }
        public DateTime? LastReviewed { get; init; }

        public IReadOnlyList<string> Stages { get; init; } = Array.Empty<string>();

        public IReadOnlyList<int> GoalIds { get; init; } = Array.Empty<int>();
        public IReadOnlyList<int> RiskIds { get; init; } = Array.Empty<int>();
        public IReadOnlyList<int> RoutineIds { get; init; } = Array.Empty<int>();
    }
}
