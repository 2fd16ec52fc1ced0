/*
 * Holds the rows, the per-row file bytes and the result of one bulk import; Clear resets all
 * three.
 */
using System.Collections.Generic;

using Raldalio.Client.Import;

namespace EvtaRel.UI.People;

public sealed class BulkImportSession
{
    public List<BulkImportRow> Rows { get; set; } = new List<BulkImportRow>();

    /// <summary>
    /// Keyed by reference, so two rows with equal contents keep separate files.
    /// </summary>
    public Dictionary<BulkImportRow, byte[]> Files { get; } = new Dictionary<BulkImportRow, byte[]>((IEqualityComparer<BulkImportRow>)ReferenceEqualityComparer.Instance);


    public BulkImportResult Result { get; set; }

    public void Clear()
    {
        Rows = new List<BulkImportRow>();
        Files.Clear();
        Result = null;
    }
}
