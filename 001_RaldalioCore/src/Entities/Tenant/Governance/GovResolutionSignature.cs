/*
 * Records that a person signed a resolution, and the date they signed it.
 */
namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovResolutionSignature
{
    public int Id { get; set; }
    public int ResolutionId { get; set; }
    public int PersonId { get; set; }
    public DateTime SignedOn { get; set; }
}
