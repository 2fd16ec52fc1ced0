using Raldalio.Core.Enums;

namespace Raldalio.Core.Services;

/// <summary>
/// The transfer pair, stated as one value that either names a successor or does not.
/// </summary>
public static class ServiceTransferPairRules
{
    /// <summary>Whether records already exist that would be changed by retargeting the pair.</summary>
    public static bool IsLocked(int exitsWritten) => exitsWritten > 0;

    /// <summary>
    /// The note shown once the pair is locked, and the reason a save is refused.
    /// </summary>
    public static string LockedNote(string typeName, string? successorName, int exitsWritten)
        => $"{exitsWritten:N0} {(exitsWritten == 1 ? "exit has" : "exits have")} been recorded as a transfer "
           + $"out of {typeName}. Those records mean “transferred to {successorName ?? "the successor"}”, so the pair is "
           + "fixed from here — changing it would rewrite what they say.";

    /// <summary>
    /// Whether a candidate successor is worth offering. A type cannot hand off to itself, and a retired
    /// type is not somewhere a line can be sent.
    /// </summary>
    public static bool MayBeSuccessor(int typeId, int candidateId, bool candidateIsRetired)
        => candidateId != typeId && !candidateIsRetired;

    /// <summary>
    /// Whether a successor belongs to the same service as the type being set up, once each setup
    /// category is read as the service it sets up.
    /// </summary>
    public static bool IsSetUpHandover(ServiceCategory type, ServiceCategory successor)
        => ServiceOf(type) == ServiceOf(successor);

    /// <summary>
    /// The line describing where a type transfers into, or <c>null</c> when no successor is named.
    /// </summary>
    public static string? PairLine(string? successorName)
        => successorName is { Length: > 0 } ? "Transfers into " + successorName : null;

    /// <summary>
    /// The sentence saying why a change cannot be made — or <c>null</c> when it can.
    /// </summary>
    public static string? Refuse(in PairChange change)
    {
        // The no-op check comes first so that re-saving the same pair is reported as unchanged
        // even when the pair is locked. A null Current equal to a null Wanted means clearing an
        // already empty pair.
        if (change.Wanted == change.Current)
            return change.Current is not null
                ? change.TypeName + " already transfers into that service."
                : change.TypeName + " already transfers into nothing.";
        // Once any exit is recorded, every change is refused here, including clearing the
        // successor, because the recorded exits would then point nowhere.
        if (IsLocked(change.ExitsWritten))
            return LockedNote(change.TypeName, change.CurrentName, change.ExitsWritten)
                   + " Retire this service type and declare the pair on the one that replaces it.";
        // Clearing an unlocked pair needs no further checks, since there is no target to validate.
        if (change.Wanted is not { } chosen)
            return null;
        // The self-transfer check comes before the existence check, so an id that matches the type
        // itself gets the specific sentence rather than a "not a service type" one.
        if (chosen == change.TypeId)
            return "A service cannot transfer into itself. A transfer moves the support to a different "
                   + "service, which is what makes the two lines readable as one episode.";
        // WantedName is only read after this point, so it is used only for a type known to exist.
        if (!change.WantedExists)
            return "That is not a service type in this tenant.";
        return change.WantedIsRetired
            ? change.WantedName + " is retired, so no line could be created on it. Bring it back first."
            : null;
    }

    /// <summary>
    /// The service a category belongs to: SIL and SIL setup collapse to one service, and QUAVAVAN and its
    /// setup to the other.
    /// </summary>
    private static ServiceCategory ServiceOf(ServiceCategory category) => category switch
    {
        ServiceCategory.SILSetup => ServiceCategory.SIL,
        ServiceCategory.QUAVAVANSetup => ServiceCategory.QUAVAVAN,
        _ => category,
    };

    /// <summary>
    /// Everything the checks need, gathered once so the rule is testable apart from its inputs.
    /// </summary>
    public readonly record struct PairChange(
        int TypeId,
        string TypeName,
        int? Current,
        int? Wanted,
        string? CurrentName = null,
        string? WantedName = null,
        bool WantedExists = false,
        bool WantedIsRetired = false,
        int ExitsWritten = 0);
}
