namespace EvtaRel.UI.Profile;

/// <summary>
/// One row of the Documents tab. Mirrors the columns of the Documents report plus the linkage needed to
/// navigate from a row to the document and to know whether deleting it is allowed:
/// <list type="bullet">
///   <item><description><see cref="Id"/> is GraphPeriod.PrimaryId; it is also the document's FileKey used by the attachment service.</description></item>
///   <item><description><see cref="ClaimCount"/> &gt; 0 means the period is already on a claim submission - deletion must be blocked.</description></item>
///   <item><description><see cref="InvoicedLineCount"/> &gt; 0 means invoice lines point at this period - deletion must be blocked.</description></item>
///   <item><description><see cref="FileCount"/> &gt; 0 means supporting files are attached.</description></item>
/// </list>
/// </summary>
/// <param name="Id">GraphPeriod.PrimaryId - the document row's id and its FileKey.</param>
/// <param name="Document">DocumentTypeName + ServiceReference as page 1 line 1 shows it.</param>
/// <param name="DocumentTypeSub">Page 1 line 2 - the direction plus the short-form dataset name, muted.</param>
/// <param name="Notes">The period's free-text notes (neutral, may be empty).</param>
/// <param name="Period">Page 2 line 1 - the dated span.</param>
/// <param name="PeriodSub">Page 2 line 2 - "From" / "Until" / "Valid" - muted.</param>
/// <param name="PeriodSort">Start date as yyyyMMdd; 0 when unset so undated rows sort first.</param>
/// <param name="Received">Page 3 line 1 - "Received" / "Activity date" / "Requested" / "Response date".</param>
/// <param name="ReceivedSort">Received date as yyyyMMdd; 0 when unset.</param>
/// <param name="Allocation">Page 3 line 2 - the allocated amount (the widest sortable column).</param>
/// <param name="AllocationSub">AllocationSum &lt; AllocationMax, "A of M remaining"; empty when not allocated.</param>
/// <param name="AllocationSort">AllocationMax; 0 when none, so unallocated rows sort first.</param>
/// <param name="Hours">Page 3 line 3 - AllocationHours; empty when unset.</param>
/// <param name="HoursSort">AllocationHours; 0 when unset.</param>
/// <param name="Band">Page 4 line 1 - the percentage band assigned to the period, or empty when none.</param>
/// <param name="BandSort">BandId; 0 when unset.</param>
/// <param name="BandSub">Hours of the assigned band at the document's rate, e.g. "2.00 hours", muted. Empty when no band is assigned.</param>
/// <param name="Coordination">Page 4 line 2 - "Leave" / "Maternity leave" / "Carers leave" for a care document, blank otherwise.</param>
/// <param name="Status">Page 4 line 3 - Pending / Active / Completed / Hanging / Inactive / Exit.</param>
/// <param name="ToneKey">Neutral status key; key only - the .razor owns the CSS class production.</param>
/// <param name="Hanging">Short hanging detail (e.g. "No validity") shown muted under the status, or empty when not hanging.</param>
/// <param name="IsExit">A document whose most recent required period is in the past.</param>
/// <param name="ClaimCount">Submissions the period is already on; &gt; 0 blocks deletion.</param>
/// <param name="InvoicedLineCount">Invoice lines keyed to the period; &gt; 0 blocks deletion.</param>
/// <param name="FileCount">Supporting files attached to the period (GraphPeriod.PrimaryId as the file key).</param>
public sealed record ServiceDocumentRow(
    int Id,
    string Document,
    string? DocumentTypeSub,
    string? Notes,
    string Period,
    string? PeriodSub,
    int PeriodSort,
    string Received,
    int ReceivedSort,
    string Allocation,
    string? AllocationSub,
    decimal AllocationSort,
    string? Hours,
    decimal HoursSort,
    string? Band,
    int BandSort,
    string? Coordination,
    string Status,
    string ToneKey,
    string? Hanging,
    bool IsExit,
    int ClaimCount,
    int InvoicedLineCount,
    int FileCount = 0,
    string? BandSub = null)
{
    /// <summary>True when at least one supporting file is attached to this period.</summary>
    public bool HasFiles => FileCount > 0;

    /// <summary>True when the period carries no claim and no invoiced line - the only rows the Delete action may target.</summary>
    public bool IsDeletable => ClaimCount == 0 && InvoicedLineCount == 0;
}
