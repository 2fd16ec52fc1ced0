namespace Raldalio.Core.Roster;

/// <summary>
/// Which notice, if any, a client should see about their key worker right now. Matching is on
/// worker ID, because names are labels that collide.
/// </summary>
public static class ClientWorkerNotices
{
    /// <summary>
    /// Cancelled when the slot is empty, a worker left it, and it was neither removed nor recorded.
    /// None while a different worker is only pending, so the client is not told early. Every other
    /// case reads as NewWorker.
    /// </summary>
    public static ClientWorkerNotice Of(int? workerId, int? vacatedWorkerId, bool removed, bool recorded, bool pending) =>
        workerId == null && vacatedWorkerId != null && !removed && !recorded
            ? ClientWorkerNotice.Cancelled
            : pending && workerId != null && vacatedWorkerId != null && workerId != vacatedWorkerId && !removed
                ? ClientWorkerNotice.None
                : ClientWorkerNotice.NewWorker;
}
