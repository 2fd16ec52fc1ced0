using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// The queue of access requests on screen: those waiting, those open
/// and those past.
/// </summary>
public class AccessRequestQueueDto
{
    public bool Decides { get; set; }

    public bool EveryDecider { get; set; }

    /// <summary>
    /// Defaults to true, as in the settings DTOs.
    /// </summary>
    public bool DeciderMustOutrank { get; set; } = true;

    /// <summary>
    /// The three lists start empty rather than null.
    /// </summary>
    public List<AccessRequestRowDto> Waiting { get; set; } = new();

    public List<AccessRequestRowDto> Open { get; set; } = new();

    public List<AccessRequestRowDto> Past { get; set; } = new();
}
