namespace Raldalio.Core.Payroll;

/// <summary>A public holiday on its date in one year, and the Monday it is observed on where it
/// moves.</summary>
public sealed class PublicHolidayDate
{
    public string Name { get; init; } = string.Empty;
    public DateTime Date { get; init; }
    public DateTime MondayDate { get; init; }
    public int HolidayType { get; init; }
}
