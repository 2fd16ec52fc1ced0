/*
 * Immutable record holding an employment document's title, approval details and content blocks;
 * its string properties default to empty rather than null.
 */
namespace Raldalio.Application.DTOs.Forms
{
    using Raldalio.Core.Governance;

    public sealed record EmploymentDocumentTextDto
    {
        public string Title { get; init; } = "";

        public int Number { get; init; }

        public DateTime ApprovedOn { get; init; }

        public string ApprovedBy { get; init; } = "";

        public bool Numbered { get; init; }

        /// <summary>
        /// Starts as an empty list, so code that reads it needs no null check.
        /// </summary>
        public List<PolicyBlock> Blocks { get; init; } = new();
    }
}
