using System;
using System.Collections.Generic;
using System.Globalization;
using Raldalio.Core.Time;

namespace Raldalio.Core.Property
{
    /// <summary>
    /// Business words for the Property hub — pure, so one line says the same everywhere it is shown.
    /// </summary>
    public static class PropertyRules
    {
        /// <summary>The window a date is flagged in before it lapses — the WoF check, the rego, and
        /// an insurance renewal each say "due soon" from the same number of days before.</summary>
        public const int DueWithinDays = 30;

        /// <summary>A repair out this many days or longer gets a second glance before it is taken on.</summary>
        public const int LongRepairDays = 30;

        /// <summary>How many days ahead a booking is allowed.</summary>
        public const int BookAheadDays = 28;

        /// <summary>The earliest hour a day out may start.</summary>
        public const double FirstHour = 6;

        /// <summary>The start and the end of a working day, by the hour.</summary>
        public const int DayStartHour = 7;
        /// <summary>
        /// Working-day bounds; day-out bounds are FirstHour and LastHour, which are wider.
        /// </summary>
        public const int DayEndHour = 19;

        /// <summary>The latest hour a day out may run to.</summary>
        public const double LastHour = 22;

        public static string Day(DateTime d) => d.ToString("d MMM yyyy", Words);
        /// <summary>
        /// A moment in NZ words. A moment stored at midday is a picked date and is shown as it is;
        /// any other moment goes through NzStamp, which turns it into NZ time.
        /// </summary>
        public static string Stamp(DateTime d, string format = "d MMM yyyy")
            => d.TimeOfDay == PickedNoon ? d.ToString(format, Words) : NzStamp.ToStamp(d, format);
        public static string DayShort(DateTime d) => d.ToString("ddd d MMM", Words);
        public static string Time(DateTime t)
            => $"{(t.Hour % 12 == 0 ? 12 : t.Hour % 12)}:{t.Minute:00} {(t.Hour < 12 ? "am" : "pm")}";

        /// <summary>Calendar days from today out to <paramref name="d"/>: zero today, negative past.
        /// Calendar days rather than whole 24-hour periods, so a date reads one day out from
        /// mid-evening rather than rounding down to "today".</summary>
        public static int DaysFrom(DateTime today, DateTime d) => (int)Math.Round((d.Date - today.Date).TotalDays);

        /// <summary>Plain words for how long ago something lapsed, good out to months rather than
        /// days. Day by day up to a fortnight, then whole weeks, then months and years.</summary>
        public static string Span(DateTime today, DateTime since)
        {
            // Negative means since is in the future; with days < 1 that, like the same day, reads
            // "today".
            var days = -DaysFrom(today, since);
            if (days < 1)    return "today";
            if (days < 14)   return days + (days == 1 ? " day" : " days");
            // From 14 to 60 days this reads in weeks, rounded: 20 days gives 3 weeks.
            if (days < 61)   return ((int)Math.Round(days / 7d)) + " weeks";
            // 30.44 is about the average month length: 400 days gives 13 months, which reads "1
            // year 1 month".
            var months = (int)Math.Floor(days / 30.44);
            var years = months / 12;
            var remainder = months % 12;
            if (years == 0)  return months + " months";
            return years + (years == 1 ? " year" : " years")
                 + (remainder > 0 ? " " + remainder + (remainder == 1 ? " month" : " months") : "");
        }

        /// <summary>
        /// A date on the screen saying where it stands: lapsed (error), due today or within the
        /// window (warn), and the date itself otherwise. One implementation behind the rego stamp,
        /// the WoF stamp and a policy's renewal, so the three cannot read a day differently.
        /// </summary>
        public static (string Text, string Tone) Due(DateTime today, DateTime date)
        {
            var days = DaysFrom(today, date);
            // A date that has passed is an error by the next day; the date itself reads "due
            // today".
            if (days < 0) return ($"Lapsed {Day(date)}", "error");
            if (days == 0) return ("Due today", "warn");
            // Warn covers 1 to 30 days out, both ends included; day 31 shows only the date.
            if (days <= DueWithinDays) return ($"Due in {days} {(days == 1 ? "day" : "days")}", "warn");
            return (Day(date), "");
        }

        /// <summary>
        /// Why a vehicle is not on hire on a day, named as the thing it is rather than by a status
        /// code: off the books, out being repaired, or with WoF or registration lapsed. Null when
        /// it is free.
        /// </summary>
        public static string CarBlock(bool repairing, bool disposed, DateTime? wof, DateTime? rego, DateTime day)
        {
            // Checks run in order, so disposal is named ahead of a repair, and a repair ahead of a
            // lapsed date.
            if (disposed) return "Disposed";
            if (repairing) return "Repairing";
            // A WoF or rego date that runs out on the day itself still counts as valid on that
            // day.
            if (wof.HasValue && wof.Value.Date < day.Date) return "WoF lapsed";
            if (rego.HasValue && rego.Value.Date < day.Date) return "Registration lapsed";
            return null;
        }


        /// <summary>Whether two booking windows overlap. One implementation behind the new-booking
        /// guard, the edit guard and the swap picker, so the three cannot drift on what "clashes"
        /// means.</summary>
        public static bool Overlaps(DateTime aStart, DateTime aEnd, DateTime bStart, DateTime bEnd)
            => aStart < bEnd && bStart < aEnd;

        /// <summary>
        /// How long a day out runs, in words — so the length is never a guess at mental arithmetic
        /// on a screen that already has two times in it. A length that does not run forward names
        /// that rather than printing zero.
        /// </summary>
        public static string Length(DateTime start, DateTime end)
        {
            if (end <= start) return "Ends before it starts";
            if (start.Date == end.Date)
            {
                // The cast truncates, so any seconds are dropped: 59.9 minutes reads "59 minutes".
                var minutes = (int)(end - start).TotalMinutes;
                if (minutes < 60) return $"{minutes} minutes";
                var hours = minutes / 60d;
                // Hours show at most one decimal: 90 minutes reads "1.5 hours" and 100 minutes
                // reads "1.7 hours".
                return (hours % 1 == 0 ? ((int)hours).ToString(CultureInfo.InvariantCulture)
                                       : hours.ToString("0.#", CultureInfo.InvariantCulture))
                     + (hours == 1 ? " hour" : " hours");
            }
            // Counts calendar days crossed, not 24-hour periods: 23:00 to 01:00 the next day reads
            // "1 day".
            var nights = (end.Date - start.Date).Days;
            return $"{nights} {(nights == 1 ? "day" : "days")}, back {DayShort(end)} {Time(end)}";
        }

        /// <summary>
        /// The office a place name means, from the offices the account can see — null when it names
        /// none, so a name that means nothing asks rather than guessing. The office's own word
        /// counts first; then the words a region is usually called instead — "North Shore" for
        /// Albany, "Waikato" for Hamilton — so either form of an office's name lands on it.
        /// </summary>
        public static int? OfficeFromText(string text, IEnumerable<(int Id, string Name)> offices)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var lower = text.ToLowerInvariant();
            foreach (var (id, name) in offices)
            {
                // Matching is by substring with the first match winning, so office order matters
                // when one name sits inside another; a name that is only " Office" gives an empty
                // key and is skipped.
                var key = name.Replace(" Office", "", StringComparison.OrdinalIgnoreCase).Trim().ToLowerInvariant();
                if (key.Length > 0 && lower.Contains(key)) return id;
                if (key == "albany" && lower.Contains("north shore")) return id;
                if (key == "hamilton" && lower.Contains("waikato")) return id;
            }
            return null;
        }

        /// <summary>
        /// A vehicle's registration from its display identifier: everything before the first space,
        /// bracket or dash.
        /// </summary>
        public static string PlateOf(string ident)
        {
            var s = ident.Trim();
            // A cut at position 0 would give an empty plate, so then the whole trimmed string is
            // kept.
            var cut = s.IndexOfAny(new[] { ' ', '(', '-' });
            return cut > 0 ? s.Substring(0, cut) : s;
        }

        private static readonly CultureInfo Words = CultureInfo.InvariantCulture;

        private static readonly TimeSpan PickedNoon = TimeSpan.FromHours(12);
    }
}
