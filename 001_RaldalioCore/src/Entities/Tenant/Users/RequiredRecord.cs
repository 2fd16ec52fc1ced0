using System;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Core.Entities.Tenant.Users
{
    /// <summary>
    /// Organisation-wide settings for the records a candidate needs
    /// before working with clients.
    /// </summary>
    public class RequiredRecordSettings
    {
        public int Id { get; set; }

        /// <summary>
        /// counting expiry rather than presence?
        /// </summary>
        public bool CountExpiry { get; set; } = true;

        /// <summary>
        /// How many days ahead of expiry a record is looked at.
        /// </summary>
        public int WindowDays { get; set; } = 14;

        /// <summary>
        /// How many years a police check stays valid.
        /// </summary>
        public int PoliceCheckYears { get; set; } = 3;

        public DateTime SetAt { get; set; }

        public int? SetByUserId { get; set; }
    }

    /// <summary>
    /// One gate and whether anyone checks it - the health check, the
    /// police check and so on.
    /// </summary>
    public class RequiredRecord
    {
        /// <summary>
        /// The record is found by this key. There is no numeric id, so each key should appear once.
        /// </summary>
        [MaxLength(50)]
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// Whether this record is required.
        /// </summary>
        public bool IsRequired { get; set; }

        public DateTime SetAt { get; set; }

        public int? SetByUserId { get; set; }

        /// <summary>
        /// The reference data this gate fills, comma separated; gates
        /// with none stay presence-only.
        /// </summary>
        public string? PositionIds { get; set; }
    }
}
