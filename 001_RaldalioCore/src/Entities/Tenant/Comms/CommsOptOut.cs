using Raldalio.Core.Comms;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// A person's choice not to be sent anything more at one contact address on one channel,
/// recorded and checked locally.
/// </summary>
public class CommsOptOut
{
    /// <summary>
    /// Store key; there is one opt-out for each person, contact and channel.
    /// </summary>
    public int Id { get; set; }

    /// <summary>The person who opted out.</summary>
    public int PersonId { get; set; }

    /// <summary>Which of the person's contact records the opt-out applies to.</summary>
    public int ContactId { get; set; }

    /// <summary>
    /// The channel opted out of; the same contact can still be sent to on another channel.
    /// </summary>
    public CommsChannel Channel { get; set; }

    /// <summary>Why, where a reason was given - kept as-is.</summary>
    public string? Note { get; set; }

    /// <summary>When the opt-out was recorded.</summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>Who recorded it.</summary>
    public int? CreatedBy { get; set; }
}
