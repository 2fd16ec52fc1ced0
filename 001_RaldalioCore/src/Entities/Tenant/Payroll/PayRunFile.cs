namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// The exact CSV a run produced, split out of the header row: a download
/// endpoint reads this alone instead of materialising every Selected line of
/// the period just to rewrite it. Row existence says the entry exists — there
/// is no "ready" flag, matching OutlookCalendarDirectory.
/// </summary>
public class PayRunFile
{
    /// <summary>
    /// Doubles as the key: at most one file per run.
    /// </summary>
    public int RunId { get; set; }

    /// <summary>
    /// Defaults to an empty array, so a new row never holds null bytes.
    /// </summary>
    public byte[] Bytes { get; set; } = System.Array.Empty<byte>();
}
