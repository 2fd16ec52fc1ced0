namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// One agreement a generation pass left out, and the fixed reason why —
    /// named criteria rather than a guessed date range. Written as a snapshot on the
    /// pass rather than carried on every claim beside it: the cure for "I ran it and
    /// lost track of what didn't get done" is one place naming every gap and the way out.
    /// </summary>
    public class GenerationSkip
    {
        public int Id { get; set; }

        /// <summary>
        /// This is the owning pass. The skip is written as part of that pass's snapshot.
        /// </summary>
        public int GenerationPassId { get; set; }

        public int ClientId { get; set; }

        /// <summary>
        /// The exact agreement left out — not "all of the client's agreements".
        /// Null only for a client-level reason with no agreement behind it.
        /// </summary>
        public int? ServiceDocumentId { get; set; }

        /// <summary>The exact unfunded entitlement behind the skip, where there is one.</summary>
        public int? ServiceLineId { get; set; }

        /// <summary>
        /// The fixed reason — one of the strings on Raldalio.Core.Funding.FundingSkipReason.
        /// </summary>
        public string Reason { get; set; } = string.Empty;

        /// <summary>
        /// Which part of the agreement was unreadable, so "Fix it" can take the user to the
        /// exact surface: "End", "Share" or "Entitlement". Null where the reason is
        /// not a per-day inconsistency.
        /// </summary>
        public string? FixSurface { get; set; }

        /// <summary>Whatever the deciding rule can offer as a "why" sentence.</summary>
        public string? Note { get; set; }

        /// <summary>
        /// The Users row listed on the skip — the premise support driving behind the day,
        /// or, on an office day, the supervisor. Null when no user row could be proven.
        /// </summary>
        public int? MarkedByUserId { get; set; }

        /// <summary>
        /// Each row is written once per pass, so a later pass writes its own rows rather than
        /// updating these.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Navigation maintained in code, never from an include (TENANT FK-TRAP).
        /// </summary>
        public virtual GenerationPass? Pass { get; set; }
    }
}
