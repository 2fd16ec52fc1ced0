using System;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One announcement. To everyone, or to the teams
/// listed in its CommsBroadcastTeam rows — the teams are just how the
/// audience is entered; each recipient gets their own
/// CommsBroadcastRecipient row, so a person who later leaves a team can
/// be removed individually. The audience is frozen at send time.
/// ConfirmRead turns on Must-read mode. The shape is the same as
/// Broadcasts' own Broadcasts table, which Comms reuses rather than
/// duplicating for now.
/// </summary>
public class CommsBroadcast
{
    /// <summary>
    /// The row stays after withdrawal; WithdrawnAt and WithdrawnBy mark it instead of a delete.
    /// </summary>
    public int Id { get; set; }
    /// <summary>The sender — a user, as Broadcasts had it.</summary>
    public int SentBy { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    /// <summary>True = everyone; false = the teams in CommsBroadcastTeam.</summary>
    public bool ToEveryone { get; set; }
    /// <summary>
    /// FromDate and UntilDate bound when the announcement shows; nothing here checks that FromDate
    /// comes first.
    /// </summary>
    public DateTime FromDate { get; set; }
    public DateTime UntilDate { get; set; }
    /// <summary>
    /// Must-read: each recipient must tick, then wait for the
    /// close down, before pressing Finished.
    /// </summary>
    public bool ConfirmRead { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Set = withdrawn by its sender. The announcement stays on
    /// record; withdrawn is not deleted.
    /// </summary>
    public DateTime? WithdrawnAt { get; set; }
    /// <summary>
    /// Set together with WithdrawnAt; both stay null while the announcement stands.
    /// </summary>
    public int? WithdrawnBy { get; set; }

    /// <summary>
    /// The group the audience was chosen from (a group, a team or
    /// a filter; here a group). Optional, because an announcement's
    /// audience is FROZEN at send time: the
    /// group may change or vanish afterwards and the record must not
    /// follow it. The group's name is copied in too, for the same
    /// reason — a deleted group must not make old announcements go
    /// blank.
    /// </summary>
    public int? GroupId { get; set; }
    /// <summary>
    /// Copied at send time so the record still reads after the group is renamed or deleted; GroupId
    /// alone could point at nothing.
    /// </summary>
    public string? GroupName { get; set; }
}
