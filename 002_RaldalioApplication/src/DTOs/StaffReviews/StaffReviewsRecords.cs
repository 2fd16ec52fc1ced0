namespace Raldalio.Application.DTOs.StaffReviews;

public sealed class StaffReviewEvidenceItemDto
{
}

public sealed class StaffReviewSignatureDto
{
}
