namespace Raldalio.Client.Appointments {

  /// <summary>How the timeline reaches beyond the days on screen: the window it opens on, how far it grows, and the reads it is fetched in.</summary>
  public static class TimelineScroll {
    /// <summary>Days read behind the anchor when the rota stage opens on it.</summary>
    public const int Before = 6;

    /// <summary>Days read ahead of the anchor.</summary>
    public const int After = 3;

    /// <summary>Days added per grow.</summary>
    public const int Grow = 4;

    /// <summary>Longest read the feed makes of one range, in days.</summary>
    public const int MaxRead = 14;

    /// <summary>Longest window, in days, the stage will hold at once.</summary>
    public const int MaxSpan = 42;

    /// <summary>The window the stage opens on, padded both ways around the anchor.</summary>
    public static (System.DateTime From, System.DateTime To) Opening(System.DateTime anchor) {
      return ShellWindow.Clip(anchor.Date.AddDays(-Before), anchor.Date.AddDays(After));
    }

    /// <summary>The widened window — grown on the side <c>dir</c> points to, and cut back on the other side when it would pass the longest span.</summary>
    public static (System.DateTime From, System.DateTime To) Grown(
        (System.DateTime From, System.DateTime To) range, int dir) {
      var from = range.From.Date;
      var to = range.To.Date;
      if (dir < 0) {
        from = ShellWindow.Clip(from.AddDays(-Grow), to).From;
        // Both ends count, so a difference of MaxSpan days is MaxSpan + 1 days held. The side not
        // grown is then pulled in to leave exactly MaxSpan days, from..from+41.
        if ((to - from).Days >= MaxSpan) to = from.AddDays(MaxSpan - 1);
      } else {
        to = ShellWindow.Clip(from, to.AddDays(Grow)).To;
        // This mirrors the trim above, keeping the newest MaxSpan days.
        if ((to - from).Days >= MaxSpan) from = to.AddDays(-(MaxSpan - 1));
      }
      return (from, to);
    }

    /// <summary>Whether a day is one the held window reads.</summary>
    public static bool Holds((System.DateTime From, System.DateTime To) range, System.DateTime day) {
      // Only dates are compared, so any time of day on either side is ignored.
      return day.Date >= range.From.Date && day.Date <= range.To.Date;
    }

    /// <summary>The reads a range is bought from, oldest first, each at most <see cref="MaxRead"/> days long.</summary>
    public static System.Collections.Generic.List<(System.DateTime From, System.DateTime To)> Reads(
        System.DateTime from, System.DateTime to) {
      var reads = new System.Collections.Generic.List<(System.DateTime From, System.DateTime To)>();
      // Thirty days from the 1st give reads of the 1st–14th, the 15th–28th and the 29th–30th. When
      // from is after to, the result is empty.
      for (var start = from.Date; start <= to.Date; start = start.AddDays(MaxRead)) {
        var end = start.AddDays(MaxRead - 1);
        reads.Add((start, end > to.Date ? to.Date : end));
      }
      return reads;
    }

    /// <summary>The reads to buy for the days of a want that are not already held.</summary>
    public static System.Collections.Generic.List<(System.DateTime From, System.DateTime To)> Missing(
        (System.DateTime From, System.DateTime To) want, System.Collections.Generic.IReadOnlySet<System.DateTime> held) {
      var missing = new System.Collections.Generic.List<(System.DateTime From, System.DateTime To)>();
      System.DateTime? start = null;
      // The loop runs one day past the want, and that extra day counts as held, so a gap reaching
      // the last day still gets flushed. For example, a want of the 1st to the 10th with the
      // 1st–3rd and the 8th held yields reads for the 4th–7th and the 9th–10th.
      for (var day = want.From.Date; day <= want.To.Date.AddDays(1); day = day.AddDays(1)) {
        var got = day > want.To.Date || held.Contains(day);
        if (!got && start == null) start = day;
        if (got && start != null) {
          // Each gap is split by Reads, so no single buy passes MaxRead days.
          missing.AddRange(Reads(start.Value, day.AddDays(-1)));
          start = null;
        }
      }
      return missing;
    }

    /// <summary>The shift cards of the rows that are variances, or of the rows still to check. Kept in time order, ties on their key.</summary>
    public static System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto> Jumps(
        Raldalio.Application.DTOs.AppointmentCentre.ApptReviewListDto list, bool variances) {
      System.Collections.Generic.IEnumerable<Raldalio.Application.DTOs.AppointmentCentre.ApptReviewRowDto> rows =
          list?.Rows ?? new System.Collections.Generic.List<Raldalio.Application.DTOs.AppointmentCentre.ApptReviewRowDto>();
      var hits = System.Linq.Enumerable.Where(rows, r => variances ? ReviewList.IsVariance(r) : ReviewList.ToCheck(r));
      var cards = System.Linq.Enumerable.Select(hits, r => r.Shift.Card);
      var ordered = System.Linq.Enumerable.ThenBy(
          System.Linq.Enumerable.OrderBy(cards, c => c.Start), c => c.Key, System.StringComparer.Ordinal);
      return System.Linq.Enumerable.ToList(ordered);
    }

    /// <summary>The shift after or before the one the eye is on; <c>dir</c> is 1 for the next, -1 the one before.
    /// Shifts starting at the same time are told apart by <paramref name="fromKey"/>; without it only a
    /// shift with a different start counts.</summary>
    public static Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto Next(
        System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto> visits,
        System.DateTime from, string fromKey, int dir) {
      // Both searches assume visits is in the order Jumps builds. LastOrDefault then gives the
      // nearest earlier shift, FirstOrDefault the nearest later one, and null when there is none.
      // A dir of zero is treated as previous.
      if (dir <= 0) {
        return System.Linq.Enumerable.LastOrDefault(visits, c =>
            c.Start < from || (c.Start == from && fromKey != null && System.StringComparer.Ordinal.Compare(c.Key, fromKey) < 0));
      }
      return System.Linq.Enumerable.FirstOrDefault(visits, c =>
          c.Start > from || (c.Start == from && fromKey != null && System.StringComparer.Ordinal.Compare(c.Key, fromKey) > 0));
    }
  }
}
