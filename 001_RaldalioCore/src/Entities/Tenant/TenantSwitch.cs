namespace Raldalio.Core.Entities.Tenant;

/// <summary>
/// One tenant switch: Off everywhere by default, turned on per tenant when its
/// option reads true. One row per switch, keyed by the name the code reads it by.
/// See Access/TenantSwitches.cs.
/// </summary>
public class TenantSwitch
{
    /// <summary>
    /// The name the code looks the switch up by. Renaming the key leaves the old row behind, and
    /// the switch reads as off.
    /// </summary>
    public string SwitchKey { get; set; } = string.Empty;
    public bool IsOn { get; set; }
    public DateTime ChangedAt { get; set; }
    public int? ChangedBy { get; set; }
}
