/*
 * Asks to cancel a taxi booking, giving a reason and whether the company was told, plus an
 * optional AndLater flag and trip part.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Taxis;

public class CancelTaxiBookingRequest
{
    public string Reason { get; set; } = string.Empty;
    public TaxiCancelledWithCompany CancelledWithCompany { get; set; }
    public bool AndLater { get; set; }
    public TaxiTripPart? Part { get; set; }
}
