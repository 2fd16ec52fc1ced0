using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// Authorisation slice the SIL detector reads. Mirrors the AISLA <c>AuthInput</c> shape but
/// carries <see cref="WeeklyHours"/> as the mandatory field — the 38-hour cap divides the
/// service-line total hours by <c>WeeklyHours</c> to derive authorisation weeks, so a zero
/// value indicates a data-shape error and is rejected up-stream.
/// </summary>
public sealed record SilAuthorisationInput(
    int      Id,
    DateTime StartDate,
    DateTime EndDate,
    float    WeeklyHours);

/// <summary>
/// Service-line slice the SIL detector reads. Mirrors the AISLA <c>ServiceLineInput</c> shape
/// (status, termination dates) plus an enumerated <see cref="Authorisations"/> list so the
/// 38-hour cap can divide total hours by per-authorisation weekly hours. The
/// <see cref="IsExpiredForDetection"/> flag is computed at the iMatch boundary the same way
/// AISLA's <c>IsExpiredForDetection</c> is — see <c>SilInvoiceDetector.ComputeIsExpired</c>.
/// </summary>
public sealed class SilServiceLineInput
{
    public int              ServiceLineId       { get; init; }
    public int              ClientId            { get; init; }
    public string           ClientName          { get; init; } = string.Empty;
    public string?          Nhi                 { get; init; }
    public string?          ServiceCode         { get; init; }
    public int              ServiceTypeId       { get; init; }
    public DateTime         ServiceLineEnd      { get; init; }
    public ServiceLineStatus Status             { get; init; }
    /// <summary>
    /// Either termination date may be null, meaning that event has not been recorded.
    /// </summary>
    public DateTime?        ExitProcessedDate   { get; init; }
    public DateTime?        ClientTerminationDate { get; init; }
    /// <summary>
    /// This is set by the caller and never derived here from Status, ExitProcessedDate or
    /// ClientTerminationDate, so those fields can disagree with it.
    /// </summary>
    public bool             IsExpiredForDetection { get; init; }

    /// <summary>
    /// This starts as an empty list rather than null, so callers can enumerate it without a null
    /// check even when no authorisations were loaded.
    /// </summary>
    public List<SilAuthorisationInput> Authorisations { get; init; } = new();
}

/// <summary>
/// Service-appointment slice the SIL detector's day-walk operates on. Modelling rule (the
/// 09:00–16:00 weekday window restriction) lets a SIL service line carry as many
/// per-day appointments as needed without breaching the SDC 8 df01 "no overlapping
/// appointments" rule — appointments on the same ClientNo within an hour span are
/// allowed to overlap, so the modeller can keep multi-day shifts as a handful of
/// day-anchored rows. <see cref="Hours"/>, <see cref="Billable"/> and
/// <see cref="IsSeriesPattern"/> are computed locally so the detector doesn't re-derive
/// them at every call site.
/// </summary>
public sealed class SilAppointmentInput
{
    /// <summary>
    /// Non-negative ids are stored rows; IsSeriesPattern is true only for a negative Id.
    /// </summary>
    public int  Id                  { get; init; }
    public int  ServiceLineId       { get; init; }
    /// <summary>
    /// ClientId is nullable here but required on the overlap and bank keys, so a null value must be
    /// resolved before this row is grouped.
    /// </summary>
    public int? ClientId            { get; init; }
    public string? ClientName       { get; init; }
    public DateTime Start           { get; init; }
    public DateTime End             { get; init; }
    /// <summary>
    /// Only status 2 can make the row billable; every other value keeps Billable false whatever the
    /// flags are.
    /// </summary>
    public int  Status              { get; init; }
    /// <summary>
    /// Billable also needs Processed to be false and PaidInPayroll to be true, so a payroll-paid
    /// row that is already invoiced is still left out.
    /// </summary>
    public bool Processed           { get; init; }
    /// <summary>
    /// True when this appointment is paid out as part of a payroll file. Distinct from
    /// <see cref="Processed"/>: a row can sit in billing_line (Processed = 0, status = 2)
    /// in its own billing batch while still also being included on payroll_line in a
    /// concurrent payroll batch — the op-2 load predicate accepts that combination but
    /// op-3 Payroll must reject it before submission to MYOB. Defaults to true to
    /// preserve historical behaviour for test setups that pre-date the predicate; the
    /// SIL flow always overrides this in <c>LoadSilAppointmentsAsync</c>.
    /// </summary>
    public bool PaidInPayroll       { get; set; } = true;

    /// <summary>
    /// Duration comes from subtracting the two timestamps, so an End earlier than Start gives
    /// negative hours, e.g. 10:00 to 09:30 yields -0.5.
    /// </summary>
    public double Hours             => (End - Start).TotalHours;
    /// <summary>
    /// Appointment is selectable into an invoice when it has reached status 2 (Commenced),
    /// has not already been invoiced, AND has been paid out as part of a payroll file.
    /// Pre-commencement (status 0 / 1) rows belong on the bank; over-represented (status
    /// 3 / 4) and hard-copied / email-attached rows are never billable; rows billed in
    /// op 2 but not yet paid in op 3 are not billable yet (they belong on the bank until
    /// payroll goes through to MYOB).
    /// </summary>
    public bool   Billable          => Status == 2 && !Processed && PaidInPayroll;
    /// <summary>
    /// SIL slots never carry series patterns; the detector reads this property only to
    /// keep the AISLA-shaped <c>DayGenerator</c>
    /// signature drop-in compatible. Always false in the SIL flow.
    /// </summary>
    public bool   IsSeriesPattern   => Id < 0;
}
