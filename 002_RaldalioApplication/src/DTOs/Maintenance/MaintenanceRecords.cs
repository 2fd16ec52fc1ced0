/*
 * Declares one maintenance request class with no members or data.
 */
namespace Raldalio.Application.DTOs.Maintenance;

public sealed class UpdateMaintenanceWindowRequest
{
}
