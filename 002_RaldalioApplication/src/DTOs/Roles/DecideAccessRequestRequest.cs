using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// A change to the tenant's access request settings; null fields are
/// left as they are.
/// </summary>
public class UpdateAccessRequestSettingsRequest
{
    /// <summary>
    /// Plain bools and DefaultLength are always sent, so the "null fields are left as they are"
    /// rule only covers the nullable ones.
    /// </summary>
    public bool DeciderMustOutrank { get; set; }

    public bool EveryDecider { get; set; }

    public int? Length { get; set; }

    public int DefaultLength { get; set; }

    /// <summary>
    /// Null leaves the current reason length as it is.
    /// </summary>
    public ReasonAccessLength? ReasonLength { get; set; }

    public int? EndOfDayHour { get; set; }

    public bool? ReasonsEnforced { get; set; }
}

/// <summary>
/// A decision on an access request: approve or decline, with an
/// optional note and number of days.
/// </summary>
public class DecideAccessRequestRequest
{
    public bool Approve { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// Optional; null leaves the number of days unstated.
    /// </summary>
    public int? Days { get; set; }
}
