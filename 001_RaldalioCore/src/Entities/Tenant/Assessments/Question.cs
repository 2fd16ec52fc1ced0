/*
 * One question within an assessment, shown by DisplayOrder, with a type, optional help text,
 * answer options and the responses given to it.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Assessments;

public class Question
{
    public int Id { get; set; }
    public int AssessmentId { get; set; }
    public virtual Assessment Assessment { get; set; } = null!;
    public string QuestionText { get; set; } = string.Empty;
    public string? HelpText { get; set; }
    public QuestionType Type { get; set; }
    public int DisplayOrder { get; set; }
    /// <summary>
    /// Each question is worth one point and is required unless set otherwise.
    /// </summary>
    public int Points { get; set; } = 1;
    public bool IsRequired { get; set; } = true;
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }

    // Navigation properties
    public virtual ICollection<QuestionOption> Options { get; set; } = new List<QuestionOption>();
    public virtual ICollection<QuestionResponse> Responses { get; set; } = new List<QuestionResponse>();
}
