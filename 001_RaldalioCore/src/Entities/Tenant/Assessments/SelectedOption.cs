/*
 * Join row marking that one answer option was chosen in one question response, with the time it
 * was selected.
 */
namespace Raldalio.Core.Entities.Tenant.Assessments;

public class SelectedOption
{
    public int Id { get; set; }
    public int QuestionResponseId { get; set; }
    public virtual QuestionResponse QuestionResponse { get; set; } = null!;
    public int QuestionOptionId { get; set; }
    public virtual QuestionOption QuestionOption { get; set; } = null!;
    public DateTime SelectedAt { get; set; }
}
