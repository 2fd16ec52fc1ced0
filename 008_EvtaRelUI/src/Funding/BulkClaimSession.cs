using Raldalio.Client.Import;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The staged bulk claim: the rows the file held, and the attachments that came with them.
///
/// The file bytes sit beside the rows rather than on them: see <see cref="Files"/>.
/// </summary>
public sealed class BulkClaimSession
{
    /// <summary>
    /// Replaced by Clear rather than emptied, so a list handed out earlier keeps its rows.
    /// </summary>
    private List<BulkClaimRow> _rows = [];

    /// <summary>
    /// Every line the file held.
    /// </summary>
    public List<BulkClaimRow> Rows
    {
        get => _rows;
        set => _rows = value;
    }

    /// <summary>
    /// The attachment bytes, keyed by the row the file came in on, compared by reference.
    /// </summary>
    public Dictionary<BulkClaimRow, byte[]> Files { get; } = new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// Sets the claim down entirely: the rows and their attachments.
    /// </summary>
    public void Clear()
    {
        Rows = [];
        Files.Clear();
    }
}
