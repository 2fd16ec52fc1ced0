namespace Raldalio.Core.StaffReviews;

/// <summary>
/// The people who may sign off a staff review, and the scoping rule that
/// decides the list.
/// </summary>
/// <remarks>
/// <para>
/// <b>The scoping rule</b>, in this order:
/// </para>
/// <list type="number">
///   <item><description>Everyone who holds a contract whose position ranks above the writer's, each person once.</description></item>
///   <item><description>With no-one above, the writer's manager.</description></item>
///   <item><description>With no-one above and no manager, every administrator.</description></item>
/// </list>
/// <para>
/// The writer and the person being reviewed never appear.
/// </para>
/// </remarks>
public static class StaffReviewReviewers
{
    /// <summary>What made a person eligible to review.</summary>
    public enum Basis
    {
        /// <summary>Holds a contract whose position ranks above the writer's.</summary>
        SignOff,

        /// <summary>No-one ranks above the writer, so their own manager reviews them.</summary>
        WritersManager,

        /// <summary>No-one ranks above the writer and they have no manager, so an administrator.</summary>
        Administrator,
    }

    /// <summary>A person, as the host resolves them.</summary>
    /// <param name="UserId">The staff user to record the review against.</param>
    /// <param name="Name">They are shown to the manager by name.</param>
    /// <param name="Rank">The rank of their current position.</param>
    /// <param name="Position">The position's label, for telling two managers apart.</param>
    public sealed record Person(int UserId, string Name, int Rank, string? Position = null);

    /// <summary>A reviewer for the list.</summary>
    public sealed record Eligible(int UserId, string Name, string? Position, Basis Basis);

    /// <summary>
    /// The reviewers for the writer: every person on a higher-ranked contract,
    /// the writer's manager first; otherwise the writer's manager; otherwise
    /// every administrator.
    /// </summary>
    /// <remarks>
    /// The writer and the person being reviewed are excluded everywhere.
    /// </remarks>
    public static IReadOnlyList<Eligible> For(
        int writerId,
        int writerRank,
        int subjectId,
        IEnumerable<Person> holders,
        Person? writersManager,
        IEnumerable<Person> administrators)
    {
        // Used on every route, so the writer and subject never show up, even as the manager or an
        // administrator.
        bool IsSelf(int id) => id == writerId || id == subjectId;

        // Only strictly higher ranks count, so a peer on the same rank never signs off.
        var managers = holders
            .Where(h => !IsSelf(h.UserId) && h.Rank > writerRank)
            // One person per user, regardless of how many contracts carry
            // them.
            .GroupBy(h => h.UserId)
            .Select(g => g.First())
            // The writer's manager first, the rest in rank order, then by name.
            .OrderBy(h => h.UserId == writersManager?.UserId ? 0 : 1)
            .ThenBy(h => h.Rank)
            .ThenBy(h => h.Name, StringComparer.OrdinalIgnoreCase)
            .Select(h => new Eligible(h.UserId, h.Name, h.Position, Basis.SignOff))
            .ToList();

        // Anyone above the writer wins outright; the manager and administrator routes are only
        // fallbacks.
        if (managers.Count > 0)
            return managers;

        // A manager who is the writer or the subject is skipped, which falls through to the
        // administrators.
        if (writersManager is Person manager && !IsSelf(manager.UserId))
            return new[] { new Eligible(manager.UserId, manager.Name, manager.Position, Basis.WritersManager) };

        // Administrators are listed once each by name; the list can come back empty when every
        // administrator is the writer or the subject.
        return administrators
            .Where(a => !IsSelf(a.UserId))
            .GroupBy(a => a.UserId)
            .Select(g => g.First())
            .OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
            .Select(a => new Eligible(a.UserId, a.Name, a.Position, Basis.Administrator))
            .ToList();
    }

    /// <summary>
    /// True when no position ranks above the writer's, for the refusal wording.
    /// </summary>
    public static bool IsGap(int writerPositionRank, IEnumerable<int> holderPositionRanks)
        => !holderPositionRanks.Any(r => r > writerPositionRank);
}
