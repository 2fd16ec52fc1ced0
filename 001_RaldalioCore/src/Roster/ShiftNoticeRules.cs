namespace Raldalio.Core.Roster;

/// <summary>
/// One worker and the line a move of a shift says to them, and where the alert opens
/// for that worker: their own shift, or the roster.
/// </summary>
public sealed record ShiftNotice(int Worker, string Line, ShiftNoticeOpens Opens);

/// <summary>
/// Each worker gets at most one notice per call, and no notice is ever addressed to a null worker.
/// </summary>
public static class ShiftNoticeRules
{
    /// <summary>
    /// What moving one shift, in time or to a place, tells the workers concerned.
    /// <c>null</c> is no worker — an open shift taken is given to nobody yet, and one
    /// picked up is taking work from nobody. A move that changes neither person, times
    /// nor place says nothing.
    /// </summary>
    public static IReadOnlyList<ShiftNotice> ForEdit(
        int? wasWorker,
        int? nowWorker,
        DateTime wasStart,
        DateTime wasEnd,
        DateTime nowStart,
        DateTime nowEnd,
        bool newPlace)
    {
        // Nullable equality: two nulls are equal, so an open shift that stays open takes this
        // branch and returns nothing.
        if (wasWorker == nowWorker)
        {
            // SameWorker: nothing to say when the shift did not move either — a save that
            // changed nothing must not land in a worker's inbox unread.
            if (nowWorker is not { } salut)
            {
                return [];
            }

            // A change of end alone counts as moved, but the line is built from the start it had
            // before plus the new times.
            var moved = wasStart != nowStart || wasEnd != nowEnd;
            if (!moved && !newPlace)
            {
                return [];
            }

            return
            [
                new ShiftNotice(
                    salut,
                    NotificationKinds.ShiftMovedLine(wasStart, moved ? nowStart : null, moved ? nowEnd : null, newPlace),
                    ShiftNoticeOpens.Shift),
            ];
        }

        // ChangedHands: one notice for the worker given the shift, which opens on the
        // shift, and one for the worker it was taken from, which opens on the roster.
        var notices = new List<ShiftNotice>();
        if (nowWorker is { } given)
        {
            // The given worker is listed first, the worker it was taken from second.
            notices.Add(new ShiftNotice(given, NotificationKinds.ShiftGivenLine(nowStart), ShiftNoticeOpens.Shift));
        }

        if (wasWorker is { } taken)
        {
            notices.Add(new ShiftNotice(taken, NotificationKinds.ShiftTakenLine(wasStart), ShiftNoticeOpens.Roster));
        }

        return notices;
    }

    /// <summary>
    /// What regenerating a shift series from a date tells the workers concerned. When
    /// the person changed, the newly given and the taken off each get the series line;
    /// when the person did not, they get a line only if times, days or place changed.
    /// </summary>
    public static IReadOnlyList<ShiftNotice> ForSeriesEdit(
        int? wasWorker,
        int? nowWorker,
        DateTime from,
        string wasTimes,
        string nowTimes,
        string wasDays,
        string nowDays,
        bool newPlace)
    {
        // Here too two nulls count as the same worker, so a series left open notifies nobody.
        if (wasWorker == nowWorker)
        {
            if (nowWorker is not { } salut)
            {
                return [];
            }

            // Times and days are compared as the exact text passed in, so the same times formatted
            // differently count as changed.
            var timesChanged = !string.Equals(wasTimes, nowTimes, StringComparison.Ordinal);
            var daysChanged = !string.Equals(wasDays, nowDays, StringComparison.Ordinal);
            if (!timesChanged && !daysChanged && !newPlace)
            {
                return [];
            }

            // Only the face that changed is named, not both in full when only one moved.
            return
            [
                new ShiftNotice(
                    salut,
                    NotificationKinds.ShiftsChangedFromLine(
                        from,
                        timesChanged ? nowTimes : null,
                        daysChanged,
                        newPlace),
                    ShiftNoticeOpens.Roster),
            ];
        }

        // Unlike a single shift, both notices for a series open on the roster, since no one shift
        // stands for the series.
        var notices = new List<ShiftNotice>();
        if (nowWorker is { } given)
        {
            notices.Add(new ShiftNotice(given, NotificationKinds.ShiftsGivenFromLine(from), ShiftNoticeOpens.Roster));
        }

        if (wasWorker is { } taken)
        {
            notices.Add(new ShiftNotice(taken, NotificationKinds.ShiftsTakenFromLine(from), ShiftNoticeOpens.Roster));
        }

        return notices;
    }
}
