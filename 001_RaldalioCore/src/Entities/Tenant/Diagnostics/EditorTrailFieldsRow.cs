using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>
/// Per-field counts within one batch; rows link to the batch only by BatchId.
/// </summary>
public class EditorTrailFieldsRow
{
    public long Id { get; set; }

    public string BatchId { get; set; } = "";

    /// <summary>The latest interval a sitting of the batch ran in.</summary>
    public DateTime ToUtc { get; set; }

    public string Flow { get; set; } = "";

    /// <summary>The page-local key of the field; never an id, never a value.</summary>
    public string FieldKey { get; set; } = "";

    public int Seen { get; set; }

    /// <summary>Summed page positions of the times they were seen (mean = OrderSum / max(Seen, 1)).</summary>
    public long OrderSum { get; set; }

    public int Visits { get; set; }

    public int ReturnVisits { get; set; }

    public int SavedSeen { get; set; }

    /// <summary>
    /// LeftBlank counts fields seen but left blank.
    /// </summary>
    public int LeftBlank { get; set; }

    public long TimeMs { get; set; }
}
