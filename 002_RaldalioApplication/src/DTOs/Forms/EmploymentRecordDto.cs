/*
 * Immutable record describing one employment record's offer, agreement, approval and acceptance;
 * strings default to empty and Values to a new list, so only the nullable DateTime and Guid
 * properties can be absent.
 */
namespace Raldalio.Application.DTOs.Forms
{
    public sealed record EmploymentRecordDto
    {
        public string State { get; init; } = "";

        public string Offer { get; init; } = "";

        public string Agreement { get; init; } = "";

        public string Reference { get; init; } = "";

        public string ApprovedBy { get; init; } = "";

        /// <summary>
        /// Non-nullable, so if it is never set it holds DateTime.MinValue rather than null.
        /// </summary>
        public DateTime ApprovedAt { get; init; }

        public DateTime? AcceptBy { get; init; }

        public string Question { get; init; } = "";

        public DateTime? QuestionAt { get; init; }

        public DateTime? AcceptedAt { get; init; }

        public string AcceptedName { get; init; } = "";

        public string AcceptedVia { get; init; } = "";

        public string Fingerprint { get; init; } = "";

        public Guid? CopyDocumentId { get; init; }

        /// <summary>
        /// A list of pairs rather than a dictionary, so it keeps insertion order and allows
        /// duplicate keys.
        /// </summary>
        public List<KeyValuePair<string, string>> Values { get; init; } = new();
    }
}
