using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>The settings of one alert kind on one alert list.</summary>
public class AlertKindSwitch
{
    /// <summary>
    /// One row per list and kind; these settings apply to every role.
    /// </summary>
    public int Id { get; set; }
    public AlertList List { get; set; }
    public string KindKey { get; set; } = string.Empty;
    public bool OffForAll { get; set; }
    /// <summary>
    /// When false, people cannot mute this kind; true by default.
    /// </summary>
    public bool PeopleCanMute { get; set; } = true;
    public AlertRoute? GoesTo { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
