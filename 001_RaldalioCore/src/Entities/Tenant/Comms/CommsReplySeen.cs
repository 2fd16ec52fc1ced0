namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// How many of a sending's replies one user had seen, and when they last looked, so replies
/// that arrived since then can be shown as new to them.
/// </summary>
public class CommsReplySeen
{
    /// <summary>Which sending the replies belong to.</summary>
    public int SendId { get; set; }

    /// <summary>Which user has seen them.</summary>
    public int UserId { get; set; }

    /// <summary>How many replies to that sending there were when the user last looked.</summary>
    public int Seen { get; set; }

    /// <summary>When the user last looked.</summary>
    public DateTime SeenAt { get; set; }
}
