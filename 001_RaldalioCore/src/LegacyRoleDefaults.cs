using Raldalio.Core.Entities.Tenant.Authorization;
using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// The legacy role value a position's member reads, for the columns that have not all moved to
/// the position yet. One source of truth, so those reads agree until the rest move.
/// </summary>
/// <remarks>
/// Matched by position name first, because the authority level alone cannot tell these
/// positions apart; unknown names fall back to the level.
/// </remarks>
public static class LegacyRoleDefaults
{
    /// <summary>
    /// These numbers are stored values shared with the legacy columns, so changing one changes what
    /// every position reads. Slf is the fallback both for a missing position and for any level
    /// other than Contractor and Client.
    /// </summary>
    public const int Client = 12, Slf = 11, Contractor = 13, QuavavanContractor = 14;

    /// <summary>Positions whose legacy value is decided by their name, ignoring case.</summary>
    private static readonly IReadOnlyDictionary<string, int> ByPositionName
        = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["Client"] = Client,
            ["Rostered Contractor"] = Contractor,
            ["Client-funded Contractor"] = QuavavanContractor,
        };

    /// <summary>The legacy role for a position; unknown names fall back to its authority level.</summary>
    public static int For(Role? position)
        => position is null
            ? Slf
            : ByPositionName.TryGetValue(position.RoleName ?? string.Empty, out var byName)
                ? byName
                : For(position.AuthorityLevel);

    /// <summary>The baseline legacy value for an authority level.</summary>
    public static int For(AuthorityLevel level) => level switch
    {
        AuthorityLevel.Contractor => Contractor,
        AuthorityLevel.Client => Client,
        _ => Slf,
    };
}
