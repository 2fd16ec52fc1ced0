/*
 * Immutable records for UI usage signals: a batch of screen entries for one app version over a UTC
 * window, per-screen counter rows with item breakdowns and unused controls, and per-control unused
 * summaries.
 */
namespace Raldalio.Application.DTOs.Management;

public sealed record UiSignalBatch(
    Guid BatchId,
    DateTime FromUtc,
    DateTime ToUtc,
    string App,
    string AppVersion,
    IReadOnlyList<UiSignalEntry> Screens);

public sealed record UiSignalScreenRow(
    string Screen,
    int Visits,
    int DeadClicks,
    int RepeatClicks,
    int Errors,
    int Undone,
    int BackAndForth,
    int Searches,
    int EmptySearches,
    int UnpickedSearches,
    int Presses,
    int Unused,
    IReadOnlyList<UiSignalItemRow> Items,
    IReadOnlyList<string> UnusedControls)
{
    /// <summary>
    /// Sums only the seven problem counters, leaving out Visits, Searches, Presses and Unused; 2
    /// dead clicks, 1 repeat click and 3 empty searches give 5.
    /// </summary>
    public int Friction => DeadClicks + RepeatClicks + Errors + Undone + BackAndForth
                         + EmptySearches + UnpickedSearches;
}

public sealed record UiSignalItemRow(
    string Kind,
    string Item,
    string Detail,
    int Hits,
    int Empty,
    int Unpicked);

public sealed record UiUnusedRow(
    string Control,
    int Screens,
    string FirstScreen,
    DateTime LastSeenUtc);
