using System;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users
{
    /// <summary>
    /// Who looked at whom's record, what they did there and why.
    /// </summary>
    public class RecordAccess
    {
        public long Id { get; set; }

        /// <summary>
        /// The person whose record was opened, kept apart from ByUserId, the staff member who
        /// opened it.
        /// </summary>
        public int SubjectUserId { get; set; }

        public string RecordId { get; set; } = string.Empty;

        public string RecordType { get; set; } = string.Empty;

        /// <summary>
        /// The staff member.
        /// </summary>
        public int ByUserId { get; set; }

        /// <summary>
        /// Set when one user acted for another.
        /// </summary>
        public int? OnBehalfOfUserId { get; set; }

        /// <summary>
        /// Defaults to Viewed, so a row saved without a kind counts as a plain view.
        /// </summary>
        public RecordAccessKind Kind { get; set; } = RecordAccessKind.Viewed;

        [MaxLength(200)]
        public string? Purpose { get; set; }

        /// <summary>
        /// Free text alongside.
        /// </summary>
        public string? Detail { get; set; }

        /// <summary>
        /// When it happened, on the device where it did.
        /// </summary>
        public DateTime OccurredAt { get; set; }

        [MaxLength(100)]
        public string? SessionId { get; set; }

        [MaxLength(45)]
        public string? IpAddress { get; set; }

        /// <summary>
        /// Set when the entry was recorded on a device without the network
        /// and uploaded later: OccurredAt is then when it happened, and
        /// ReportedAt is when it reached the server.
        /// </summary>
        public Guid? OfflineDeviceId { get; set; }

        /// <summary>
        /// Null for entries made online. For offline uploads, the gap between OccurredAt and
        /// ReportedAt is how late the entry reached the server.
        /// </summary>
        public DateTime? ReportedAt { get; set; }
    }
}
