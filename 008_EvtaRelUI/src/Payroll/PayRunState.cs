namespace EvtaRel.UI.Payroll;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Payroll;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;

/// <summary>
/// Holds a pay run's screen state: the fortnight, its lines, the pay file and the close.
/// </summary>
public sealed partial class PayRunState
{
    public const string LatePaySauceKey = "late";

    public const string ReplacedWords =
        "A later file replaced this one. Open the pay run again and close it from its current file.";

    public const string ServiceRuleCode = "SERVICE_RULE";

    public const string PayCodesCode = "PAY_CODES";

    public PayRunPeriodDto? Period { get; private set; }

    public string? PeriodError { get; private set; }

    public bool LoadingPeriod { get; private set; }

    public PayRunLinesDto? Lines { get; private set; }

    public string? LinesError { get; private set; }

    public bool Generating { get; private set; }

    public string? FileName { get; private set; }

    public DateTime? FileMadeAt { get; private set; }

    /// <summary>A file was made in this session.</summary>
    public bool FileMade => FileMadeAt is not null;

    public int FileLineCount { get; private set; }

    public bool MakingFile { get; private set; }

    public string? FileError { get; private set; }

    /// <summary>Why the file was not made. Named, so it can be fixed.</summary>
    public string? FileHeldBack { get; private set; }

    /// <summary>The expense claims written as pay.</summary>
    public PayRunPayExpensesResult? Paid { get; private set; }

    /// <summary>Approved leave cash-outs.</summary>
    public IReadOnlyList<PayRunCashOutDto>? CashOuts { get; private set; }

    public string? CashOutsError { get; private set; }

    /// <summary>When the run's file was made, if it was.</summary>
    private DateTime? FileMadeTime => Period?.FileMade?.MadeAt ?? (FileMade ? FileMadeAt : null);

    /// <summary>The cash-outs approved in time to be paid on this run.</summary>
    public IReadOnlyList<PayRunCashOutDto>? CashOutsOnRun
        => CashOuts?.Where(c => !LeaveCashOutRules.AfterTheFile(c.ApprovedAt, FileMadeTime))
                   .ToList();

    /// <summary>How many approved cash-outs will be paid on a later run.</summary>
    public int CashOutsForNextRun => (CashOuts?.Count ?? 0) - (CashOutsOnRun?.Count ?? 0);

    /// <summary>
    /// Leave balances of the run's leavers, keyed by staff id,
    /// with a null balance where they could not be read.
    /// </summary>
    public IReadOnlyDictionary<int, LeaveBalanceStaffDto?>? LeaverBalances { get; private set; }

    private string? _leaverBalancesFor;

    public async Task LoadLeaverBalancesAsync(IRaldalioApiClient api, bool again = false)
    {
        if (Lines is not { } lines) return;

        var people = lines.Leavers.Select(l => l.StaffId).Distinct().ToList();
        var key = string.Join(",", people);

        // The key is the comma-joined list of distinct leaver ids, in the order the lines give
        // them. The same leavers in the same order skip the reload unless again is true. For staff
        // 12 and 40 the key is "12,40".
        if (key == _leaverBalancesFor && !again) return;

        // The key is stored before the reads finish, so a second call for the same leavers returns
        // early rather than starting a duplicate load.
        _leaverBalancesFor = key;

        var found = new Dictionary<int, LeaveBalanceStaffDto?>();

        foreach (var person in people)
        {
            try
            {
                // Balances are read one person at a time, in order. Ten leavers means ten calls
                // made one after another.
                found[person] = await api.GetLeaveBalancesForAsync(person);
            }
            catch
            {
                // Without it the page shows blanks where numbers would go.
                found[person] = null;
            }
        }

        LeaverBalances = found;
    }

    /// <summary>The leave cash-outs paid on this run.</summary>
    public PayRunPayCashOutsResult? PaidCashOuts { get; private set; }

    public IReadOnlyList<PayRunRecordDto>? Runs { get; private set; }

    public string? RunsError { get; private set; }

    /// <summary>Which run is coming down to the PC right now.</summary>
    public int? Downloading { get; private set; }

    /// <summary>Why a download failed, without losing the list.</summary>
    public string? DownloadError { get; private set; }

    public DateTime? LockMovedTo { get; private set; }

    public int? LateCarried { get; private set; }

    /// <summary>Shifts approved late, oldest first.</summary>
    public IReadOnlyList<PayRunProblemDto> LateShifts
        => Period?.Problems.Where(p => p.Check == "approved-late").OrderBy(p => p.Start).ToList()
           ?? new List<PayRunProblemDto>();

    public bool Closing { get; private set; }

    public string? CloseError { get; private set; }

    public IReadOnlyList<LeaveRow>? LeaveRows { get; private set; }

    public DateTime? LeaveCalculatedAt { get; private set; }

    public string? LeaveError { get; private set; }

    /// <summary>The calculated rows kept for processing.</summary>
    public HashSet<object> LeaveKept { get; private set; } = new();

    public bool LeaveBusy { get; private set; }

    public DateTime? LeaveFixedAt { get; private set; }

    public int LeaveFixChanged { get; private set; }

    /// <summary>Accrued leave chosen to be used, with its note, by leave balance id.</summary>
    private readonly Dictionary<int, string> _useAccrued = new();

    public IReadOnlyDictionary<int, string> UseAccrued => _useAccrued;

    public async Task SetUseAccruedAsync(IRaldalioApiClient api, int leaveBalanceId,
                                         string? note)
    {
        // A null note removes the choice. Any other note, even an empty one, keeps it trimmed.
        if (note is null) _useAccrued.Remove(leaveBalanceId);
        else _useAccrued[leaveBalanceId] = note.Trim();

        await CalculateLeaveAsync(api);
    }

    public IReadOnlyList<PayRunLeaveFixDto>? LeaveFixes { get; private set; }

    /// <summary>
    /// The server's list of fixes decides when it has loaded: any fix not undone counts as fixed.
    /// Before it loads, the local stamps decide, and an undo at or before the fix time leaves it
    /// fixed.
    /// </summary>
    public bool LeaveFixed => LeaveFixes is null
        ? LeaveFixedAt is { } fixedAt && !(LeaveUndoneAt > fixedAt)
        : LeaveFixes.Any(f => f.UndoneAt is null);

    public DateTime? LeaveUndoneAt { get; private set; }

    /// <summary>When leave was last fixed or undone, whichever came later.</summary>
    private DateTime? LeaveChangedAt
        => LeaveUndoneAt is { } undone && (LeaveFixedAt is null || undone > LeaveFixedAt)
            ? undone
            : LeaveFixedAt;

    /// <summary>When leave was last processed for this run.</summary>
    public DateTime? LeaveProcessedAt => _leaveProcessedAt
        ?? (Period?.LeaveProcessedRows > 0 ? Period.LeaveProcessedAt : null);

    private DateTime? _leaveProcessedAt;

    /// <summary>When the timesheets were last marked as read — null before any.</summary>
    public DateTime? TimesheetsReadAt { get; private set; }

    public void TimesheetsRead() => TimesheetsReadAt = NzClock.Now;

    /// <summary>The tab's snapshot of the shown timesheet — reloads on return.</summary>
    public (ApptCentreDto Centre, ApptTimesheetsDto Sheet)? Timesheet { get; private set; }

    /// <summary>Stashes the snapshot this person is reading.</summary>
    public void KeepTimesheet(ApptCentreDto centre, ApptTimesheetsDto sheet)
        => Timesheet = (centre, sheet);

    /// <summary>Payroll detail changes to be entered.</summary>
    public IReadOnlyList<PayrollDetailChangeDto>? DetailChanges { get; private set; }

    public string? DetailChangesError { get; private set; }

    /// <summary>How many changes are left before the run can close — null not yet looked.</summary>
    public int? DetailsToEnter => DetailChanges?.Count(d => d.EnteredAt is null);

    /// <summary>Whether termination warnings count on this screen.</summary>
    public bool ReadsTerminations { get; set; }

    /// <summary>Pending terminations due by the run's end.</summary>
    public IReadOnlyList<PendingTerminationDto>? Terminations { get; private set; }

    public string? TerminationsError { get; private set; }

    /// <summary>
    /// The oldest a change in pay can date — to cover every change in pay
    /// still open in the book, however old the start.
    /// </summary>
    static DateTime FarBack => NzClock.Today.AddYears(-5);

    /// <summary>Reloads the detail changes and the pending terminations.</summary>
    public async Task LoadPayChangesAsync(IRaldalioApiClient api)
    {
        DetailChangesError = TerminationsError = null;

        await Task.WhenAll(LoadDetailChangesAsync(), LoadTerminationsAsync());

        async Task LoadDetailChangesAsync()
        {
            try
            {
                DetailChanges = await api.GetPayrollDetailChangesAsync(FarBack);
            }
            catch (Exception ex)
            {
                DetailChangesError = ex.ToUserMessage();
            }
        }

        async Task LoadTerminationsAsync()
        {
            if (!ReadsTerminations) return;

            try
            {
                // Before a period loads, every pending termination is kept. After that, only those
                // due by the run's end.
                Terminations = (await api.GetPendingTerminationsAsync())
                    .Where(t => Period is null || PayRunCloseCheck.TerminationDue(t.EffectiveDate, End))
                    .OrderBy(t => t.EffectiveDate)
                    .ToList();
            }
            catch (Exception ex)
            {
                TerminationsError = ex.ToUserMessage();
            }
        }
    }

    /// <summary>Ticks a change, then reloads the list so it leaves the count.</summary>
    public async Task SetDetailEnteredAsync(IRaldalioApiClient api, int id, bool entered)
    {
        DetailChangesError = null;

        try
        {
            await api.SetPayrollDetailChangeEnteredAsync(id, entered);
            var changes = await api.GetPayrollDetailChangesAsync(FarBack);

            // Rows already on screen, and the one just ticked, stay shown.
            var keep = (DetailChanges?.Select(d => d.Id) ?? Array.Empty<int>())
                .Append(id).ToHashSet();

            // Entered rows drop out of a fresh load, but rows already shown stay put, so ticking
            // does not shuffle the list. The row just ticked stays even if it was entered before.
            DetailChanges = changes.Where(d => d.EnteredAt is null || keep.Contains(d.Id)).ToList();
        }
        catch (Exception ex)
        {
            DetailChangesError = ex.ToUserMessage();
        }
    }

    /// <summary>Why the pay changes block the close, if they do.</summary>
    public string? PayChangesRefusal => PayRunCloseCheck.Refusal(DetailsToEnter ?? 0,
        ReadsTerminations ? Terminations?.Count ?? 0 : 0);

    /// <summary>Every step ticked by hand, by key.</summary>
    public IReadOnlySet<string> PaySauceDone => _paySauceDone;
    /// <summary>
    /// Three keys are worked out from live data and cannot be ticked by hand. A hand tick on them
    /// is stored but never read. Every other key uses the hand ticks.
    /// </summary>
    public bool IsPaySauceDone(string key) => key switch
    {
        "details" => DetailsToEnter == 0,
        "terminations" => !ReadsTerminations || Terminations?.Count == 0,
        LatePaySauceKey => LateShifts.All(p => p.Keyed || p.InFile),
        _ => _paySauceDone.Contains(key),
    };

    public void TickPaySauce(string key, bool done)
    {
        if (done) _paySauceDone.Add(key);
        else _paySauceDone.Remove(key);
    }
    private readonly HashSet<string> _paySauceDone = new(StringComparer.Ordinal);

    /// <summary>Row and problem counts of the last new-staff look — the change detector.</summary>
    public (int Total, int WithAGap)? NewStaff { get; private set; }

    /// <summary>Keeps what the look found, for the count beside Look at them.</summary>
    public void NewStaffRead(IReadOnlyList<PayRunNewStaffDto> rows)
        => NewStaff = (rows.Count, rows.Count(r => r.Missing.Count > 0));

    private int _leaveProcessedCount;

    /// <summary>Rows processed on the last pass, or as the period reports them.</summary>
    public int LeaveProcessedCount
        => _leaveProcessedCount > 0 ? _leaveProcessedCount : Period?.LeaveProcessedRows ?? 0;

    public int NotEnoughLeave => LeaveRows?.Count(r => r.Row.NotEnoughLeave) ?? 0;

    /// <summary>Kept rows that do not have enough leave.</summary>
    public IReadOnlyList<LeaveRow> FixTicked
        => LeaveRows?.Where(r => r.Row.NotEnoughLeave && LeaveKept.Contains(r.Index)).ToList()
           ?? new List<LeaveRow>();

    /// <summary>The lines were generated before leave last changed.</summary>
    public bool LinesBeforeFix
        => LeaveChangedAt is { } changed && Lines is { } lines && lines.GeneratedAt < changed;

    /// <summary>The file was made before leave last changed or was processed.</summary>
    public bool FileBeforeFix
    {
        get
        {
            if ((FileMadeAt ?? Period?.FileMade?.MadeAt) is not { } made) return false;

            // A file made before the last fix, undo or processing is out of date. Times that are
            // null are skipped.
            return new[] { LeaveChangedAt, LeaveProcessedAt }
                .Any(at => at is { } when && made < when);
        }
    }

    public bool FileOnRecord => FileMade || Period?.FileMade is not null;

    public bool Generated => Lines is not null;

    /// <summary>The lines on screen are the ones the current file was made from.</summary>
    public bool LinesAreTheFile => Lines?.RunId is { } runId && runId == Period?.FileMade?.Id;

    public DateTime? ClosedAt => _closedAt ?? Period?.FileMade?.ClosedAt;

    private DateTime? _closedAt;

    /// <summary>A close time is known, from this session or from the period.</summary>
    public bool Closed => ClosedAt is not null;

    /// <summary>Why the payroll lock cannot move past this run, if it cannot.</summary>
    public string? CloseRefusal => Period is { } period
        && !(period.PayrollLockDate is { } locked && locked.Date >= period.Fortnight.End.Date)
        ? LockingRules.MoveRefusal(period.Fortnight.End, NzClock.Today, period.PayrollLockDate)
        : null;

    public async Task CalculateLeaveAsync(IRaldalioApiClient api)
    {
        if (Period is null) return;

        LeaveBusy = true;
        LeaveError = null;

        try
        {
            // The accrued leave choices go with every calculation, so changing one recalculates
            // from the server.
            var results = await api.CalculatePayRunLeaveAsync(Start, End,
                _useAccrued.Select(u => new UseAccruedLeave
                {
                    LeaveBalanceId = u.Key, Note = u.Value,
                }).ToList());

            LeaveRows = results.Select((r, i) => new LeaveRow(i, r)).ToList();

            // Every new row starts out kept.
            LeaveKept = LeaveRows.Select(r => (object)r.Index).ToHashSet();

            LeaveCalculatedAt = NzClock.Now;
            await LoadLeaveFixesAsync(api);
        }
        catch (Exception ex)
        {
            LeaveError = ex.ToUserMessage();
        }
        finally
        {
            LeaveBusy = false;
        }
    }

    /// <summary>Keeps only these rows as the work to do.</summary>
    public void KeepLeave(IReadOnlyList<object> keys)
        => LeaveKept = keys.ToHashSet();

    /// <param name="only">The rows ticked — null fixes every row.</param>
    public async Task FixLeaveAsync(IRaldalioApiClient api,
                                    IReadOnlyList<LeaveRow>? only = null)
    {
        if (LeaveRows is null) return;

        LeaveBusy = true;
        LeaveError = null;

        try
        {
            var changed = await api.FixPayRunLeaveAsync(
                (only ?? LeaveRows).Select(r => r.Row).ToList());

            LeaveFixedAt = NzClock.Now;
            LeaveFixChanged = changed.Count;
        }
        catch (Exception ex)
        {
            LeaveError = ex.ToUserMessage();
            // Busy is cleared before returning, so the error shows with the buttons usable again.
            // No recalculation follows a failed fix.
            LeaveBusy = false;
            return;
        }

        LeaveBusy = false;

        // Reload, so the figures show the fix.
        await CalculateLeaveAsync(api);
    }

    public async Task LoadLeaveFixesAsync(IRaldalioApiClient api)
    {
        if (Period is null) return;

        try
        {
            LeaveFixes = await api.GetPayRunLeaveFixesAsync(Start, End);
        }
        catch (Exception)
        { /* Without it, unwinding simply is not offered. */ }
    }

    public async Task UndoLeaveFixAsync(IRaldalioApiClient api, string operationId)
    {
        LeaveBusy = true;
        LeaveError = null;

        try
        {
            await api.UndoPayRunLeaveFixAsync(operationId);
            LeaveUndoneAt = NzClock.Now;
        }
        catch (Exception ex)
        {
            LeaveError = ex.ToUserMessage();
            LeaveBusy = false;
            // The fix list is reloaded after a failed undo so the undo choices match the server.
            await LoadLeaveFixesAsync(api);
            return;
        }

        LeaveBusy = false;

        // Reload, so the figures show the undo.
        await CalculateLeaveAsync(api);
    }

    /// <summary>Processes the kept leave rows, then reloads the period.</summary>
    public async Task ProcessLeaveAsync(IRaldalioApiClient api)
    {
        if (LeaveRows is null) return;

        // Nothing is sent when no rows are kept.
        var rows = LeaveRows.Where(r => LeaveKept.Contains(r.Index)).Select(r => r.Row).ToList();

        if (rows.Count == 0) return;

        LeaveBusy = true;
        LeaveError = null;

        try
        {
            var processed = await api.ProcessPayRunLeaveAsync(rows);

            _leaveProcessedAt = NzClock.Now;
            _leaveProcessedCount = processed.Count;
            // The rows are cleared once processed, so they cannot be sent a second time. The next
            // calculation starts from fresh figures.
            LeaveRows = null;
            LeaveKept = new();
        }
        catch (Exception ex)
        {
            LeaveError = ex.ToUserMessage();
        }
        finally
        {
            LeaveBusy = false;
        }

        if (LeaveError is null)
        {
            // The period is reloaded only on success, so the processed count and time come from
            // the server.
            await LoadPeriodAsync(api, Start);
        }
    }

    /// <summary>True while the file's own lines are loading.</summary>
    public bool ReadingFileLines { get; private set; }

    public DateTime Start => Period?.Fortnight.Start ?? default;

    public DateTime End => Period?.Fortnight.End ?? default;

    public string? Label => Period?.Fortnight.Label;

    /// <summary>
    /// Loads the fortnight that runs from the given start, or the current one.
    /// </summary>
    public async Task LoadPeriodAsync(IRaldalioApiClient api, DateTime? start = null,
                                      Func<Task>? periodRead = null)
    {
        LoadingPeriod = true;
        PeriodError = null;

        try
        {
            var period = await api.GetPayRunPeriodAsync(start);

            // A change of fortnight wipes everything tied to the old run before the new period is
            // stored. Reloading the same fortnight keeps the leave work, the ticks and the lines.
            if (Period?.Fortnight.Start != period.Fortnight.Start)
            {
                ForgetRun();
            }

            Period = period;

            // A file already made: show the lines it was made from.
            var fileLines = Lines is null && period.FileMade is not null;

            ReadingFileLines = fileLines;
            // Loading is cleared before the file lines and leave fixes arrive, so the page can
            // draw the period while those two still load.
            LoadingPeriod = false;
            if (periodRead != null) await periodRead();
            // The file lines and the leave fixes load side by side. Leave fixes are only fetched
            // once per run, since ForgetRun is what sets them back to null.
            await Task.WhenAll(
                fileLines
                    ? LoadFileLinesAsync(api, period.FileMade!.Id)
                    : Task.CompletedTask,
                LeaveFixes is null ? LoadLeaveFixesAsync(api) : Task.CompletedTask);
        }
        catch (Exception ex)
        {
            PeriodError = ex.ToUserMessage();
        }
        finally
        {
            LoadingPeriod = false;
            ReadingFileLines = false;
        }
    }

    public async Task GenerateAsync(IRaldalioApiClient api)
    {
        if (Period is null) return;

        Generating = true;
        LinesError = null;
        CodesRefused = null;

        try
        {
            Lines = await api.GetPayRunLinesAsync(Start, End);
        }
        catch (ApiException ex) when (ex.ErrorCode == PayCodesCode)
        {
            // Shown as a warning, not an error. The message names the pay code.
            CodesRefused = ex.Message;

            // A refusal clears the lines, so lines from an earlier generate do not sit beside the
            // warning.
            Lines = null;
        }
        catch (Exception ex)
        {
            LinesError = ex.ToUserMessage();
        }
        finally
        {
            Generating = false;
        }
    }

    /// <summary>
    /// Makes the pay file, saves it here and reloads the run.
    /// </summary>
    public async Task MakeFileAsync(IRaldalioApiClient api, IDownloadSaver files,
                                    bool overrideRules = false)
    {
        if (Period is null) return;

        MakingFile = true;
        FileError = null;
        FileHeldBack = null;
        CodesRefused = null;

        // Kept turns true once the server has returned the file. It stays true even when saving it
        // locally is cancelled, so the lines and the list of made files still reload.
        bool kept = false;

        try
        {
            var (bytes, name) = await api.GetPayRunFileAsync(Start, End,
                overrideRules: overrideRules);

            kept = true;
            FileName = name;
            FileMadeAt = NzClock.Now;
            // The row count is the number of newline bytes less one for the header. A file with a
            // header and 30 rows, each ending in a newline, gives 31 minus 1, which is 30. Max
            // keeps an empty file at 0 rather than -1.
            FileLineCount = Math.Max(0, CountRows(bytes) - 1);

            try
            {
                await files.SaveAsync([(name, bytes)]);
            }
            catch (SaveCancelledException)
            {
                // Saving was cancelled — the file is kept, and the list of made files has it.
                FileError = "The file was made and kept, but not saved here. "
                          + "Download it again from the list of files made.";
            }
        }
        catch (ApiException ex) when (ex.ErrorCode == ServiceRuleCode)
        {
            // Held back by a service rule — a warning, not an error.
            FileHeldBack = ex.Message;
        }
        catch (ApiException ex) when (ex.ErrorCode == PayCodesCode)
        {
            // Refused for missing pay codes.
            CodesRefused = ex.Message;
        }
        catch (Exception ex)
        {
            FileError = ex.ToUserMessage();
        }
        finally
        {
            MakingFile = false;
        }

        // Reload the period once a file was made or refused.
        if (FileMade || FileHeldBack is not null || CodesRefused is not null)
        {
            await LoadPeriodAsync(api, Start);
        }
        if (kept)
        {
            var made = Period?.FileMade;

            if (made is not null)
            {
                // The lines are read from the new file's own record after the reload. Old lines on
                // screen do not stand in for them.
                await LoadFileLinesAsync(api, made.Id);
            }
            await LoadRunsAsync(api);
        }
    }

    /// <summary>
    /// The lines a file was made from — a re-made file reads its own,
    /// not whatever the screen had up before it.
    /// </summary>
    private async Task LoadFileLinesAsync(IRaldalioApiClient api, int runId)
    {
        try
        {
            Lines = await api.GetPayRunHistoryLinesAsync(runId);
            LinesError = null;
        }
        catch (Exception ex)
        {
            LinesError = ex.ToUserMessage();
        }
    }

    public async Task LoadRunsAsync(IRaldalioApiClient api)
    {
        RunsError = null;

        try
        {
            Runs = await api.GetPayRunHistoryAsync();
        }
        catch (Exception ex)
        {
            RunsError = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Downloads the file of an earlier run again.
    /// </summary>
    public async Task DownloadRunAsync(IRaldalioApiClient api, IDownloadSaver files, int id)
    {
        Downloading = id;

        DownloadError = null;

        try
        {
            var (bytes, name) = await api.GetPayRunHistoryFileAsync(id);

            await files.SaveAsync([(name, bytes)]);
        }
        catch (SaveCancelledException)
        {
            // Saving was cancelled — nothing went down, and nothing is reported.
        }
        catch (Exception ex)
        {
            DownloadError = ex.ToUserMessage();
        }
        finally
        {
            Downloading = null;
        }
    }

    /// <summary>
    /// Why the pay codes refused the lines or the file.
    /// Shown in place of the button rather than as an error, because it is not one.
    /// </summary>
    public string? CodesRefused { get; private set; }

    /// <summary>
    /// Pays the run's expenses and cash-outs, then closes the run and moves the payroll lock past it.
    /// </summary>
    public async Task CloseAsync(IRaldalioApiClient api)
    {
        // Without a made file there is nothing to close. Closed is true once a close time is
        // known, from this session or from the period.
        if (Period?.FileMade is not { } made || Closed) return;

        // The lock check runs before Closing is set and before any call to the server. A refusal
        // leaves every figure as it was.
        if (CloseRefusal is { } refusal)
        {
            CloseError = refusal;
            return; // nothing changes
        }

        Closing = true;
        CloseError = null;

        try
        {
            // Before anything is paid, make sure the file is still the current one
            // and has not been closed elsewhere already.
            if (Paid is null && PaidCashOuts is null)
            {
                // Only on a first attempt, with nothing yet paid, is the file rechecked against
                // the server. Once expenses or cash-outs have been paid, a retry goes straight on
                // to settle what is left and close. A retry must not stop short because the file
                // now looks replaced or closed after part of the settlement went through.
                var current = (await api.GetPayRunPeriodAsync(Start)).FileMade;

                // A missing file, a different file id or a replacement stamp all mean this screen
                // holds a stale file. Nothing is paid or closed then, and the person is asked to
                // reopen the run.
                if (current is null || current.Id != made.Id || current.ReplacedAt is not null)
                {
                    CloseError = ReplacedWords;
                    return;
                }

                // Another session already closed this file. The close time is taken from the
                // server so the screen shows the run as closed, and no error is set.
                if (current.ClosedAt is { } closedAt)
                {
                    _closedAt = closedAt;
                    return;
                }
            }

            // The server's own close check runs on every attempt, retries included. Outstanding
            // changes found elsewhere still stop the close before anything else is paid.
            var check = await api.GetPayRunCloseCheckAsync(made.Id);
            if (check.Refusal is { } open)
            {
                // The pay changes are reloaded so the lists on screen match the refusal the server
                // just gave.
                await LoadPayChangesAsync(api);
                CloseError = open;
                return;                            // nothing changes
            }

            // The settlement reads the run's own lines, not what the screen happens to hold.
            var lines = LinesAreTheFile
                ? Lines
                : await api.GetPayRunHistoryLinesAsync(made.Id);

            // A null Paid is the only guard against paying the expenses twice. After a failure
            // further down, a retry skips this step because Paid is already set.
            if (Paid is null)
            {
                Paid = await api.PayRunPayExpensesAsync(new PayRunPayExpensesRequest
                {
                    Start = Start,
                    End = End,
                    NextIds = ReimbursementIds(lines),
                });
            }

            // Without the cash-outs loaded the close would settle none of them.
            if (CashOuts is null) await LoadCashOutsAsync(api);
            // A failed load leaves CashOuts null, so CashOutsOnRun is null too and the close would
            // settle no cash-outs at all. Throwing here lands in the catch below and turns the
            // failure into CloseError.
            if (CashOutsError is { } leave)
                throw new InvalidOperationException(
                    "The leave cash-outs did not load, so the run was not closed: " + leave);

            // PaidCashOuts guards a retry the same way Paid does. An empty on-run list skips the
            // call entirely.
            if (CashOutsOnRun is { Count: > 0 } leaveOnFile && PaidCashOuts is null)
            {
                PaidCashOuts = await api.PayRunPayCashOutsAsync(new()
                {
                    Start = Start,
                    End = End,
                    Ids = leaveOnFile.Select(c => c.RecordId).ToList(),
                    ApprovedBy = made.MadeAt,
                });
            }

            // The close comes last, so the lock only moves once the expenses and cash-outs have
            // been settled.
            var result = await api.ClosePayRunAsync(made.Id);

            LockMovedTo = result.LockedTo;
            LateCarried = result.LateCarried;
            _closedAt = result.ClosedAt;
        }
        catch (Exception ex)
        {
            CloseError = ex.ToUserMessage();
        }
        finally
        {
            Closing = false;
        }
    }

    /// <summary>
    /// Expense ids paid as reimbursements in the lines.
    /// </summary>
    private static List<int> ReimbursementIds(PayRunLinesDto? lines)
        => lines?.Lines
            .Where(l => l.ExpenseId is not null && l.Factor == PaySauceReport.Reimbursement)
            .Select(l => l.ExpenseId!.Value).Distinct().ToList() ?? [];

    /// <summary>
    /// Loads the approved leave cash-outs.
    /// </summary>
    public async Task LoadCashOutsAsync(IRaldalioApiClient api)
    {
        CashOutsError = null;

        try
        {
            CashOuts = await api.GetPayRunCashOutsAsync();
        }
        catch (Exception ex)
        {
            CashOutsError = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Opening a different run empties the screen until its own figures arrive,
    /// so the old figures are not left sitting beside a name they do not belong with.
    /// Going round again is the same run, so nothing needs emptying at all.
    /// </summary>
    public void BeginOpening(DateTime? start)
    {
        // The same start day keeps the state as it is. A null start always empties it.
        if (start is { } day && Period?.Fortnight.Start.Date == day.Date)
            return;

        ForgetRun();
        // Period is cleared so no figures show before the new run's period loads.
        Period = null;
        PeriodError = null;
        LoadingPeriod = true;
    }

    private void ForgetRun()
    {
        LeaveRows = null;
        LeaverBalances = null;
        _leaverBalancesFor = null;
        LeaveCalculatedAt = null;
        LeaveError = null;
        LeaveKept = new();
        _useAccrued.Clear();
        LeaveFixedAt = null;
        LeaveFixChanged = 0;
        LeaveFixes = null;

        LeaveUndoneAt = null;

        _leaveProcessedAt = null;

        TimesheetsReadAt = null;

        Timesheet = null;

        _paySauceDone.Clear();

        NewStaff = null;

        _leaveProcessedCount = 0;

        // The file and what it settled do not belong with another fortnight.
        Lines = null;
        LinesError = null;
        FileName = null;
        FileMadeAt = null;
        FileLineCount = 0;
        FileError = null;
        FileHeldBack = null;
        CodesRefused = null;
        Paid = null;
        PaidCashOuts = null;
        LockMovedTo = null;
        LateCarried = null;
        _closedAt = null;
        CloseError = null;
    }

    /// <summary>How many rows the file holds, for showing once it is done.</summary>
    private static int CountRows(byte[] bytes)
    {
        var count = 0;
        foreach (var b in bytes) if (b == '\n') count++;
        return count;
    }

    /// <summary>A calculated leave adjustment and its place in the list.</summary>
    public sealed record LeaveRow(int Index, PayrollLeaveAdjustmentDto Row);
}
