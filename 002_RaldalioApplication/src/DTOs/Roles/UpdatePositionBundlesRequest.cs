namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// Request to replace the full bundle list for a position.
/// Pass an empty list to clear (position grants nothing further).
/// </summary>
public class UpdatePositionBundlesRequest
{
    /// <summary>
    /// Initialised to an empty list so a body that omits the field deserialises as a clear rather
    /// than null.
    /// </summary>
    public List<int> BundleIds { get; set; } = new();
}
