namespace Raldalio.Application.DTOs.StaffReviews;

public sealed class StaffReviewSettingsDto
{
    /// <summary>The probation lengths offered, in days.</summary>
    public List<int> AllProbationDays { get; set; } = new();
    /// <summary>The lead times before the final review offered, in days.</summary>
    public List<int> AllFinalLeadDays { get; set; } = new();
    public int FinalLeadDays { get; set; }
    public Raldalio.Core.StaffReviews.StaffPeriodTerm PeriodTerm { get; set; }
    public List<StaffReviewPositionDto> Positions { get; set; } = new();
    public int ProbationDays { get; set; }
    /// <summary>The defaults a setting is "changed from".</summary>
    public int SeedProbationDays { get; set; }
    public int SeedFinalLeadDays { get; set; }
    /// <summary>The names of the positions that hold the Staff review sign-off bundle.</summary>
    public List<string> ReviewerPositions { get; set; } = new();
    /// <summary>The names of the positions nobody senior can review.</summary>
    public List<string> GapPositions { get; set; } = new();
    /// <summary>The review sets a position can be given.</summary>
    public List<StaffReviewSetDto> Sets { get; set; } = new();
}
