/*
 * Names a data-set epoch by string id, with its creation time and reason.
 */
namespace Raldalio.Core.Entities.Tenant.Replay;

public class DataSetEpoch
{
    public string EpochId { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public string Reason { get; set; }
}
