namespace Raldalio.Core.Payroll;

/// <summary>
/// Why a pay run's staff list was opened from the roster (precedent
/// FinancialControlDataObject.ts_PayChangeReason, lines 6315-6322).
/// The caller decides the reason in the same priority order and offers the date
/// control only when it needs one (frmPayRuns/P7182-P7183).
/// </summary>
public enum PayChangeReason
{
    /// <summary>Chosen when nobody in this run's window had any shifts before it — the first fortnight the organisation runs.</summary>
    Starter,

    /// <summary>Prior shifts existed but not within the window this run covers — the run starts the moment its first fortnight does.</summary>
    StartedLastFortnight,

    /// <summary>Shifts are still appearing after the run's end date — caught after they were paid.</summary>
    Leaver,

    /// <summary>The leaver had gone but appeared again later.</summary>
    LeftLastFortnight,

    /// <summary>Paid holidays worked — on a run that is not the last one the organisation makes, because the last one is where a legacy holiday pays its premium (FinancialControlDataObject.vb:7280-7281).</summary>
    HolidaysWorked,

    /// <summary>Payslip-only lines — cash-ins, passed down from the within-a-year run.</summary>
    CashOut,

    /// <summary>Leave passed down from the within-a-year run.</summary>
    Leave,

    /// <summary>Unpaid leave passed down from the within-a-year run (for the record, not the wages).</summary>
    UnpaidLeave,
}
