using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// One visit, one record of what it did, and the
/// record the pay cycle works from. A visit out of a roster is a plain row with
/// only its times.
///
/// These five members are the pay cycle's tap into the appointment side. It was
/// reaching for <c>IAppointmentCentreService</c> and the repository for
/// itself, and that was the last way the pay run stood on a second copy
/// instead of on the record: same visits, another label, same overlaps.
/// </summary>
public interface IPayRunAppointments
{
    /// <summary>The reminder a selected staff member's leader sent last, as
    /// the one preview names. From one pull, not one per line: eighty
    /// staff is eighty statements over one query.</summary>
    Task<IReadOnlyDictionary<int, (DateTime SentAt, string Name)>> ApprovalRemindersAsync(DateTime payStart);

    /// <summary>The person on a leadership line, by name.</summary>
    Task<IReadOnlyDictionary<int, (string Name, List<string> Emails)>> LeadersAsync(
        IReadOnlyCollection<int> leaderIds);

    /// <summary>The pay run's turn of the approvals reminder, from its
    /// place in the record to the date it is left on. From one
    /// read, not one per staff line.</summary>
    Task<PayrollApprovalsDueResultDto> SetApprovalsDueAsync(PayrollApprovalsDueRequest request);

    /// <summary>The reading of the approvals reminder: for each member's
    /// leadership line, the lead time the actual admin has set, or the
    /// organisation's where none is set. From one read, not one per
    /// staff member.</summary>
    Task<(int Days, int Organisation)> ApprovalsDueSettingAsync();

    /// <summary>Remind each named staff member's leader, by line, until each is in
    /// the record ready to pay, and say where a
    /// staff member has no one to remind.</summary>
    Task<PayrollRemindResultDto> RemindApprovalsAsync(int leaderId, DateTime payStart, int count);

    /// <summary>The read of a run. One pull of its people's visits
    /// and each one's record, instead of one pull and one record per person:
    /// eighty staff in, ninety queries out.</summary>
    Task<PayRunAppointmentsRead> ReadForPayAsync(IReadOnlyCollection<int> workers, DateTime from, DateTime end);

    /// <summary>What a run knows of the corrections approved between two instants,
    /// one row per line corrected.</summary>
    Task<IReadOnlyList<PayRunLateVisit>> ApprovedLateForAsync(DateTime from);

    /// <summary>Writes each payable line the key it was keyed into, on the
    /// record it was keyed from, and says which lines changed. A line keyed
    /// twice is left out, one keyed a payable run ago is met by
    /// <see cref="ApprovedLateForAsync"/>, and a key taken elsewhere is the
    /// repository's to say, never overwritten. A key written on any one of a
    /// visit's lines is on all of them.
    ///
    /// <paramref name="keyed"/> is whether <paramref name="key"/> is the one
    /// the outing keyed: the ATO write is retryable, the commit is not,
    /// so a retry carries the same key.</summary>
    Task<string> KeyLateAsync(DateTime from, string key, bool keyed);

    /// <summary>Writes each correction approved after a run was paid the key that
    /// run keyed, on the record it was keyed from.
    ///
    /// Leaves alone one the approval named, one no run was paid before it, one
    /// already keyed, and one a key already keyed a later line. That last set is
    /// reported with the count rather than overwritten or left silent: the
    /// payment record advanced past the keyed line, or past a run's
    /// <see cref="KeyLateAsync"/>, so the next run's scan will not meet it and
    /// only this return says who is owed (19.15, 44.57).</summary>
    Task<int> CarryLateAsync(DateTime from, IReadOnlyCollection<string> keys);

    /// <summary>Whether a visit carries an approval a
    /// pay run may be based on. A visit with no approval wants checking by hand first.</summary>
    Task<bool> ApprovesForPayAsync();

    /// <summary>The export, read from the record: each staff member's
    /// roster and the shifts a client gave them, side by side, a visit a fact
    /// (eleven columns). The rate stays out because it is not the
    /// record's to keep, so the export carries no pay rate.</summary>
    Task<ApptTimesheetsDto> TimesheetsForPayAsync(IReadOnlyCollection<int> payStaff, DateTime from, DateTime to,
        int skip, int? take, PayFileCut? file = null);

    /// <summary>The subset JSON lines for one run, straight from the record, which is
    /// doctrine's whole point: what the file says is only ever the data in
    /// the database. Only plain visits and shifts feed a line;
    /// one wanting checking because two visits overlap in
    /// time is left out whole rather than one of it's hours chosen.
    ///
    /// A person's visits and shifts cross in one pass over the two a query
    /// hands back knowing nothing of each other, so a person whose second
    /// visit is what makes their two overlap is no different from one
    /// wanting checking by hand first.</summary>
    Task<IReadOnlyList<PayRunReviewVisit>> ReviewForPayAsync(IReadOnlyCollection<int> workers,
        DateTime from, DateTime end);

    /// <summary>Approving a run straight out of the record: every visit with
    /// nothing the eye still needs on it, then every shift one visit was
    /// transcribed to and nothing still wants the eye on it.</summary>
    Task<ApptApproveSuggestedResultDto> ApproveForPayAsync(PayrollApproveRequest request, IReadOnlySet<int> workers);
}
