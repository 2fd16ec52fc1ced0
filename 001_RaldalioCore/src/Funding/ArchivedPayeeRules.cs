namespace Raldalio.Core.Funding;

/// <summary>
/// Rules for a client's payee arrangements that are already held and archived.
/// </summary>
public static class ArchivedPayeeRules
{
    /// <summary>The line shown for a payee this client already holds, archived.</summary>
    public const string ArchivedHereLine = "Already a payee for this client — archived";
    public const string ContractorArchivedNote = "an existing contractor, archived";

    /// <summary>
    /// The arrangement to bring back: where every one held is archived, the one with the highest id;
    /// none where any of them is still in force or none is held.
    /// </summary>
    public static int? ToBringBack(IReadOnlyCollection<(int Id, bool Archived)> held)
    {
        // An empty collection gives null before Max could throw. A single arrangement still in
        // force blocks bringing any of them back.
        return held.Count is not 0 && !held.Any(h => !h.Archived) ? held.Max(h => h.Id) : null;
    }

    /// <summary>What to say about the one the new one runs into, whether or not there are several of them.</summary>
    public static string Refusal(string payee)
    {
        return $"{payee} is already a payee for this client, archived. Bring that arrangement back rather than adding a second.";
    }
}
