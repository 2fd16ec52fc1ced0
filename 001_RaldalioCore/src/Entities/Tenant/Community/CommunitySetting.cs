namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One team-managed community setting, stored freeform as a key/value pair rather than each one
/// getting a column of its own. Grows by adding another key, not another column.
/// </summary>
public class CommunitySetting
{
    /// <summary>
    /// Store key; settings are found by SettingKey rather than by this number.
    /// </summary>
    public int Id { get; set; }

    /// <summary>A freeform key per setting, since each one is read and written on its own where it is used rather than ever being queried over as a group - see <see cref="SettingValue"/>.</summary>
    public string SettingKey { get; set; } = string.Empty;

    /// <summary>
    /// The setting's value, kept as written rather than trimmed or case-folded.
    /// </summary>
    public string SettingValue { get; set; } = string.Empty;
    /// <summary>
    /// When the setting was last changed, and by whom.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
