/*
 * Returns an Acknowledged count and the regional sheet, which defaults to an empty sheet, not
 * null.
 */
namespace Raldalio.Application.DTOs.Residential;

public class RecordDssPaymentResult
{
    public int Acknowledged { get; set; }
    public RegionalDssSheetDto Sheet { get; set; } = new();
}
