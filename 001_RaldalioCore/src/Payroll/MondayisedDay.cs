namespace Raldalio.Core.Payroll;

/// <summary>A day on which a holiday is observed, with the holiday's own date and its name.</summary>
public readonly record struct MondayisedDay(DateTime Day, DateTime Holiday, string Name);
