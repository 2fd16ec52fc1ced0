namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// Marks one undeliverable message as cleared from the list of failures, and who cleared it.
/// </summary>
public class CommsUndeliverableCleared
{
    /// <summary>The <see cref="CommsMessage"/> that was cleared.</summary>
    public int MessageId { get; set; }

    /// <summary>
    /// When the message was cleared from the failures list, and by whom; the message itself is
    /// kept.
    /// </summary>
    public DateTime ClearedAt { get; set; }
    public int ClearedBy { get; set; }
}
