using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>One role's setting for one alert kind on one alert list.</summary>
public class RoleAlertSwitch
{
    /// <summary>
    /// One row per list, kind and role; the value set here is that role's choice.
    /// </summary>
    public int Id { get; set; }
    public AlertList List { get; set; }
    public string KindKey { get; set; } = string.Empty;
    public int RoleId { get; set; }
    /// <summary>
    /// The role's setting for this kind on this list.
    /// </summary>
    public AlertCell Value { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
