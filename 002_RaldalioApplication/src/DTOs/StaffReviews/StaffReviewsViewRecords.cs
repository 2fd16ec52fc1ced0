namespace Raldalio.Application.DTOs.StaffReviews;

public sealed class StaffReviewSettingsDto
{
    public List<string> AllProbationDays { get; set; } = new();
    public bool FinalLeadDays { get; set; }
    public bool PeriodTerm { get; set; }
    public List<string> Positions { get; set; } = new();
    public bool ProbationDays { get; set; }
    public List<string> ReviewerPositions { get; set; } = new();
}
