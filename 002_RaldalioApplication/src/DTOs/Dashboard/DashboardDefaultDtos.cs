using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Dashboard;

/// <summary>
/// A site manager's saved workspace dashboard default for a dashboard target,
/// as the admin settings page reads it.
/// </summary>
public sealed class DashboardDefaultTargetDto
{
    /// <summary>admin | manager | worker | client.</summary>
    public string Target { get; set; } = "";
    /// <summary>
    /// Target names which dashboard this default applies to; Name and Band only describe it on the
    /// settings page.
    /// </summary>
    public string Name { get; set; } = "";
    public string Band { get; set; } = "";
    /// <summary>RoleCatalog role id — worker/client only.</summary>
    public int? RoleId { get; set; }
    /// <summary>Default purchased plan — admin/manager only ("", "manage", "monitor", "coordination").</summary>
    public string? Purchase { get; set; }
    /// <summary>
    /// Rank orders defaults that share a target; the shape alone does not say which end wins.
    /// </summary>
    public int Rank { get; set; }
    /// <summary>Built-in ids, saved chart and text: blocks (block: entries).</summary>
    public List<string> Keys { get; set; } = [];
    /// <summary>The tabs, each with its blocks.</summary>
    public Core.Dashboards.DashboardTabs Tabs { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedByName { get; set; }
}

/// <summary>Widget preference DTO</summary>
public class WidgetPreferenceDto
{
    /// <summary>
    /// Required and StringLength(50) are checked only where DataAnnotations validation runs on this
    /// object; nothing here enforces them.
    /// </summary>
    [Required]
    [StringLength(50)]
    public string WidgetId { get; set; } = string.Empty;
    
    public bool IsVisible { get; set; }
    /// <summary>
    /// Widgets are ordered by this value; two widgets with the same SortOrder have no defined order
    /// between them.
    /// </summary>
    public int SortOrder { get; set; }
}
