/*
 * The answer to one question within an assessment attempt. The chosen options sit in
 * SelectedOptions, and correctness and points stay null until set.
 */
namespace Raldalio.Core.Entities.Tenant.Assessments;

public class QuestionResponse
{
    public int Id { get; set; }
    public int AssessmentResponseId { get; set; }
    public virtual AssessmentResponse AssessmentResponse { get; set; } = null!;
    public int QuestionId { get; set; }
    public virtual Question Question { get; set; } = null!;
    public bool? IsCorrect { get; set; }
    public int? PointsEarned { get; set; }
    public DateTime AnsweredAt { get; set; }

    // Navigation properties
    public virtual ICollection<SelectedOption> SelectedOptions { get; set; } = new List<SelectedOption>();
}
