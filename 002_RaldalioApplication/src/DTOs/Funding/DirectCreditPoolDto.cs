/*
 * Waiting direct credit count and total, plus whether one is open.
 */
namespace Raldalio.Application.DTOs.Funding;

public class DirectCreditPoolDto
{
    public int Waiting { get; set; }
    public decimal Total { get; set; }
    public bool HasOpen { get; set; }
}
