/*
 * A person's declared interest, with when it was declared, how it is managed, when it ceased if it
 * has, and creation and modification stamps.
 */
namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovInterest
{
    public int Id { get; set; }
    public int PersonId { get; set; }
    public string What { get; set; } = "";
    public DateTime Declared { get; set; }
    public string? Managed { get; set; }
    public DateTime? CeasedOn { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
