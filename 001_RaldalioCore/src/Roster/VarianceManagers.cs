namespace Raldalio.Core.Roster;

/// <summary>
/// Whom a late shift is sent to: each variance manager the shift's own
/// clients hold, and the staff member's manager.
/// </summary>
public static class VarianceManagers
{
    /// <summary>
    /// The managers a late shift is sent to. Empty when there are none, in
    /// which case nothing is sent.
    /// </summary>
    /// <remarks>
    /// Somebody is never sent about their own shift, and nobody is listed
    /// twice.
    /// </remarks>
    public static IReadOnlyList<int> Of(int workerId, int workerRank,
        IEnumerable<int?> clientManagers, int? staffManager,
        Func<int, int> rankOf)
    {
        // A list keeps the order the managers are found in, so the first in the list is the one
        // First returns.
        var ids = new List<int>();
        foreach (var m in clientManagers)
        {
            // Clients without a manager are skipped, as is the worker when they manage one of
            // their own clients.
            if (m is null || m == workerId) continue;
            // A client's manager of equal or lower standing than the worker
            // is not sent anything.
            if (rankOf(m.Value) <= workerRank || ids.Contains(m.Value)) continue;
            ids.Add(m.Value);
        }
        // The staff member's manager is added after the clients' managers,
        // unless it is the worker or is already listed.
        if (staffManager is { } sm && sm != workerId && !ids.Contains(sm)) ids.Add(sm);
        // The staff manager is added without the rank check applied to the clients' managers.
        return ids;
    }

    /// <summary>
    /// The manager a late shift is written to: the first of `Of`, or null
    /// when there is nobody.
    /// </summary>
    public static int? First(int workerId, int workerRank,
        IEnumerable<int?> clientManagers, int? staffManager,
        Func<int, int> rankOf)
        => Of(workerId, workerRank, clientManagers, staffManager, rankOf) is [var id, ..]
            ? id : null;

    /// <summary>
    /// Whether somebody may see a worker's roster trend as a manager of a
    /// client the worker works with.
    /// </summary>
    /// <remarks>
    /// Never their own, and only of a worker of lower standing.
    /// </remarks>
    public static bool AsClientsManager(int readerId, int readerRank,
        int workerId, int workerRank, IEnumerable<int> clientIds,
        IReadOnlySet<int> managedClients)
        => workerId != readerId
           && readerRank > workerRank
           && clientIds.Any(managedClients.Contains);
}
