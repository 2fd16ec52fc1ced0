using Raldalio.Core.Enums;

namespace Raldalio.Client.Admin;

/// <summary>
/// The authority bands as people see them — a plain label for each.
/// </summary>
/// <remarks>
/// One place, so a Position page and a worker's page never drift apart.
/// </remarks>
public sealed record AuthorityOption(AuthorityLevel Level, string Label)
{
    /// <summary>
    /// Every band from Senior management down, ending with Client.
    /// </summary>
    public static IReadOnlyList<AuthorityOption> All { get; } =
    [
        new AuthorityOption(AuthorityLevel.SeniorManagement, "Senior management"),
        new AuthorityOption(AuthorityLevel.Management, "Management"),
        new AuthorityOption(AuthorityLevel.Supervisor, "Supervisor"),
        new AuthorityOption(AuthorityLevel.Staff, "Staff"),
        new AuthorityOption(AuthorityLevel.Contractor, "Contractor"),
        new AuthorityOption(AuthorityLevel.Client, "Client"),
    ];

    /// <summary>
    /// The option for a stored name. <c>"Administration"</c> is not in <see cref="All"/>,
    /// so it is labelled here; any other unknown name falls back to Staff.
    /// </summary>
    public static AuthorityOption For(string name)
        => All.FirstOrDefault(a => Names(a.Level, name))
           ?? (Names(AuthorityLevel.Administration, name)
               ? new AuthorityOption(AuthorityLevel.Administration, "Administration")
               : All[3]);

    /// <summary>
    /// A name matches a band by its enum name or by its display name, both without regard to case,
    /// so "seniormanagement" and the display form both resolve.
    /// </summary>
    private static bool Names(AuthorityLevel level, string name)
        => string.Equals(level.ToString(), name, StringComparison.OrdinalIgnoreCase)
           || string.Equals(level.GetDisplayName(), name, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The band, stated in ranks.
    /// </summary>
    public string Title
        => Level.GetMaxRank() <= Level.GetMinRank()
            ? $"{Label} is rank {Level.GetMaxRank():N0}"
            : $"{Label} is ranks {Level.GetMinRank():N0} to {Level.GetMaxRank():N0}";
}
