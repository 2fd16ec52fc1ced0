/*
 * Shows the work view for one own-roster client over a From–To range: its shift cards, its
 * invoices, an optional ready invoice with an optional held text, and two flags. SendsInvoices
 * defaults to true and AddsOwnHours to false. OwnWorkClientDto is a shorter per-client entry that
 * carries the same AddsOwnHours flag.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class OwnWorkDto
{
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public string ClientFirst { get; set; } = "";
    public string? ClientAddress { get; set; }

    public bool SendsInvoices { get; set; } = true;

    public bool AddsOwnHours { get; set; }

    public DateTime From { get; set; }
    public DateTime To { get; set; }

    public List<ApptShiftCardDto> Shifts { get; set; } = new();

    public List<OwnInvoiceDto> Invoices { get; set; } = new();

    /// <summary>
    /// Ready is null when no invoice is set, and ReadyHeld is a separate optional string.
    /// </summary>
    public OwnInvoiceDto? Ready { get; set; }

    public string? ReadyHeld { get; set; }
}

public sealed class OwnWorkClientDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public string First { get; set; } = "";

    public bool AddsOwnHours { get; set; }
}
