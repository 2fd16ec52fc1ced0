/*
 * A finance measure with its setting, optional Monitor text, the item id that set it, a sort
 * order, and creation and modification stamps.
 */
namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovFinance
{
    public int Id { get; set; }
    public string Measure { get; set; } = "";
    public string Setting { get; set; } = "";
    public string? Monitor { get; set; }
    public int SetByItemId { get; set; }
    public int SortOrder { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
