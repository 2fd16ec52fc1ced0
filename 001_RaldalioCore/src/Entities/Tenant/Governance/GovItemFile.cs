/*
 * Links a meeting item to a file by their ids.
 */
namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovItemFile
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public int FileId { get; set; }
}
