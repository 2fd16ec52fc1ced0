using Raldalio.Application.DTOs.Services;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service types DTO service interface
/// Defines all operations for managing service types (MOH categories)
/// </summary>
public interface IServiceTypeService
{
    /// <summary>
    /// Get active service types
    /// </summary>
    Task<List<ServiceTypeDto>> GetActiveServiceTypesAsync();

    /// <summary>
    /// Get all service types for a tenant
    /// </summary>
    Task<List<ServiceTypeDto>> GetAllServiceTypesAsync();

    /// <summary>
    /// Get a single service type by ID
    /// </summary>
    Task<ServiceTypeDto> GetServiceTypeByIdAsync(int id);

    /// <summary>
    /// Create a new service type
    /// </summary>
    Task<int> CreateServiceTypeAsync(CreateServiceTypeDto request);

    /// <summary>
    /// Update an existing service type
    /// </summary>
    Task<bool> UpdateServiceTypeAsync(int id, UpdateServiceTypeDto request);

    /// <summary>
    /// Delete a service type
    /// </summary>
    Task<bool> DeleteServiceTypeAsync(int id);
}
