/*
 * Gathers one client's taxi accounts, bookings and public holidays, with the Total Mobility card
 * flag, a Visits setting and an optional From and To window. All three lists start empty, so none
 * is ever null on a new instance.
 */
namespace Raldalio.Application.DTOs.Taxis;

public class ClientTaxisDto
{
    public int ClientId { get; set; }
    public bool BookingsOnly { get; set; }
    public bool HasTotalMobilityCard { get; set; }
    public TaxiVisitsRead Visits { get; set; }
    public DateTime? VisitsFrom { get; set; }
    public DateTime? VisitsTo { get; set; }
    public List<TaxiAccountDto> Accounts { get; set; } = [];
    public List<TaxiBookingDto> Bookings { get; set; } = [];
    public List<TaxiHolidayDto> PublicHolidays { get; set; } = [];
}

public class TaxiHolidayDto
{
    public DateTime Date { get; set; }
    public string Name { get; set; } = string.Empty;
}
