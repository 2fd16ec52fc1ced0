/*
 * Carries one public holiday's id, name, date and IsMondayized flag as a plain data object.
 */
namespace Raldalio.Application.Interfaces;

public class PublicHolidayDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public bool IsMondayized { get; set; }
}
