using System;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users
{
    /// <summary>
    /// Screen visits and their timing for the session-analytics page.
    /// App-generated GUID id because offline devices create rows while
    /// disconnected and must be able to sync them up without conflicting
    /// with ids created elsewhere in the meantime.
    /// </summary>
    public class SessionActivity
    {
        /// <summary>
        /// Set by the app rather than the database, so rows made offline keep their id when they
        /// sync.
        /// </summary>
        public Guid Id { get; set; }

        public Guid SessionId { get; set; }

        public Guid UserAccountId { get; set; }

        public ActivityType ActivityType { get; set; }

        /// <summary>
        /// Route the visit happened on. Its own column, not folded into
        /// Details, so "what % of sessions use time-sheet entry" is a
        /// simple distinct count of sessions with Screen == "/timesheet-entry"
        /// rather than JSON extraction.
        /// </summary>
        [MaxLength(200)]
        public string? Screen { get; set; }

        /// <summary>
        /// What the user came from - drives the page's "usage funnel"
        /// steps (Login -> Ticket creation -> Submit).
        /// </summary>
        [MaxLength(200)]
        public string? PreviousScreen { get; set; }

        /// <summary>
        /// What exactly happened on the screen, e.g. "link_clicked",
        /// "staff_selected", "submit_completed" - free text rather than a
        /// second enum because the set drifts as screens are added and
        /// the consumer only counts/groups them.
        /// </summary>
        [MaxLength(200)]
        public string? Action { get; set; }

        /// <summary>
        /// Anything worth grouping or filtering on belongs in its own column, because Details is
        /// free text.
        /// </summary>
        [MaxLength(1000)]
        public string? Details { get; set; }

        public DateTime Timestamp { get; set; }

        /// <summary>
        /// How long the user spent before the next activity - what makes
        /// the "screen duration time-series" chart possible.
        /// </summary>
        public int? DurationMs { get; set; }

        /// <summary>
        /// Action completion status + error message, for the error
        /// catalog: what fraction of attempts at Action X ended where,
        /// and with which error.
        /// </summary>
        public bool Success { get; set; } = true;

        [MaxLength(500)]
        public string? ErrorMessage { get; set; }
    }
}
