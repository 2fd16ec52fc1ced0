using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// The tenant's access request settings, with the lengths on offer
/// and the seed values they start from.
/// </summary>
public class AccessRequestSettingsDto
{
    public bool EveryDecider { get; set; }

    public bool ReasonsEnforced { get; set; }

    /// <summary>
    /// Defaults to true, matching the seed, so an unset value still requires the decider to
    /// outrank.
    /// </summary>
    public bool DeciderMustOutrank { get; set; } = true;

    public int Length { get; set; } = 7;

    public List<int> Lengths { get; set; } = new();

    /// <summary>
    /// Length and DefaultLength both start at 7, the same as the seed Length.
    /// </summary>
    public int DefaultLength { get; set; } = 7;

    public List<int> AllLengths { get; set; } = new();

    public ReasonAccessLength ReasonLength { get; set; } = ReasonAccessLength.RestOfDay;

    /// <summary>
    /// Defaults to 24, the same as in the seed.
    /// </summary>
    public int EndOfDayHour { get; set; } = 24;

    /// <summary>
    /// Holds the starting values, kept apart from the current ones above.
    /// </summary>
    public AccessRequestSettingsSeedDto Seed { get; set; } = new();
}

/// <summary>
/// The starting values of the access request settings.
/// </summary>
public class AccessRequestSettingsSeedDto
{
    public bool EveryDecider { get; set; }

    public bool ReasonsEnforced { get; set; }

    /// <summary>
    /// These defaults match those in AccessRequestSettingsDto.
    /// </summary>
    public bool DeciderMustOutrank { get; set; } = true;

    public int Length { get; set; } = 7;

    public ReasonAccessLength ReasonLength { get; set; } = ReasonAccessLength.RestOfDay;

    public int EndOfDayHour { get; set; } = 24;
}
