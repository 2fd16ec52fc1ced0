namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// Whether a position's holders see only those they work with.
/// </summary>
public class UpdatePositionReachRequest
{
    public bool WorkedWithOnly { get; set; }
}

/// <summary>
/// Whether a position administers.
/// </summary>
public class UpdatePositionAdministersRequest
{
    public bool Administers { get; set; }
}
