namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// One person authorised at the control screen: the host's
/// own identity, not a privilege level — a runner has the same launch/start/
/// control rights as the host, and the Lobby roster marks who is authorised.
/// </summary>
public class MeetingRunner
{
    /// <summary>
    /// The grant's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The meeting the runner may control.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>
    /// The user given control.
    /// </summary>
    public int UserId { get; set; }
}
