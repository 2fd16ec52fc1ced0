namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One reply that came back to a sent message, by text or WhatsApp.
/// </summary>
public class CommsReply
{
    /// <summary>
    /// Store key; a second arrival with the same ProviderReplyId is not stored again.
    /// </summary>
    public int Id { get; set; }

    /// <summary>The <see cref="CommsMessage"/> this reply answers.</summary>
    public int MessageId { get; set; }

    /// <summary>The provider's own identifier for it - what stops the same reply being kept twice.</summary>
    public string ProviderReplyId { get; set; } = "";

    /// <summary>The number the reply came from, as the sending service passed it.</summary>
    public string? FromNumber { get; set; }

    /// <summary>What they sent back, exactly.</summary>
    public string Content { get; set; } = "";

    /// <summary>When it was received.</summary>
    public DateTime ReceivedAt { get; set; }
}
