using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The manager's landing, strip and to-dos.
/// </summary>
public interface ISmDashboardService
{
    /// <summary>
    /// The manager's dashboard.
    /// </summary>
    Task<SmDashboardDto> GetAsync();
}
