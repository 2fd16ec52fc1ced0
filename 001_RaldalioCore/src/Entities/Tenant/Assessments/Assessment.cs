/*
 * Definition of a scored assessment with an optional category, its questions, the roles that
 * require it and the responses users submit. The defaults make a new assessment active and
 * unpublished, with a passing score of 70.
 */
namespace Raldalio.Core.Entities.Tenant.Assessments;

public class Assessment
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int? AssessmentCategoryId { get; set; }
    public virtual AssessmentCategory? Category { get; set; }
    public int PassingScore { get; set; } = 70; // Percentage
    /// <summary>
    /// Minutes allowed for an attempt. A value of 0 means no limit, so it must not be read as zero
    /// minutes.
    /// </summary>
    public int TimeLimit { get; set; } // in minutes, 0 = no limit
    /// <summary>
    /// No default is set, so a new instance starts at 0.
    /// </summary>
    public int MaxAttempts { get; set; }
    public bool IsActive { get; set; } = true;
    public bool RandomizeQuestions { get; set; }
    public bool ShowCorrectAnswers { get; set; }
    public bool IsPublished { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public Guid? ModifiedBy { get; set; }

    // Navigation properties
    public virtual ICollection<Question> Questions { get; set; } = new List<Question>();
    public virtual ICollection<AssessmentRoleRequirement> RoleRequirements { get; set; } = new List<AssessmentRoleRequirement>();
    public virtual ICollection<AssessmentResponse> Responses { get; set; } = new List<AssessmentResponse>();
}
