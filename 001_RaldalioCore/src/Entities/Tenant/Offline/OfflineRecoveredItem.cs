using System;

namespace Raldalio.Core.Entities.Tenant.Offline;

/// <summary>
/// A message a device could not send where it stood, carried back up:
/// stored whole, never read as a reason to keep holding
/// anything, and its Send answered only after Sharp Data holds every byte —
/// so the caller's first phase waits for the answer before it discards.
/// </summary>
public class OfflineRecoveredItem
{
    /// <summary>
    /// A Guid key, so a device can make the id before the item is stored.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// The device that carried the item back.
    /// </summary>
    public Guid DeviceId { get; set; }

    /// <summary>
    /// Who wrote the message.
    /// </summary>
    public int AuthorId { get; set; }

    /// <summary>
    /// A person's own record: a surviving entry of this kind
    /// disconnects the device regardless of what it is written about —
    /// checked without reading <see cref="SealedTyped"/>, since access to a
    /// person is allowed to become private while a copy of them survives.
    /// </summary>
    public string Kind { get; set; } = string.Empty;

    /// <summary>Null where the entry is open rather than about one person.</summary>
    public int? SubjectId { get; set; }

    /// <summary>The text as written: what was being worked on or held.</summary>
    public string SealedContext { get; set; }

    /// <summary>
    /// The record the text was written on: opaque type:id,
    /// decrypted only on the tenant's deciding screen, never on a line with
    /// a name. Null where the text is not about one record.
    /// </summary>
    public string SealedTyped { get; set; } = string.Empty;

    /// <summary>The typewriter restatement where the author had no current grant for the record.</summary>
    public string WrapsB { get; set; } = string.Empty;

    /// <summary>
    /// When the item reached the server.
    /// </summary>
    public DateTime ReceivedAt { get; set; }

    /// <summary>Null until an administrator opens it.</summary>
    public int? ReadByUserId { get; set; }

    /// <summary>
    /// Set together with ReadByUserId.
    /// </summary>
    public DateTime? ReadAt { get; set; }

    /// <summary>The money's at-most-once decision on the wire, the same
    /// vocabulary as upload entries (<see cref="OfflineOutcomes"/>).</summary>
    public string Outcome { get; set; }

    /// <summary>
    /// Null until an outcome is recorded; set together with Outcome.
    /// </summary>
    public DateTime? OutcomeAt { get; set; }
}
