using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The open shift screen's wording and sums, kept apart from the drawing, so its sentences can be
/// tuned in one place.
/// </summary>
public static class CoverBoard
{
  /// <summary>
  /// Invariant formatting keeps day names, month names and decimal points fixed in English whatever
  /// the browser's culture, which the English sentences around them rely on.
  /// </summary>
  private static readonly CultureInfo En = CultureInfo.InvariantCulture;
  /// <summary>How soon an open shift counts. The rail lists only that far off, and the count in the
  /// head says how many there are in all.</summary>
  public enum Range
  {
    /// <summary>The next seven days.</summary>
    Next7,
    /// <summary>The next fortnight.</summary>
    Next14,
    /// <summary>Everything open, however far off.</summary>
    All,
    /// <summary>The next seven days, under the name the pane starts on.</summary>
    Week = Next7,
  }

  /// <summary>The ranges in the order the toggle shows them, with the words each goes by.</summary>
  public static readonly IReadOnlyList<(Range Range, string Words)> Ranges =
  [
    (Range.Next7, "Next 7 days"),
    (Range.Next14, "Next 14 days"),
    (Range.All, "All")
  ];

  /// <summary>Most-urgent first, so the umbrella's first claim goes to the highest priority.</summary>
  public static readonly IReadOnlyList<CoverPriority> Priorities =
  [
    CoverPriority.Critical,
    CoverPriority.High,
    CoverPriority.Normal,
    CoverPriority.Low
  ];

  /// <summary>What the page says when a shift's place is withheld.</summary>
  public const string NotShown = "Not shown";

  /// <summary>The answers with the words a worker is shown, unanswered and already withdrawn being
  /// not an answer at all. In the order the colleagues read them.</summary>
  public static readonly IReadOnlyList<(CoverInterestState State, string Text)> Answers =
  [
    (CoverInterestState.Accepted, OfferState(CoverInterestState.Accepted).Text),
    (CoverInterestState.Offered, OfferState(CoverInterestState.Offered).Text),
    (CoverInterestState.NoResponse, OfferState(CoverInterestState.NoResponse).Text),
    (CoverInterestState.Declined, OfferState(CoverInterestState.Declined).Text),
    (CoverInterestState.Filled, OfferState(CoverInterestState.Filled).Text),
  ];

  /// <summary>The words a range goes by.</summary>
  public static string Label(Range r)
    => Ranges.First(x => x.Range == r).Words;

  /// <summary>If the shift starts in the range. Everything open is within it.</summary>
  public static bool InRange(ApptShiftCardDto seat, Range range, DateTime today) => range switch
  {
    Range.Next7 => seat.Start.Date < today.Date.AddDays(7),
    Range.Next14 => seat.Start.Date < today.Date.AddDays(14),
    _ => true
  };

  /// <summary>If it is one the umbrella needs: critical.</summary>
  public static bool IsCritical(ApptShiftCardDto seat)
    => seat.CoverPriority == CoverPriority.Critical;

  /// <summary>What is shown, soonest first. The head counts what was there before this, which is what
  /// the coordinator of cover looks at.</summary>
  public static IReadOnlyList<ApptShiftCardDto> Shown(
    IEnumerable<ApptShiftCardDto> seats, Range range, bool critical, DateTime today)
    => seats.Where(s => InRange(s, range, today) && (!critical || IsCritical(s)))
          .OrderBy(s => s.Start).ToList();

  /// <summary>The range the list is wound wide enough to cover, when the link or the record can reach
  /// a shift the list is not showing: the worker follows a copy they were sent, an offer to a shift a
  /// fortnight off, a link from last month. So the URL becomes all they can open rather than a
  /// nothing they lost a minute to. If it is within the fortnight it is not so far off after all.</summary>
  public static Range Widen(Range picked, ApptShiftCardDto seat, DateTime today)
    => InRange(seat, picked, today) ? picked
     : InRange(seat, Range.Next14, today) ? Range.Next14 : Range.All;

  /// <summary>The hours in the shown shifts, for the head. Zero when there are none to be in.</summary>
  public static string HoursToCover(IEnumerable<ApptShiftCardDto> seats)
    => seats.Sum(s => (s.End - s.Start).TotalHours).ToString("0.0", En) + " h to cover";

  /// <summary>The heading over a day's seats: they are read in days when the rail is followed down,
  /// and "2026-09-28" is not how a day is said anywhere else.</summary>
  public static string DayHead(DateTime day, DateTime today) => day.Date == today.Date
    ? "Today · " + day.ToString("ddd d MMM", En)
    : day.Date == today.Date.AddDays(1)
      ? "Tomorrow · " + day.ToString("ddd d MMM", En)
      : day.ToString("dddd d MMMM", En);

  /// <summary>How many are open, for the head.</summary>
  public static string SeatCount(int n) => n == 1 ? "1 open shift" : n.ToString(En) + " open shifts";

  /// <summary>A row's headline: the name of the one client a shift is for, and for a shift shared by
  /// several clients the group's name, or "Shared shift", with the count of clients.</summary>
  public static string Title(ApptShiftCardDto seat, string kindName) => TitleCounts(seat)
    ? (seat.GroupName is { Length: > 0 } series ? series + " · " : "Shared shift · ") + ClientCount(seat).ToString(En) + " clients"
    : seat.Clients.FirstOrDefault()?.ClientName ?? kindName;

  /// <summary>How many clients the open shift is for: the few on it and the rest withheld as a number.</summary>
  public static int ClientCount(ApptShiftCardDto seat)
    => seat.Clients.Count + seat.OtherClients;

  /// <summary>If the headline counts clients: not client-side, at least two clients, and either a
  /// named group or at least two named clients.</summary>
  private static bool TitleCounts(ApptShiftCardDto seat) => !seat.ClientSide
    && ClientCount(seat) >= 2 && (seat.GroupName is { Length: > 0 } || seat.Clients.Count >= 2);

  /// <summary>A count of clients, or the rest of them left as a count rather than named.</summary>
  public static string Others(int n) => n.ToString(En) + " other client" + (n == 1 ? "" : "s");

  /// <summary>The clients the open shift is for, by name, for the row and the card alike. Null where the
  /// one name already said it: of the person, or of a group the title carries.</summary>
  public static string? ClientsLine(ApptShiftCardDto seat)
  {
    // A lone named client with no withheld others is already the headline. Client-side rows never
    // list names.
    if (seat.ClientSide || seat.Clients.Count < 2 && seat.OtherClients == 0) return null;
    var names = seat.Clients.Select(c => c.ClientName).ToList();
    // Withheld clients are added as a count after the names, such as "Ann · Bo · 3 other clients".
    if (seat.OtherClients > 0) names.Add(Others(seat.OtherClients));
    return string.Join(" · ", names);
  }

  /// <summary>Where the shift is, said short because only the length of it can follow it in the row.
  /// The name when there is one, else the part of the address before the first comma.</summary>
  public static string? PlaceShort(ApptShiftCardDto seat)
    => seat.PlaceName is { Length: > 0 } name ? name
     : seat.PlaceAddress?.Split(',')[0].Trim() is { Length: > 0 } street ? street : null;

  /// <summary>What a row is for: its type, and where it is if it is somewhere, with the other
  /// clients counted where the headline does not already count them.</summary>
  public static string Sub(ApptShiftCardDto seat, string kindName)
  {
    // PlaceShort returns null when it has neither a name nor a street, and the sub-line is then
    // just the kind.
    var what = PlaceShort(seat) is { } where ? kindName + " · " + where : kindName;
    // The withheld count appears here only when Title did not already fold it into "N clients", so
    // it is never said twice in a row.
    return seat.OtherClients > 0 && !seat.ClientSide && !TitleCounts(seat) ? what + " · " + Others(seat.OtherClients) : what;
  }

  /// <summary>The reason a shift is open, as the page wrote it; "Not yet filled" when it gave none.</summary>
  public static string Why(ApptShiftCardDto seat) => seat.OpenWhy is { Length: > 0 } w ? w : "Not yet filled";

  /// <summary>Colour of a chip or a text, mapped to the words the stylesheet colours.</summary>
  public enum Tone { None, Ok, Warn, Muted, Quiet = Muted }
  /// <summary>
  /// Tone.None gives no key, so the caller adds no colour class at all.
  /// </summary>
  public static string? ToneKey(Tone tone) => tone switch
  {
    Tone.Ok => "ok",
    Tone.Warn => "warn",
    Tone.Muted => "muted",
    _ => null
  };

  /// <summary>The offer line of a shift's own card: who asked for it, else who it is offered to with
  /// the time left, else whether offers were made at all.</summary>
  public static (string Text, Tone Tone) OfferLine(ApptShiftCardDto seat, DateTime now)
    => seat.AskedBy is { Length: > 0 } asked
      ? (asked + " asked for it", Tone.Ok)
      : seat.OfferedTo is { Length: > 0 } who
        && seat.OfferEndsAt is { } ends && CoverRules.LeftWords(ends - now) is { } left
        ? ("Offered to " + who + " · " + left, Tone.None)
      : seat.OffersMade > 0 ? ("No live offer", Tone.Warn) : ("Not offered", Tone.Warn);

  /// <summary>The same line, naming live offers from the offers of this shift. Callers without the
  /// offers fall back to <see cref="OfferLine(ApptShiftCardDto, DateTime)"/>.</summary>
  public static (string Text, Tone Tone) OfferLine(ApptShiftCardDto seat, DateTime now,
    IReadOnlyList<ApptOfferDto>? offers)
  {
    if (offers is null) return OfferLine(seat, now);
    if (seat.AskedBy is { Length: > 0 } asked) return (asked + " asked for it", Tone.Ok);
    // Offers with no deadline sort last, so live[0] is the one running out soonest, and its time
    // left is what the line shows.
    var live = offers.Where(o => OfferLive(o, now)).OrderBy(o => o.ExpiresAt ?? DateTime.MaxValue).ToList();
    // A live offer whose time left comes out empty or null gives no "Offered to" line, and the row
    // drops to the no-live-offer wording.
    if (live.Count > 0 && OfferLeft(live[0], now) is { Length: > 0 } left)
      return ("Offered to " + LiveNames(live) + " · " + left, Tone.None);
    // Offered, NoResponse and Withdrawn in the list count as offers once made even when OffersMade
    // is 0. Declined and Filled alone leave the shift reading "Not offered".
    return seat.OffersMade > 0 || offers.Any(o => o.State is CoverInterestState.Offered
      or CoverInterestState.NoResponse or CoverInterestState.Withdrawn)
      ? ("No live offer", Tone.Warn) : ("Not offered", Tone.Warn);
  }

  /// <summary>The first names of the workers with live offers, the unnamed counted as others;
  /// "someone" where no words come of it.</summary>
  public static string LiveNames(IReadOnlyList<ApptOfferDto> live)
  {
    // Unnamed workers and names that reduce to nothing are left out here, and the length
    // difference turns them into the count of others.
    var wish = live.Where(o => !o.Unnamed).Select(o => First(o.Name)).Where(n => n.Length > 0).ToList();
    return CoverRules.NamesWithOthers(wish, live.Count - wish.Count) ?? "someone";
  }

  /// <summary>When the next worth noticing happens to a list that was read at <paramref name="now"/>:
  /// the earliest moment a time left, counted in whole minutes, ticks down. Anything already over is
  /// left out; the caller's poll is what reaches past it afterwards. A list with nothing running out
  /// is not kept warm at all.</summary>
  public static DateTime? NextChange(IEnumerable<DateTime> ends, DateTime now)
  {
    DateTime? soonest = null;
    foreach (var end in ends)
    {
      // An end at exactly now counts as over here, the same way LapsedSince counts an end equal to
      // now as lapsed.
      if (end <= now) continue; // already over: nothing else is due before another read corrects it
      // Rounding up the minutes gives the figure a whole-minute countdown shows, so the shown
      // number drops by one at end minus (minutes - 1) minutes. With 2.5 minutes left it shows 3
      // and turns to 2 half a minute from now; with exactly 3 left it shows 3 and turns to 2 a
      // full minute from now.
      var minutes = (int)Math.Ceiling((end - now).TotalMinutes);
      // This moment is always after now and never after end, so an idle page wakes for the next
      // tick of the earliest-changing countdown and not for every second.
      var due = end - TimeSpan.FromMinutes(minutes - 1);
      if (soonest is null || due < soonest) soonest = due;
    }
    return soonest;
  }

  /// <summary>If any offer has run out since <paramref name="since"/>, through the moment of
  /// <paramref name="now"/>: what makes the page read the list again when what fell is the worker's
  /// own offer, and nothing of theirs changed.</summary>
  public static bool LapsedSince(IEnumerable<DateTime> ends, DateTime since, DateTime now)
    => ends.Any(e => e > since && e <= now);

  /// <summary>The priority as the coordinator of cover reads it. Standard is what goes unsaid
  /// elsewhere.</summary>
  public static string PriorityWords(CoverPriority? p) => p switch
  {
    CoverPriority.Critical => "Critical",
    CoverPriority.High => "High",
    CoverPriority.Low => "Low",
    _ => "Standard"
  };

  /// <summary>The class the stylesheet colours the priority by, where one is wanted.</summary>
  public static string? PriorityKey(CoverPriority? p) => p switch
  {
    CoverPriority.Critical => "crit",
    CoverPriority.Low => "low",
    _ => null
  };

  /// <summary>The eyebrow over the detail card: what kind of shift it is.</summary>
  public static string Eyebrow(string kindName) => "Open shift · " + kindName;

  /// <summary>The second line of the card's head: the day, the times and how long the shift runs.</summary>
  public static string DetailSub(ApptShiftCardDto seat)
    => seat.Start.ToString("dddd d MMMM", En) + " · " + RosterView.Span(seat.Start, seat.End) + " · " + Duration(seat.Start, seat.End);

  /// <summary>How long a shift runs, in hours: "7.5 h" on the half hour, "7.25 h" otherwise.</summary>
  public static string Duration(DateTime start, DateTime end)
  {
    // Rounding to two places first keeps floating-point noise from ever reaching the half-hour
    // test. A 7h30 shift gives "7.5 h" and a 7h15 shift gives "7.25 h"; 7h20 gives "7.33 h".
    var hours = Math.Round((end - start).TotalHours, 2);
    // The 1e-6 tolerance decides whether the rounded hours land on a half hour, since hours*2 may
    // be slightly off a whole number.
    return (Math.Abs(hours * 2 - Math.Round(hours * 2)) < 1e-6 ? hours.ToString("0.0", En) : hours.ToString("0.00", En)) + " h";
  }

  /// <summary>The place of an open shift: its name and its address, said on one line.</summary>
  public static string Place(ApptShiftCardDto seat)
  {
    // Distinct drops the address when it equals the name, so a place whose name and address are
    // the same text is shown once.
    var parts = new[] { seat.PlaceName, seat.PlaceAddress }.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToList();
    // With no place text at all, "Not shown" means the place was withheld for unlisted clients,
    // while "No place" means the shift has none.
    return parts.Count > 0 ? string.Join(" · ", parts) : PlaceWithheld(seat) ? NotShown : "No place";
  }

  /// <summary>If the shift has no place because it is for other clients whose place is not told,
  /// rather than genuinely at no place.</summary>
  public static bool PlaceWithheld(ApptShiftCardDto c)
    => string.IsNullOrWhiteSpace(c.PlaceName) && string.IsNullOrWhiteSpace(c.PlaceAddress)
       && c.OtherClients > 0 && !c.ClientSide;

  /// <summary>The shift's service types from each client's own; "None" where there are none.</summary>
  public static string ServiceType(ApptShiftCardDto seat)
  {
    var types = seat.Clients.Select(c => c.ServiceType).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList();
    return types.Count == 0 ? "None" : string.Join(", ", types);
  }

  /// <summary>How a shift repeats, in words; "Does not repeat" where it says nothing.</summary>
  public static string Repeats(ApptShiftCardDto seat)
    => seat.Repeats is { Length: > 0 } w ? w : "Does not repeat";

  /// <summary>Whose the seat was: the carer whose shift was vacated, where there is one.</summary>
  public static string? WasWhose(ApptShiftCardDto seat)
    => seat.VacatedWorkerName is { Length: > 0 } v ? "Was " + v + "'s" : null;

  /// <summary>A name in the page's first-name manner, where a full name is what it was given.</summary>
  public static string First(string name)
    => name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name;

  /// <summary>An answer in a worker's own words, with its tone.</summary>
  public static (string Text, Tone Tone) OfferState(CoverInterestState state) => state switch
  {
    CoverInterestState.Accepted => ("Asked for it", Tone.Ok),
    CoverInterestState.Offered => ("Offered", Tone.None),
    CoverInterestState.Declined => ("Declined", Tone.Warn),
    CoverInterestState.NoResponse => ("No answer", Tone.Warn),
    CoverInterestState.Filled => ("Filled", Tone.Ok),
    _ => ("Withdrawn", Tone.Muted)
  };

  /// <summary>What a row says of an offer: an unanswered offer that has run out reads as no answer.</summary>
  public static (string Text, Tone Tone) OfferState(ApptOfferDto offer, DateTime now)
    => OfferState(offer.State == CoverInterestState.Offered && !OfferLive(offer, now)
      ? CoverInterestState.NoResponse : offer.State);

  /// <summary>If an unanswered offer still has time to run; an offer with no deadline counts as live.</summary>
  public static bool OfferLive(ApptOfferDto offer, DateTime now)
    => offer.State == CoverInterestState.Offered && (offer.ExpiresAt is not { } exp || exp > now);

  /// <summary>How long a still-live offer has left: <c>null</c> once it is over, and
  /// <c>ApptOfferDto.Left</c> where it has no deadline.</summary>
  public static string? OfferLeft(ApptOfferDto offer, DateTime now)
    => OfferLive(offer, now)
      ? (offer.ExpiresAt is { } exp ? CoverRules.LeftWords(exp - now) : offer.Left)
      : null;

  /// <summary>A moment as the offer records it: "Thu 10 Sep 9:01 AM", for the time an offer was taken
  /// or turned down, said the way a worker reads a time and not as a run of digits.</summary>
  public static string OfferAt(DateTime at) => at.ToString("ddd d MMM", En) + " " + RosterView.Clock(at);

  /// <summary>The tone of a candidate's tier line: regulars ok, new ones a warning. The words carry
  /// the tier; colour only emphasises them.</summary>
  public static Tone TierTone(string tierWords)
    => tierWords.StartsWith("Regular with ", StringComparison.Ordinal) ? Tone.Ok
       : tierWords.StartsWith("New to ", StringComparison.Ordinal) ? Tone.Warn
       : Tone.None;

  /// <summary>The shift's own free words for a candidate with no clash: "Free 9-4".</summary>
  public static string FreeWords(ApptShiftCardDto seat) => "Free " + RosterView.Span(seat.Start, seat.End);

  /// <summary>The time left on a candidate's live offer: <c>null</c> when their offer has run out by
  /// <paramref name="now"/>, empty when they have no live offer, and the offer's own stored words
  /// where no moment is given.</summary>
  public static string? LeftFor(ApptCandidateDto candidate, IReadOnlyList<ApptOfferDto> offers, DateTime? now = null)
  {
    // A candidate whose own end time has already passed gets null, which CandidateAct shows as a
    // fresh Offer button. Having no matching Offered entry gives "" instead, which still shows as
    // Offered.
    if (candidate.OfferEndsAt is { } e && now is { } n && e <= n) return null;
    var offer = offers.FirstOrDefault(o => o.WorkerId == candidate.WorkerId && o.State == CoverInterestState.Offered);
    // Without a now, the offer's stored words are used as they are, even if the offer has since
    // run out.
    return offer is null ? "" : (now is { } t ? OfferLeft(offer, t) : offer.Left) ?? "";
  }

  /// <summary>The label for turning down a worker's ask.</summary>
  public static string TurnDownWords(string name) => "Turn down " + First(name) + "'s ask";

  /// <summary>The line saying what turning down the ask does.</summary>
  public static string TurnDownLine(string name) => First(name) + " is told the ask was not taken up, and moves to Not free for this shift.";

  /// <summary>A candidate's single button by their state and order state: an <see cref="Act.Offer"/>,
  /// showing as <see cref="Act.Offered"/> with its <c>Left</c> countdown, or <see cref="Act.Give"/>.</summary>
  public static (Act Action, string Words) CandidateAct(ApptCandidateDto candidate, string? left)
    => candidate.Asked ? (Act.Give, "Give it to " + First(candidate.Name))
       : left is null ? (Act.Offer, "Offer")
       : (Act.Offered, left.Length > 0 ? "Offered · " + left : "Offered");

  /// <summary>What a candidate's button does.</summary>
  public enum Act { Give, Offered, Offer }

  /// <summary>The umbrella: one ask, or the offer headroom at once, as worded and which ids the run
  /// should take.</summary>
  public sealed record Bulk(string Label, bool Give, IReadOnlyList<int> WorkerIds);

  /// <summary>The umbrella for a shift's shortlist. The first worker who asked for it outranks every
  /// offer. Otherwise it is the offer headroom given to the top that many who have no live offer yet.
  /// Null when there is nothing to say; an empty shortlist is not a button.</summary>
  public static Bulk? BulkOf(ApptCoverCandidatesDto candidates)
  {
    // An ask beats any room to offer: the umbrella gives the shift to the first asker even when
    // OfferRoom is 0.
    var asked = candidates.Candidates.FirstOrDefault(c => c.Asked);
    if (asked is not null) return new Bulk("Give it to " + First(asked.Name), true, [asked.WorkerId]);
    // The headroom is OfferRoom capped by OfferAtOnce. OfferAtOnce counts as at least 1 and the
    // result never falls below 0, so OfferRoom 5 with OfferAtOnce 3 gives 3, and OfferRoom 0 or
    // less gives 0, which leaves the umbrella null.
    var room = Math.Max(0, Math.Min(candidates.OfferRoom, Math.Max(1, candidates.OfferAtOnce)));
    // Only candidates without an offer end time count as free to offer, and Take keeps the
    // shortlist's own order, so "the top" means the first ones as the list ranks them.
    var take = candidates.Candidates.Where(c => c.OfferEndsAt is null).Take(room).ToList();
    return take.Count switch
    {
      0 => null,
      1 => new Bulk("Offer to " + First(take[0].Name), false, [take[0].WorkerId]),
      _ => new Bulk("Offer to the top " + take.Count.ToString(En), false, take.Select(c => c.WorkerId).ToList())
    };
  }

  /// <summary>What the shortlist's own turn-around is, said as the list asks: nothing while anyone is
  /// asked for it or there is room to offer, and the list's waiting words once there is not.</summary>
  public static string? Waiting(ApptCoverCandidatesDto candidates)
    => candidates.OfferRoom <= 0 && !candidates.Candidates.Any(c => c.Asked)
       && candidates.OfferWaiting is { Length: > 0 } w ? w : null;

  /// <summary>Whether a worker (by id) has declined this shift.</summary>
  public static bool Declined(int workerId, IReadOnlyList<ApptOfferDto> offers)
    => offers.Any(o => o.WorkerId == workerId && o.State == CoverInterestState.Declined);

  /// <summary>Keyboard over the states strip: Right/Down step one state on, Left/Up one back, cycling
  /// from the last to the first and from the first to the last; <c>null</c> where the key means
  /// nothing here.</summary>
  public static int? Step(string key, int count, int at) => count <= 0 ? null : key switch
  {
    "ArrowDown" or "ArrowRight" => (at + 1) % count,
    "ArrowUp" or "ArrowLeft" => (at - 1 + count) % count,
    _ => null,
  };

  /// <summary>Where the answer stands among <see cref="Answers"/>; the first where it is none of them.</summary>
  public static int AnswerStop(CoverInterestState? answer)
  {
    // A null answer, or a state not in Answers such as Withdrawn, matches nothing and falls
    // through to the first stop.
    for (var i = 0; i < Answers.Count; i++)
      if (Answers[i].State == answer) return i;
    return 0;
  }

  /// <summary>The shift being shown, found by its key, or for a "v" key by its series and day. Null
  /// when neither finds it.</summary>
  public static ApptShiftCardDto? Find(IEnumerable<ApptShiftCardDto> seats, string? key, int? seriesId, DateTime? occurrence)
  {
    // A null key finds nothing, even when a series and a day are given.
    if (key is null) return null;
    // The input is turned into a list when it is not one already, so a lazy sequence is run only
    // once across the two searches.
    var all = seats as IReadOnlyList<ApptShiftCardDto> ?? seats.ToList();
    // An exact key match always wins. The series and day fallback applies only to keys beginning
    // with 'v', and only when both the series id and the day are given. It compares dates only, so
    // the time of day on the occurrence is ignored.
    return all.FirstOrDefault(s => s.Key == key)
      ?? (key.StartsWith('v') && seriesId is { } sid && occurrence is { } day
        ? all.FirstOrDefault(s => s.SeriesId == sid && s.OccurrenceDate?.Date == day.Date)
        : null);
  }
}
