/*
 * Sums up a week of a client's own roster: hours and cost for the From–To range, a breakdown per
 * contractor, the service lines to choose from, and a WithinFunding flag that defaults to true.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class OwnRosterWeekDto
{
    public int ClientId { get; set; }

    public DateTime From { get; set; }
    public DateTime To { get; set; }

    public decimal Hours { get; set; }
    public decimal Cost { get; set; }

    public string ClientFirst { get; set; } = "";
    public List<OwnContractorWeekDto> Contractors { get; set; } = new();

    public List<OwnLineChoiceDto> Lines { get; set; } = new();
    public bool WithinFunding { get; set; } = true;
}

public sealed class OwnContractorWeekDto
{
    public int ContractorId { get; set; }
    public string Name { get; set; } = "";
    public decimal Hours { get; set; }
    /// <summary>
    /// A contractor's Cost is nullable while the week's total Cost is not, so a contractor row can
    /// show hours with no cost.
    /// </summary>
    public decimal? Cost { get; set; }
}
