using System;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One recipient of an announcement, from the team
/// membership would produce at send time — kept per person so leaving a
/// team can be reflected without touching the broadcast row itself.
/// ConfirmedAt is the confirm-read receipt: null
/// until the recipient ticks the checkbox, stamped at the moment of
/// confirming, and the overdue list is exactly the recipients with
/// this still null once the appointed time has passed.
/// </summary>
public class CommsBroadcastRecipient
{
    public int Id { get; set; }
    public int BroadcastId { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// Null until the recipient confirms; a recipient still null after the appointed time is
    /// overdue.
    /// </summary>
    public DateTime? ConfirmedAt { get; set; }
}
