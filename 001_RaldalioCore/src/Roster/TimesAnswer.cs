/*
 * Records carrying a timesheet answer: per-day entries with a kind and minute range, plus lunch
 * details.
 */
namespace Raldalio.Core.Roster;

public sealed record TimesDay(int Day, TimesDayKind Kind, int FromMinutes = 0, int ToMinutes = 0);

public sealed record TimesAnswer(
    IReadOnlyList<TimesDay> Days,
    LunchChoice? Lunch,
    string? SplitNote = null,
    bool LunchMix = false,
    string? LunchNote = null);
