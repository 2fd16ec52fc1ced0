using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Property
{
    /// <summary>
    /// How a booking repeats, decided once, here. Every repeated booking is its own booking, and
    /// nothing groups them back together.
    /// </summary>
    public static class PropertyRepeatRules
    {
        /// <summary>The most bookings one repeat may make.</summary>
        public const int Most = 120;

        /// <summary>
        /// Text shown when a booking that spans days is asked to repeat; MayRepeat is the test
        /// behind it.
        /// </summary>
        public const string OneDayOnly = "A booking that runs over more than one day does not repeat.";

        /// <summary>How far ahead a repeat is taken when the rule never ends, so it can never run
        /// away with itself.</summary>
        public static DateTime Horizon(DateTime first) => first.Date.AddYears(1);

        /// <summary>How the pattern runs out: an end date, a count of bookings, or not at all, and
        /// never past the horizon. Shared with the roster, so a repeat of a shift and a repeat of a
        /// booking never run out differently.</summary>
        public static IReadOnlyList<DateTime> Days(DateTime first, SeriesRuleType rule, int interval, byte weekDays,
                                                   byte? dayOfMonth, byte? weekOfMonth, byte? month,
                                                   DateTime? endDate, int? count)
            => RepeatDates.Days(first, rule, interval, weekDays, dayOfMonth, weekOfMonth, month,
                                endDate, count, Most, Horizon(first));

        /// <summary>A booking that runs on into another day has no pattern to fall across dates:
        /// only a booking made within a day may repeat.</summary>
        public static bool MayRepeat(DateTime start, DateTime end) => start.Date == end.Date;

        /// <summary>The line that tells someone, before they commit to it, what the pattern makes:
        /// each its own booking, with how they end said too, so a pattern that runs on forever is
        /// not confirmed blind.</summary>
        public static string MakesLine(IReadOnlyList<DateTime> days, bool keepsGoing)
        {
            // Covers both an empty pattern and one that yields only the first date.
            if (days.Count <= 1) return "Only this booking falls in the repeat.";
            return $"Makes {days.Count} bookings, each its own, the last on "
                 + $"{Short(days[days.Count - 1])}"
                 + (keepsGoing ? ": a repeat that keeps going is made a year ahead." : ".");
        }

        /// <summary>The result of a repeat written in, stated once: how many bookings were made, and
        /// which dates could not take the car the booking came with — null when none of that
        /// happened.</summary>
        public static string? BookedLine(int booked,
                                         IReadOnlyList<(DateTime Day, string Was)> swapped,
                                         IReadOnlyList<DateTime> skipped)
        {
            // A repeat where every date took its own car says nothing, even though bookings were
            // made.
            if (swapped.Count == 0 && skipped.Count == 0) return null;

            var lines = new List<string> { $"{booked} {(booked == 1 ? "booking" : "bookings")} made." };
            if (swapped.Count > 0)
                lines.Add("Another car where yours was taken: "
                          + string.Join(", ", swapped.Select(s => Short(s.Day) + " " + s.Was)) + ".");
            if (skipped.Count > 0)
                lines.Add("No pool car was free on " + string.Join(", ", skipped.Select(Short))
                          + ", so " + (skipped.Count == 1 ? "that date was" : "those dates were") + " skipped.");
            return string.Join(" ", lines);
        }

        /// <summary>What one booking's words say it is of how many: "Booking 2 of 4".</summary>
        public static string PlaceWords(int index, int of) => $"Booking {index} of {of}";

        /// <summary>
        /// Invariant culture, so the day and month names read the same whatever the server's
        /// locale.
        /// </summary>
        private static string Short(DateTime d) => d.ToString("ddd d MMM", CultureInfo.InvariantCulture);

        /// <summary>What a change to a repeat did: how many bookings were changed, which dates went
        /// to another car, and which dates no pool car was free at the new times, so those bookings
        /// stay as they were — null when none of that happened.</summary>
        public static string? ChangedLine(int changed,
                                          IReadOnlyList<(DateTime Day, string Was)> swapped,
                                          IReadOnlyList<DateTime> left)
        {
            // Like BookedLine, a change that went cleanly on every date gives no line.
            if (swapped.Count == 0 && left.Count == 0) return null;

            var lines = new List<string> { $"{changed} {(changed == 1 ? "booking" : "bookings")} changed." };
            if (swapped.Count > 0)
                lines.Add("Another car where yours was taken: "
                          + string.Join(", ", swapped.Select(s => Short(s.Day) + " " + s.Was)) + ".");
            if (left.Count > 0)
                lines.Add("No pool car was free at the new times on " + string.Join(", ", left.Select(Short))
                          + ", so " + (left.Count == 1 ? "that booking stays" : "those bookings stay")
                          + " as " + (left.Count == 1 ? "it was" : "they were") + ".");
            return string.Join(" ", lines);
        }

    }
}
