/*
 * One answer choice for a question, flagged correct or not and ordered by DisplayOrder.
 * SelectedOption rows record which responses chose it.
 */
namespace Raldalio.Core.Entities.Tenant.Assessments;

public class QuestionOption
{
    public int Id { get; set; }
    public int QuestionId { get; set; }
    public virtual Question Question { get; set; } = null!;
    public string OptionText { get; set; } = string.Empty;
    public bool IsCorrect { get; set; }
    public int DisplayOrder { get; set; }
    public DateTime CreatedAt { get; set; }

    // Navigation properties
    public virtual ICollection<SelectedOption> SelectedOptions { get; set; } = new List<SelectedOption>();
}
