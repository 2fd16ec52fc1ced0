using System;

namespace Raldalio.Core.Entities.Tenant.Notes;

/// <summary>
/// A client-specific override into a note thread, independent of
/// <see cref="CareMapThreadRow"/>'s design-central set. One-way (CareMap's
/// thread membership never changes because of a pin). The whole row (the
/// pin plus note) is deleted when a note is removed via the existing Remove
/// option — voluntary, no sweep.
/// </summary>
public class NotePin
{
    /// <summary>
    /// With ClientId it names one pin; a note may be pinned to several clients.
    /// </summary>
    public int NoteId { get; set; }
    /// <summary>
    /// The client the note is pinned for.
    /// </summary>
    public int ClientId { get; set; }
    /// <summary>
    /// Who pinned it.
    /// </summary>
    public int PinnedBy { get; set; }
    /// <summary>
    /// When it was pinned.
    /// </summary>
    public DateTime PinnedAt { get; set; }
}
