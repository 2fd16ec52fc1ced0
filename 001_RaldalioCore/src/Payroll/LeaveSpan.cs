namespace Raldalio.Core.Payroll;

/// <summary>A stretch of days, first to last, such as a period of unpaid leave.</summary>
public sealed record LeaveSpan(DateTime Start, DateTime End);
