namespace Raldalio.Core.Payroll;

/// <summary>An appointment as the leave calculation reads it.</summary>
public sealed class LeaveCalcAppointment
{
    public int Id { get; init; }
    public int? StaffId { get; init; }
    public DateTime Start { get; init; }
    public DateTime End { get; init; }
    public LeaveAdjustmentRules.SubAppointmentType TypeFlags { get; init; }
    public LeaveAdjustmentRules.AppointmentStatus Status { get; init; }
    public LeaveAdjustmentRules.RecurrenceType RecurrenceType { get; init; }

    /// <summary>How long the appointment runs.</summary>
    public TimeSpan Duration => End - Start;
}
