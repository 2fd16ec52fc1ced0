using Raldalio.Core.Comms;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// One sending of a letter - created the moment it is sent, so that there is a record of it. Each
/// person it went to has their own <see cref="CommsMessage"/>.
///
/// <para>
/// What was sent is saved whole rather than pointing at the letter itself: the letter may be
/// changed or deleted afterwards, and what was sent must still be said exactly.
/// </para>
/// </summary>
public class CommsSend
{
    /// <summary>
    /// Store key; each recipient's message points at its send through SendId.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Which letter this was, kept whether or not the letter is still there.</summary>
    public int LetterId { get; set; }

    /// <summary>What the letter was called when it was sent, which is not necessarily what it is called now.</summary>
    public string LetterName { get; set; } = "";

    /// <summary>Which channel it went out on.</summary>
    public CommsChannel Channel { get; set; }

    /// <summary>What it was about, exactly as it went out.</summary>
    public string? Subject { get; set; }

    /// <summary>The letter as it was sent.</summary>
    public string Body { get; set; } = "";

    /// <summary>
    /// Whether it went out with the letterhead, as it stood at the moment it was sent.
    /// </summary>
    public bool Letterhead { get; set; }

    /// <summary>
    /// Whether the signature went out, as it stood at the moment of sending.
    /// </summary>
    public bool Signature { get; set; }

    /// <summary>
    /// Which files were attached to it (one id each, joined with commas); null when there were none.
    /// </summary>
    public string? AttachmentIds { get; set; }

    /// <summary>Who sent it.</summary>
    public int SentBy { get; set; }

    /// <summary>
    /// When the send was made; SendAt is the later time it is arranged to go.
    /// </summary>
    public DateTime SentAt { get; set; }

    /// <summary>How many recipients it was sent to.</summary>
    public int Recipients { get; set; }

    /// <summary>When it is to go, for a letter arranged ahead rather than sent now; null for one sent
    /// straight away.</summary>
    public DateTime? SendAt { get; set; }

    /// <summary>When the sending of it was stopped.</summary>
    public DateTime? StoppedAt { get; set; }
    /// <summary>
    /// The person who stopped the send, recorded alongside StoppedAt.
    /// </summary>
    public int? StoppedBy { get; set; }

    /// <summary>Whether it was sent through Outlook.</summary>
    public bool ThroughOutlook { get; set; }
}
