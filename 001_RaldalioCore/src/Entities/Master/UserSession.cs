using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Master;

/// <summary>One sitting of a user account: when it was last active, and when and how it ended.</summary>
public class UserSession
{
    public Guid Id { get; set; }
    public Guid UserAccountId { get; set; }
    public Guid TenantId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime LastActivityTime { get; set; }
    public DateTime? EndTime { get; set; }
    public SessionType SessionType { get; set; }
}
