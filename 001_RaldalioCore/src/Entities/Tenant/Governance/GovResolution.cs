/*
 * A resolution numbered within its year, with its date, subject, who prepared it as text, an
 * optional file, and creation and modification stamps.
 */
namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovResolution
{
    public int Id { get; set; }
    public int Year { get; set; }
    public int Number { get; set; }
    public DateTime Date { get; set; }
    public string Subject { get; set; } = "";
    public string PreparedBy { get; set; } = "";
    public int? FileId { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
