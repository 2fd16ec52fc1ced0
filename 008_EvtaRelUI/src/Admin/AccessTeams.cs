namespace EvtaRel.UI.Admin;

/// <summary>
/// The team set a grant opens with — pure, so the fallback rule is not buried in the
/// component where a test cannot reach it.
/// </summary>
public static class AccessTeams
{
    /// <summary>
    /// The team set to open with: the teams the endpoint returned, else the primary team the
    /// outcome carries, else none.
    /// </summary>
    public static int[] Of(int[]? teamIds, int? primaryTeamId) =>
        teamIds is { Length: > 0 } ? teamIds :
        primaryTeamId is int p ? new[] { p } : [];
}
