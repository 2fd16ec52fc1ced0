namespace Raldalio.Core.Payroll;

/// <summary>A public holiday as the organisation defines it: a fixed or recurring date, or a type
/// whose date is worked out each year, and whether it moves to the Monday.</summary>
public sealed class PublicHolidayDefinition
{
    public string Name { get; init; } = string.Empty;
    public DateTime Date { get; init; }
    public int Type { get; init; }
    public bool IsRecurring { get; init; }
    public bool IsMondayized { get; init; }
}
