namespace Raldalio.Core.Payroll;

/// <summary>A leave appointment the annual leave fix may change: its type is set to unpaid where
/// the balance does not cover it.</summary>
public sealed class FixAppointment
{
    public int Id { get; init; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int AppointmentTypeId { get; set; }
    public LeaveAdjustmentRules.SubAppointmentType TypeFlags { get; init; }
}
