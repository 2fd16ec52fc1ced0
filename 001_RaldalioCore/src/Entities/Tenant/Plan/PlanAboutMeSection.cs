using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Plan;

public class PlanAboutMeSection
{
    public int Id { get; set; }
    /// <summary>
    /// The live About Me section, one per type, for the person being planned for.
    /// </summary>
    public int UserId { get; set; }  // person being planned for

    public MyPlanAboutMeSectionType SectionType { get; set; }
    public string? Content { get; set; }

    // Review tracking — when staff confirmed this section is still accurate.
    public DateTime? LastReviewedDate { get; set; }

    /// <summary>
    /// Null until staff first confirm the section, alongside LastReviewedDate.
    /// </summary>
    public int? LastReviewedById { get; set; }
    public DateTime DateCreated { get; set; }
}
