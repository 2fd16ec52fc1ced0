namespace Raldalio.Core.Interfaces;

/// <summary>
/// The shape a reference-data row is edited as on an Administration maintenance
/// screen: a name and an archive tick.
/// Widening <see cref="IReferenceData"/> would have widened every reference-data
/// type in the system, so the archivable shape is its own interface.
/// </summary>
public interface IArchivableReferenceData : IReferenceData
{
    /// <summary>
    /// False once the row has been archived — no longer offered for new rows, but
    /// already-chosen rows keep their value.
    /// </summary>
    bool IsActive { get; set; }
}
