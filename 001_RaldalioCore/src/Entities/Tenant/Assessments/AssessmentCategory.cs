/*
 * Named grouping of assessments, ordered by DisplayOrder and active by default, recording its
 * creator and creation time. Each assessment links back through its nullable category id.
 */
namespace Raldalio.Core.Entities.Tenant.Assessments;

public class AssessmentCategory
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }

    // Navigation properties
    public virtual ICollection<Assessment> Assessments { get; set; } = new List<Assessment>();
}
