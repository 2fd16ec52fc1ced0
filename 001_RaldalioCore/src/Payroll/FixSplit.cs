namespace Raldalio.Core.Payroll;

/// <summary>The part of a leave appointment split off for payroll, with the source it came from
/// and that source's original start and end.</summary>
public sealed class FixSplit
{
    public int SourceId { get; init; }
    public DateTime Start { get; init; }
    public DateTime End { get; init; }
    public int AppointmentTypeId { get; init; }
    public DateTime OriginalOccurenceStart { get; init; }
    public DateTime OriginalOccurenceEnd { get; init; }
}
