using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The lines behind step 3 of the pay run: every shift and visit in the pay
/// period, valued from the rates and with the overtime rules applied.
/// </summary>
public interface IPayRunService
{
    /// <summary>The pay period the screen opens on: the one selected when the
    /// anchor falls inside it, the most recent one before it when an anchor is
    /// supplied but falls between periods, otherwise the one the date is in.
    /// Carries every Pay Rule's Pay Date for the list.</summary>
    Task<PayRunPeriodDto> GetPeriodAsync(DateTime? start);

    /// <summary>The grouped lines with their overtime breakdown. Written nowhere. Read-only:
    /// no run row is written until the user commits the run in Approved.</summary>
    Task<PayRunLinesDto> GenerateAsync(DateTime start, DateTime end);

    /// <summary>The preview: each selected staff member's
    /// visits, ticked off against the shifts they had over the visits'
    /// own span. Read-only like <see cref="GenerateAsync"/>.</summary>
    Task<ApptTimesheetsDto> TimesheetsAsync(DateTime start, DateTime end, int skip, int? take);

    /// <summary>
    /// Staff who joined during the pay period.
    /// </summary>
    Task<List<PayRunNewStaffDto>> NewStaffAsync(DateTime start, DateTime end, bool seesBank);

    Task<List<PayrollDetailChangeDto>> DetailChangesAsync(DateTime? since, bool seesBank, bool seesHr);

    /// <summary>Marks one entered on the external system, or back off.</summary>
    Task<bool> SetDetailChangeEnteredAsync(int id, bool entered);

    /// <summary>
    /// The pay file as the committed run filed it, and the name it was given.
    /// Nothing the approve gets
    /// blocked on stops or changes this: it restates what <see cref="MakeFileAsync"/>
    /// filed, so reading it never filed a second run.
    /// </summary>
    Task<(byte[] Bytes, string Filename)> FileAsync(DateTime start, DateTime end);

    /// <summary>
    /// Builds the pay file for the selected period and files it between the person
    /// and the system. Refuses while a leave wanting a fix has not reached the
    /// file, unless <paramref name="overrideRules"/> is the RULESOVERRIDE the
    /// confirmation sends.
    /// </summary>
    Task<(byte[] Bytes, string Filename)> MakeFileAsync(DateTime start, DateTime end, bool overrideRules);

    /// <summary>
    /// The runs already filed: the lost-file list, one per run,
    /// whichever of store and filing path still has its file, newest first.
    /// </summary>
    Task<IReadOnlyList<PayRunRecordDto>> GetRunsAsync();

    /// <summary>
    /// A run's file -- the database first, the filing path where the database
    /// has none of it -- and what it was named. Null for a run with neither.
    /// </summary>
    Task<(byte[] Bytes, string Filename)?> GetRunFileAsync(int id);
    /// <summary>
    /// Reads the lines of a run already filed, by its id. GenerateAsync is the one that works from
    /// a date range and writes nothing.
    /// </summary>
    Task<PayRunLinesDto> GetRunLinesAsync(int id);
    /// <summary>
    /// Expenses are paid through a request object, and a result comes back rather than an
    /// exception, so the caller has to read the result to know what happened.
    /// </summary>
    Task<PayRunPayExpensesResult> PayExpensesAsync(PayRunPayExpensesRequest request);
    /// <summary>
    /// Takes no period or filter, so the list is whatever the service treats as outstanding at the
    /// moment of the call.
    /// </summary>
    Task<List<PayrollExpenseDto>> GetExpenseClaimsAsync();
    Task<List<PayRunCashOutDto>> GetCashOutsAsync();
    /// <summary>
    /// Like the other queue reads here, it takes no arguments.
    /// </summary>
    Task<List<PayRunLeaveInAdvanceDto>> GetLeaveInAdvanceAsync();
    Task<List<PayRunPayQueryDto>> GetPayQueriesAsync();
    /// <summary>
    /// Settling and declining a query each take their own request type but share one result type,
    /// so the caller handles either outcome the same way.
    /// </summary>
    Task<PayRunPayQueryResult> SettlePayQueryAsync(PayRunSettlePayQueryRequest request);
    Task<PayRunPayQueryResult> DeclinePayQueryAsync(PayRunDeclinePayQueryRequest request);
    Task<PayRunPayCashOutsResult> PayCashOutsAsync(PayRunPayCashOutsRequest request);
    /// <summary>
    /// Returns the lock date as stored, which may not be the date that was sent in. Callers should
    /// show the returned value.
    /// </summary>
    Task<DateTime> SetPayrollLockDateAsync(DateTime date);
    /// <summary>
    /// Works on one run by id. CloseCheckAsync answers the same question without writing anything,
    /// so it can be asked first.
    /// </summary>
    Task<PayRunCloseResult> CloseRunAsync(int runId);
    /// <summary>
    /// Whether a run will go through with what it says
    /// now, before anyone says what it became.
    ///
    /// Read-only and idempotent: it writes nothing and answers the same from
    /// the same database state on every call, which is what lets the page ask
    /// it on open and the answer survive a refresh.
    /// </summary>
    Task<PayRunCloseCheckDto> CloseCheckAsync(int runId);
    /// <summary>
    /// This is the run-level entry point for keying late lines. IPayRunAppointments.KeyLateAsync is
    /// the record-level write, and there a retry has to carry the same key.
    /// </summary>
    Task<PayRunKeyLateResult> KeyLateAsync(PayRunKeyLateRequest request);

    /// <summary>The rate cards the support worker
    /// paid from, fund by fund as well as general ones.</summary>
    Task<List<PayRateRowDto>> PayRatesAsync();
    /// <summary>
    /// Imports rate cards in bulk from a request object. SetPayRateAsync is the single-card path,
    /// and its backdating rules are set out on that method.
    /// </summary>
    Task<PayRatesImportDto> ImportPayRatesAsync(PayRatesImportRequest request);

    /// <summary>Also backdates the shifts a rate must already have been readable
    /// against: a new card stands from when it says, not from when it
    /// was keyed, so nothing changes underneath a run already paid and filed.
    /// <c>BackdateDays</c> is the champion's reason overriding
    /// the client default; <c>Warning</c> asks for it before the looking-up
    /// starts; <c>HolidayRatesWrong</c>, set by hand, lets the save pass over
    /// the public-holiday rates the default fills in.</summary>
    Task<PayRateSetResult> SetPayRateAsync(PayRateSetRequest request);
}
