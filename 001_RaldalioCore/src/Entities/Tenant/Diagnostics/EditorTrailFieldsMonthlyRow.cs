/*
 * One month's per-field totals for an app's flow, keyed by Month, App, Flow and FieldKey.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

public class EditorTrailFieldsMonthlyRow
{
    public DateTime Month { get; set; }

    public string App { get; set; } = "";

    public string Flow { get; set; } = "";

    public string FieldKey { get; set; } = "";

    public int Seen { get; set; }

    /// <summary>
    /// The mean page position is OrderSum / max(Seen, 1), so Seen 4 with OrderSum 10 gives 2.5.
    /// </summary>
    public long OrderSum { get; set; }

    public int Visits { get; set; }

    public int ReturnVisits { get; set; }

    public int SavedSeen { get; set; }

    public int LeftBlank { get; set; }

    public long TimeMs { get; set; }
}
