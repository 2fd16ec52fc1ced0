using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// The decisions around where a note may travel. No queries, no state - given the inputs it
/// says what is true, so the unit tests are exact rather than structural.
/// </summary>
public static class NoteTierRules
{
    /// <summary>
    /// The widest rank there is; no tier rank sits below it.
    /// </summary>
    public const int WidestRank = 1;

    /// <summary>
    /// The widest rank an author may reach - their position's service tier, or all of them when
    /// they carry full service access.
    /// </summary>
    public static int Reach(int? positionTierRank, bool fullAccess) =>
        fullAccess ? int.MaxValue : Math.Max(positionTierRank ?? WidestRank, WidestRank);

    /// <summary>Whether a note at this rank may be seen, given the reach of the person looking.</summary>
    public static bool CanRead(int noteRank, int reach, bool isAuthor) =>
        isAuthor || noteRank <= reach;

    /// <summary>Whether a note may be created at this rank.</summary>
    public static bool CanWriteAt(int tierRank, int reach) =>
        tierRank >= WidestRank && tierRank <= reach;

    /// <summary>
    /// Whether the writer is offered the choice of where the note lands - only when there is
    /// somewhere to choose between, which is why a thin organisation never sees the option at all.
    /// </summary>
    public static bool OffersChoice(IEnumerable<int> tierRanks, int reach) =>
        tierRanks.Count(r => CanWriteAt(r, reach)) > 1;

    /// <summary>
    /// Whether a note's subject, date, body and view status may be changed - only by its author,
    /// or by the organisation's general manager.
    /// </summary>
    public static bool CanChange(bool isAuthor, bool isGeneralManager) =>
        isAuthor || isGeneralManager;

    /// <summary>
    /// The view status a note is given. A note on the widest tier keeps its current status when it
    /// was already there, and is public otherwise; any other note is for management only.
    /// </summary>
    public static NoteViewStatus ProjectViewStatus(bool widest, bool wasWidest, NoteViewStatus? current)
    {
        // A note below the widest tier is always set to management-only, whatever status it had
        // before.
        if (!widest)
        {
            return NoteViewStatus.ManagementOnly;
        }

        // The current status is kept only when the note was already at the widest tier and has a
        // status. A null current status falls back to Public, and so does a note just moved to the
        // widest tier.
        return wasWidest && current is { } existing ? existing : NoteViewStatus.Public;
    }

    /// <summary>The line that stands for a deleted note, naming who wrote it.</summary>
    public static string DeletedLine(string authorName) => "Written by " + authorName;
}
