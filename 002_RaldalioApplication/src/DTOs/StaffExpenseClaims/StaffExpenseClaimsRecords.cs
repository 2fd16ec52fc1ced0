/*
 * Request shapes for creating and updating staff expense claims.
 */
namespace Raldalio.Application.DTOs.StaffExpenseClaims;

public sealed class CreateStaffExpenseClaimRequest
{
}

public sealed class UpdateStaffExpenseClaimRequest
{
}
