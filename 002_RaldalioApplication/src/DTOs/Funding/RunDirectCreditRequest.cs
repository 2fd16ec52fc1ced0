/*
 * Request to run direct credits, echoing the claim-set hash seen.
 */
namespace Raldalio.Application.DTOs.Funding;

public class RunDirectCreditRequest
{
    public string? FileName { get; set; }

    public string? ClaimSetHash { get; set; }
}
