namespace Raldalio.Core;

/// <summary>
/// Who may act on whom, as plain rules, so it can be tested and the words the refusals share
/// live in one place rather than being written afresh for each window.
/// </summary>
public static class RankRules
{
    /// <summary>
    /// The rank of the tenant's administrator. Nobody outranks them, so rank alone never lets
    /// anybody near them: a person can still see their own profile, which is
    /// <see cref="OutranksOrSelf(int,int,int,int)"/>'s reason for existing.
    /// </summary>
    public const int Admin = 10000;

    /// <summary>
    /// The refusal, worded once for every page that has to say it, so the words cannot drift apart
    /// between them.
    /// </summary>
    public static string CannotOpenWords(string name) => name + " is at the same rank as you or higher, so you cannot open their record.";

    /// <summary>
    /// Somebody may open themselves at any rank, and otherwise only somebody below them, so the
    /// top rank does not deny itself its own record.
    /// </summary>
    public static bool OutranksOrSelf(int viewerId, int viewerRank, int targetId, int targetRank) => viewerId == targetId || viewerRank > targetRank;

    /// <summary>
    /// <see cref="OutranksOrSelf(int,int,int,int)"/> with an exception for administrators, who need
    /// not outrank anybody. Without it nobody could be edited at their own rank, and administrators
    /// are usually all at 10,000.
    /// </summary>
    public static bool OutranksOrSelf(int viewerId, int viewerRank, int targetId, int targetRank, bool viewerIsAdministrator)
        => viewerIsAdministrator || OutranksOrSelf(viewerId, viewerRank, targetId, targetRank);

    /// <summary>
    /// Somebody may give out a position below their own rank, not at or above it, since that
    /// would be giving away authority they do not hold.
    ///
    /// <para>An administrator may give any position, at any rank.</para>
    /// </summary>
    public static bool CanGivePosition(int giverRank, bool giverIsAdministrator, int positionRank)
        => giverIsAdministrator || positionRank < giverRank;
}
