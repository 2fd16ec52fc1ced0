using Raldalio.Core.Comms;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One message of a sending - what was sent to one person, and what became of it.
/// </summary>
public class CommsMessage
{
    /// <summary>
    /// Store key; replies and cleared failures point at a message by this number.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The send this message is one recipient of.
    /// </summary>
    public int SendId { get; set; }

    /// <summary>What kind of recipient <see cref="PersonId"/> refers to.</summary>
    public CommsRecipientKind RecipientKind { get; set; }

    /// <summary>Which person this message went to.</summary>
    public int PersonId { get; set; }

    /// <summary>Which of the person's contact records the address or number came from, where it came from one.</summary>
    public int? ContactId { get; set; }

    /// <summary>What that contact was to the person at the time of sending, kept rather than read back off the contact record.</summary>
    public string? Relationship { get; set; }

    /// <summary>The address or number this message was sent to, exactly the way it went.</summary>
    public string? ToAddress { get; set; }

    /// <summary>The recipient's name, as it was at the time of sending.</summary>
    public string Name { get; set; } = "";

    /// <summary>Whatever subject was written; null where there is none.</summary>
    public string? Subject { get; set; }

    /// <summary>The text, as it was filled in for this person.</summary>
    public string? Body { get; set; }

    /// <summary>Where the message stands.</summary>
    public CommsMessageStatus Status { get; set; }
    /// <summary>
    /// When Status last changed.
    /// </summary>
    public DateTime StatusAt { get; set; }

    /// <summary>A note on the latest status, such as why it failed.</summary>
    public string? StatusNote { get; set; }
    /// <summary>
    /// The sending service's own id for this message, used to match delivery updates and replies;
    /// null before it has been handed over.
    /// </summary>
    public string? ProviderId { get; set; }

    /// <summary>The rendered HTML of an email, kept beside <see cref="Body"/>; null for a text.</summary>
    public string? Html { get; set; }

    /// <summary>How many times sending this message has been tried.</summary>
    public int Attempts { get; set; }

    /// <summary>When to try it next, once <see cref="Status"/> is Failed.</summary>
    public DateTime? NextTryAt { get; set; }
}
