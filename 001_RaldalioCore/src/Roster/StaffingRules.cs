namespace Raldalio.Core.Roster;

// Staff members who are not to be sent to a client, and the messages for it.
public static class StaffingRules
{
    /// <summary>
    /// Label for the worker and client pairing itself; NotFreeWords is the longer form tied to a
    /// particular client.
    /// </summary>
    public const string NotToBeSent = "Not to be sent";

    public const string NotFreeWords = "Not to be sent to this client";

    /// <summary>
    /// True when any of the clients pairs with the worker, checked as (client, worker) in that
    /// order; with no clients it is false.
    /// </summary>
    public static bool Bars(IReadOnlySet<(int Client, int Worker)> pairs, IEnumerable<int> clients, int workerId) =>
        clients.Any(c => pairs.Contains((c, workerId)));

    /// <summary>
    /// Admins are told they may book anyway with a reason, while everyone else is told to choose
    /// someone else.
    /// </summary>
    public static string BookWords(string worker, string client, bool admin) =>
        $"{worker} is not to be sent to {client}. {(admin ? "As an administrator you can book them with a reason." : "Choose another staff member, or ask an administrator.")}";

    // For a staff member who is already on the shift: the change can still be saved.
    public static string AlreadyOnWords(string worker, string client) =>
        $"{worker} is not to be sent to {client}. They are already on this shift, so this change can still be saved. Put another staff member on when you can.";

    // For someone put onto the shift who is not to be sent to its client.
    public static string CoverWords(string worker, string client, bool admin) =>
        $"{worker} is not to be sent to {client}. {(admin ? "As an administrator you can put them on with a reason in the shift's Change staff member." : "Choose another staff member, or ask an administrator.")}";
}
