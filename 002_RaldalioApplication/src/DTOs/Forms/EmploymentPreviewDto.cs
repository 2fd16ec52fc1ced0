/*
 * Immutable record pairing offer and agreement texts with an approval line, all defaulting to
 * non-null empty values.
 */
namespace Raldalio.Application.DTOs.Forms
{
    public sealed record EmploymentPreviewDto
    {
        public EmploymentDocumentTextDto Offer { get; init; } = new();
        public EmploymentDocumentTextDto Agreement { get; init; } = new();
        public string ApprovalLine { get; init; } = "";
    }
}
