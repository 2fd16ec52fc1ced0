/*
 * Summarises a contractor through two organisation flags and a count of payment information
 * entries.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

public class ContractorDetailsDto
{
    public bool IsOrganization { get; set; }
    public bool IsOrganizationContractor { get; set; }
    public int PaymentInformationCount { get; set; }
}
