/*
 * Holds one person's course entry as plain properties with no behaviour: a catalogue course or a
 * typed-in one, its stage and dates, and soft-delete and audit stamps.
 */
using System;
using Raldalio.Core.Training;

namespace Raldalio.Core.Entities.Tenant.Training
{
    /// <summary>
    /// One course a person has taken or is taking - a catalogue course,
    /// or one typed in by name, type and provider.
    /// </summary>
    public class TrainingRecord
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Nullable, so a record can exist without a catalogue course; TypedName, TypedType and
        /// TypedProvider then carry the course details.
        /// </summary>
        public int? CourseId { get; set; }

        public int? ClientId { get; set; }

        public string? TypedName { get; set; }

        public TrainingTypeCode? TypedType { get; set; }

        public string? TypedProvider { get; set; }

        public TrainingStageCode Stage { get; set; }

        public DateTime? StartedOn { get; set; }

        public DateTime? FinishedOn { get; set; }

        public string? Issuer { get; set; }

        public string? Nsn { get; set; }

        public Guid? CertificateDocumentId { get; set; }

        public bool NameKept { get; set; }

        public bool DuplicateKept { get; set; }

        public int? LegacySource { get; set; }

        public int? LegacyId { get; set; }

        /// <summary>
        /// Soft delete: the row stays, and DeletedAt and DeletedBy say when and by whom.
        /// </summary>
        public bool IsDeleted { get; set; }

        public DateTime? DeletedAt { get; set; }

        public int? DeletedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }
    }
}
