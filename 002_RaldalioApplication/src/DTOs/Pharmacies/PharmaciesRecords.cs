/*
 * Declares five pharmacy request and response classes, all empty, so none carries any data.
 */
namespace Raldalio.Application.DTOs.Pharmacies;

public sealed class CreatePharmacyOrganizationRequest
{
}

public sealed class PharmacyAccountRequest
{
}

public sealed class PharmacyOrganizationDto
{
}

public sealed class PharmacyStaffDto
{
}

public sealed class UpdatePharmacyOrganizationRequest
{
}
