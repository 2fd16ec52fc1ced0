namespace Raldalio.Core.Governance;

using System.Globalization;

/// <summary>Who is asking to read a policy.</summary>
public readonly record struct PolicyReader(
    bool Governance, bool Board, bool SeniorManager, bool Client, bool Contractor = false);

/// <summary>Pure rules for who reads a governance document.</summary>
public static class PolicyAudienceRules
{
    /// <summary>The lowest rank read as a senior manager when no approval tier is set.</summary>
    public const int SeniorBandFloor = 8000;

    /// <summary>Every reader group a policy can name.</summary>
    public const PolicyReaders All =
        PolicyReaders.SeniorManagers | PolicyReaders.Staff | PolicyReaders.Contractors | PolicyReaders.Clients;

    public static bool Reads(PolicyReaders readers, bool boardOnly, PolicyReader reader)
    {
        // Board is checked before Board only, so the Board reads every policy.
        if (reader.Board) return true;
        if (boardOnly) return false;
        // Governance reads every policy that is not Board only.
        if (reader.Governance) return true;
        // A client or a contractor reads only a policy addressed to their group.
        if (reader.Client) return readers.HasFlag(PolicyReaders.Clients);
        // A client who is also a contractor is judged as a client only, since that test returns
        // first.
        if (reader.Contractor) return readers.HasFlag(PolicyReaders.Contractors);
        // A senior manager reads when either Staff or Senior managers is ticked; anyone else needs
        // Staff.
        return readers.HasFlag(PolicyReaders.Staff)
            || (reader.SeniorManager && readers.HasFlag(PolicyReaders.SeniorManagers));
    }

    /// <summary>
    /// Whether a position is a senior manager: its tier rank (1 when it has none) is
    /// at or above the senior tier's rank. With no senior tier set, a rank from
    /// <see cref="SeniorBandFloor"/> up to below 10000 counts.
    /// </summary>
    public static bool SeniorManager(int? positionTierRank, int? seniorTierRank, int positionRank)
    {
        // With no senior tier, ranks 8000 to 9999 count; 10000 and up do not.
        if (seniorTierRank is not { } floor) return positionRank >= SeniorBandFloor && positionRank < 10000;
        // A position with no tier counts as rank 1, so it is senior only when the senior tier's
        // rank is 1 or lower.
        return positionTierRank.GetValueOrDefault(1) >= floor;
    }

    /// <summary>The label for one reader tick.</summary>
    public static string TickWord(PolicyReaders tick) => tick switch
    {
        PolicyReaders.SeniorManagers => "Senior managers",
        PolicyReaders.Staff => "Staff",
        PolicyReaders.Contractors => "Contractors",
        PolicyReaders.Clients => "Clients",
        _ => "",
    };

    /// <summary>The short description of who reads a document, as a list shows it.</summary>
    public static string Word(PolicyReaders readers, bool boardOnly)
    {
        if (boardOnly) return "Board only";
        var groups = new List<string>();
        // Staff already covers the senior managers, so they are named only when Staff is not
        // ticked.
        if (readers.HasFlag(PolicyReaders.Staff)) groups.Add("All staff");
        else if (readers.HasFlag(PolicyReaders.SeniorManagers)) groups.Add("Senior managers");
        // A later group is lower-cased when it follows another: "All staff and clients".
        if (readers.HasFlag(PolicyReaders.Contractors)) groups.Add(groups.Count == 0 ? "Contractors" : "contractors");
        if (readers.HasFlag(PolicyReaders.Clients)) groups.Add(groups.Count == 0 ? "Clients" : "clients");
        // No group ticked means only Governance and the Board read it.
        return groups.Count == 0 ? "Governance and the Board" : AndList(groups);
    }

    /// <summary>
    /// The sentence shown under the reader setting, saying who reads the live version.
    /// When senior managers read it, the positions that count as senior managers are named.
    /// </summary>
    public static string Line(
        PolicyReaders readers, bool boardOnly, IReadOnlyList<string> seniorPositions, string seniorBasis)
    {
        // Board-only overrides whatever groups are ticked.
        if (boardOnly) return "Only positions with Governance: Board read it. It is never listed in Policies.";
        var groups = new List<string>();
        // Senior managers are named, and their positions listed, only when Staff is not ticked.
        var seniors = !readers.HasFlag(PolicyReaders.Staff)
            && readers.HasFlag(PolicyReaders.SeniorManagers);
        // Every staff member already includes the senior managers.
        if (readers.HasFlag(PolicyReaders.Staff)) groups.Add("every staff member");
        else if (seniors) groups.Add("senior managers");
        if (readers.HasFlag(PolicyReaders.Contractors)) groups.Add("every contractor who signs in");
        if (readers.HasFlag(PolicyReaders.Clients)) groups.Add("every client who signs in (their family logins too)");
        if (groups.Count == 0)
            return "Nobody else reads it in Policies. Positions with Governance access and the Board always read it.";
        // A single group takes "reads", except the plural "senior managers".
        var group = AndList(groups);
        // "Every staff member reads"; two or more groups, or the plural "senior managers", take
        // "read".
        var verb = groups.Count == 1 && !seniors ? " reads" : " read";
        // The first group is capitalised to start the sentence; groups is non-empty here.
        return char.ToUpperInvariant(group[0]) + group[1..] + verb
            + " the live version in Policies." + (seniors ? " Senior managers are " + SeniorWho(seniorPositions, seniorBasis) + "." : "")
            + " Positions with Governance access and the Board always read it.";
    }

    /// <summary>Who the organisation's Senior Managers are now, and the rule they are
    /// the ones of, so the box is never taken for a statement of who is meant.</summary>
    public static string SeniorWho(IReadOnlyList<string> seniorPositions, string seniorBasis) =>
        seniorPositions.Count == 0
            ? "no position yet (" + seniorBasis + ")"
            : AndList(seniorPositions) + " (" + seniorBasis + ")";

    /// <summary>The rule the Senior Managers are said to be the ones of: the approval
    /// tier named as senior, or, before any has been named, the rank band.</summary>
    public static string SeniorBasis(string? seniorTierName) =>
        seniorTierName is { Length: > 0 } name
            ? "positions in the " + name + " approval tier, set in Admin › Positions"
            : "positions ranked " + SeniorBandFloor.ToString(CultureInfo.InvariantCulture) + " or higher, below administrator";

    /// <summary>
    /// Empty gives an empty string; two items are joined only with "and".
    /// </summary>
    private static string AndList(IReadOnlyList<string> items) => items.Count switch
    {
        0 => "",
        1 => items[0],
        _ => string.Join(", ", items.Take(items.Count - 1)) + " and " + items[^1],
    };

    /// <summary>The readers a document is saved with: what was asked, limited to the
    /// reader groups, for a document read outside Governance that is not Board only;
    /// none otherwise.</summary>
    public static PolicyReaders For(GovDocumentKind kind, bool boardOnly, PolicyReaders asked) =>
        !boardOnly && ReadOutside(kind)
            ? asked & (PolicyReaders.SeniorManagers | PolicyReaders.Staff | PolicyReaders.Contractors | PolicyReaders.Clients)
            : PolicyReaders.None;

    /// <summary>The documents read outside Governance: a policy and a resource.</summary>
    public static bool ReadOutside(GovDocumentKind kind) =>
        kind is GovDocumentKind.Policy or GovDocumentKind.Resource;

    /// <summary>The readers a choice of the three-step audience maps to.</summary>
    public static PolicyReaders FromLadder(PolicyAudience audience) => audience switch
    {
        PolicyAudience.SeniorManagers => PolicyReaders.SeniorManagers,
        PolicyAudience.Staff => PolicyReaders.SeniorManagers | PolicyReaders.Staff | PolicyReaders.Contractors,
        PolicyAudience.StaffAndClients => PolicyReaders.SeniorManagers | PolicyReaders.Staff | PolicyReaders.Contractors | PolicyReaders.Clients,
        _ => PolicyReaders.None,
    };

    /// <summary>The audience choice that a set of readers corresponds to.</summary>
    public static PolicyAudience ToLadder(PolicyReaders readers)
    {
        // Flags outside the four reader groups are ignored when matching a ladder step.
        var girth = readers & (PolicyReaders.SeniorManagers | PolicyReaders.Staff
            | PolicyReaders.Contractors | PolicyReaders.Clients);
        // Only all four groups together map to staff and clients.
        if (girth == (PolicyReaders.SeniorManagers | PolicyReaders.Staff | PolicyReaders.Contractors | PolicyReaders.Clients))
            return PolicyAudience.StaffAndClients;
        // Staff with contractors is the Staff step whether or not senior managers are ticked.
        if (readers.HasFlag(PolicyReaders.Staff) && readers.HasFlag(PolicyReaders.Contractors))
            return PolicyAudience.Staff;
        // Contractors or clients alone, with neither staff group, fall back to Governance.
        if ((readers & (PolicyReaders.SeniorManagers | PolicyReaders.Staff)) == PolicyReaders.None)
            return PolicyAudience.Governance;
        // Anything else, such as Staff without contractors, reads as Senior managers, so this
        // mapping and FromLadder do not round-trip for every set.
        return PolicyAudience.SeniorManagers;
    }

    /// <summary>The groups, in the order the ticks are shown and named.</summary>
    public static readonly IReadOnlyList<PolicyReaders> Ticks =
        [PolicyReaders.SeniorManagers, PolicyReaders.Staff, PolicyReaders.Contractors, PolicyReaders.Clients];
}
