/*
 * Turns facts about a departing person into an ordered list of offboarding checks, with one set
 * for clients and another for staff. It then reads that list back as a finished flag, a short
 * holding status and the checks worth showing. Checks builds the list from OffboardingFacts,
 * today's date and a claims window length, and Holding depends on the order Checks adds them in.
 * FinishEarlyRefusal and ManagerOutstanding read the facts directly rather than the checks.
 */
namespace Raldalio.Core.People;

/// <summary>
/// ByHand is true only when a tick, not the facts, made the check done; TickKey holds the key for
/// every check built through Hand and is null for the rest.
/// </summary>
public sealed record OffboardingCheck(string Key, string Name, OffboardingCheckState State, string Line, bool ByHand, string? TickKey);

public static class OffboardingRules
{
  public static readonly IReadOnlyList<(string Key, string Name)> FinishReasons = new[]
  {
    ("outside", "Settled outside Raldalio"),
    ("nothing-more", "Nothing more will come in"),
    ("in-error", "Left in error, record closed"),
    ("other", "Something else"),
  };

  public const string Leave = "leave";

  public const string Waiting = "waiting";

  /// <summary>
  /// NotNeeded counts the same as Done, so only an Open check holds offboarding back; an empty list
  /// counts as finished.
  /// </summary>
  public static bool Finished(IEnumerable<OffboardingCheck> checks)
  {
    return checks.All(c => c.State != OffboardingCheckState.Open);
  }

  /// <summary>
  /// Returns the first refusal message, or null when finishing early is allowed. Property still out
  /// is tested before the reason and note, so a person still holding items gets that message
  /// whatever else is missing. The note's length is measured after trimming, so 1000 characters
  /// with spaces around them still passes.
  /// </summary>
  public static string? FinishEarlyRefusal(OffboardingFacts f, string reason, string note)
  {
    if (f.PropertyOut.Count > 0)
    {
      return "Their property is still out (" + string.Join(", ", f.PropertyOut) + "). Return each item, or mark it lost, in Property first.";
    }

    if (FinishReasonName(reason) == null)
    {
      return "Choose why offboarding is finishing early.";
    }

    if (string.IsNullOrWhiteSpace(note))
    {
      return "Write a note: it is kept on their History and the Offboarding tab.";
    }

    if (note.Trim().Length > NoteMax)
    {
      return $"The note is longer than {NoteMax} characters.";
    }

    return null;
  }
  public const int DefaultClaimsWindowMonths = 2;
  public const string Nasc = "nasc";

  public static readonly IReadOnlyList<int> ClaimsWindowChoices = new[] { 1, 2, 3, 6 };
  public const string ClaimsWindow = "claims-window";

  public const string Claims = "claims";

  public const string Property = "property";

  public const string FinishedEarly = "finished-early";
  public const string Room = "room";

  public const int NoteMax = 1000;

  public const string Services = "services";
  public const string Shifts = "shifts";
  public const string SignIn = "sign-in";
  public const string Bookings = "bookings";
  public const string TeamsLed = "teams";
  public const string Termination = "termination";

  /// <summary>
  /// Holds one entry for each key that Checks passes to Hand, so every check that can be ticked has
  /// a value here.
  /// </summary>
  public static readonly IReadOnlyDictionary<string, string> TickKeys = new Dictionary<string, string>
  {
    [Leave] = "PAYROLL_CONFIRM_TERMINATIONS",
    [Waiting] = "USERS_REQUEST_TERMINATION",
    [Claims] = "PAYMENTS_MARK_CLAIMED",
    [Nasc] = "SERVICES_EXIT",
  };
  /// <summary>
  /// 1 gives "1 month" and 3 gives "3 months".
  /// </summary>
  public static string MonthsWords(int months)
  {
    return months == 1 ? "1 month" : $"{months} months";
  }

  /// <summary>
  /// The time of day is dropped before months are added, and AddMonths clamps to the month's last
  /// day: leaving on 31 January with a 1-month window closes on the last day of February.
  /// </summary>
  public static DateTime WindowCloses(DateTime leftOn, int months)
  {
    return leftOn.Date.AddMonths(months);
  }
  /// <summary>
  /// An unknown key matches no entry, and the default tuple's Name is null, which
  /// FinishEarlyRefusal reads as no reason chosen.
  /// </summary>
  public static string FinishReasonName(string key)
  {
    return FinishReasons.FirstOrDefault(r => r.Key == key).Name;
  }

  /// <summary>
  /// Holding scans the checks in the order they are added here, so moving a call changes which open
  /// check names the status; the claims window is always added last.
  /// </summary>
  public static List<OffboardingCheck> Checks(OffboardingFacts f, DateTime today, int windowMonths)
  {
    var checks = new List<OffboardingCheck>();
    // Auto checks take their state from the facts alone and ignore ticks, so they cannot be marked
    // done by hand.
    void Auto(string key, string name, bool done, string doneLine, string openLine)
    {
      checks.Add(new OffboardingCheck(key, name, done ? OffboardingCheckState.Done : OffboardingCheckState.Open, done ? doneLine : openLine, false, null));
    }

    // A Hand check is done if the facts say so or a tick exists under its key. When the facts
    // already make it done, autoLine is shown and ByHand is false even if it is also ticked;
    // otherwise a tick shows "Ticked", followed by the tick's note when that note is not empty,
    // and no tick shows openLine.
    void Hand(string key, string name, bool autoDone, string autoLine, string openLine)
    {
      var ticked = f.Ticks.TryGetValue(key, out var t);
      var done = autoDone || ticked;
      var line = !autoDone
        ? ticked ? t!.Note is { Length: > 0 } note ? "Ticked: " + note : "Ticked" : openLine
        : autoLine;
      checks.Add(new OffboardingCheck(key, name, done ? OffboardingCheckState.Done : OffboardingCheckState.Open, line, ticked && !autoDone, key));
    }

    if (f.IsClient)
    {
      Auto(Termination, "Exit confirmed", f.Confirmed, "Their service has ended.", "Their service has not been ended yet: Exit service on their profile.");
      Auto(Services, "Services ended", f.ServicesOpen == 0, "Every service line is exited.", $"{Count(f.ServicesOpen, "service line")} not exited yet, on their Services tab.");
      Auto(Bookings, "Bookings after the last day", f.ShiftsAfter == 0, "Nothing booked after their last day.", $"{Count(f.ShiftsAfter, "booking")} after their last day, to cancel on the Roster.");
    }
    else
    {
      Auto(Termination, "Termination confirmed", f.Confirmed, "Payroll has confirmed it.", "Waiting for Payroll to confirm it.");
      Auto(Shifts, "Shifts after the last day", f.ShiftsAfter == 0, f.ShiftsToCover == 0 ? "None left on them." : $"None left on them. {Count(f.ShiftsToCover, "shift")} they left still to cover.", $"{Count(f.ShiftsAfter, "shift")} still on them after their last day, to open or give to someone else on the Roster.");
      Auto(TeamsLed, "Teams they lead", f.TeamsLed == 0, "They lead no team.", $"They still lead {Count(f.TeamsLed, "team")}: give it a new leader on Teams.");
    }
    Auto(SignIn, f.IsClient ? "Sign-in, family included" : "Sign-in ended", f.SignInsOpen == 0, "Nobody can sign in as them or on their behalf.", f.IsClient ? $"{Count(f.SignInsOpen, "sign-in")} still on, on their Logins tab." : "Their sign-in is still on, in Admin › Logins.");
    Auto(Property, "Property handed back", f.PropertyOut.Count == 0, "Everything they held is back, or marked lost.", "Still out: " + string.Join(", ", f.PropertyOut) + ". Return each, or mark it lost, in Property.");

    if (f.IsClient)
    {
      // A null RoomHeld means the person was never placed, so the check becomes NotNeeded; an
      // empty string means they were placed but are now out, which counts as done.
      if (f.RoomHeld is { } room)
      {
        Auto(Room, "Room freed", room.Length == 0, "They have moved out of their house.", "Still placed in " + room + ": exit them from the house in Residential.");
      }
      else
      {
        checks.Add(new OffboardingCheck(Room, "Room freed", OffboardingCheckState.NotNeeded, "Never placed in a house.", false, null));
      }

      // autoDone is false here, so only a tick can close this check.
      Hand(Claims, "Claims and invoices", false, "", "Tick once their last claims and invoices have gone in.");

      // With no NASC-paid lines the check is NotNeeded, and Shown hides it.
      if (f.NascLines == 0)
      {
        checks.Add(new OffboardingCheck(Nasc, "NASC exit sent", OffboardingCheckState.NotNeeded, "No line was paid by a NASC.", false, null));
      }
      else
      {
        Hand(Nasc, "NASC exit sent", f.NascExitsNotSent == 0, "The exit letter has gone to the NASC.", $"No exit letter recorded for {Count(f.NascExitsNotSent, "NASC line")}. Tick once it has gone.");
      }
    }
    else
    {
      // A null LeaveOwed means nothing is owed; otherwise its text starts the open line.
      Hand(Leave, "Leave settled", f.LeaveOwed is null, "No leave is owed to them.", f.LeaveOwed + " not yet paid out. Payroll ticks this once the final pay run pays it.");
      Hand(Waiting, "Nothing waiting on them", f.WaitingOnThem == 0, "No form, action or cover is waiting on them.", $"{Count(f.WaitingOnThem, "form, action or cover", "forms, actions or covers")} still waiting on them: hand each to someone else.");
    }
    var closes = WindowCloses(f.LeftOn, windowMonths);
    // Done from the closing day onward: leaving on 10 March with a 2-month window closes on 10
    // May, so the check stays open through 9 May.
    Auto(ClaimsWindow, "Claims window", today >= closes, $"Closed on {closes:d MMMM yyyy}.", $"Open until {closes:d MMMM yyyy}, {MonthsWords(windowMonths)} after their last day, so late claims can still come in.");
    return checks;
  }
  public static IEnumerable<OffboardingCheck> Shown(IEnumerable<OffboardingCheck> checks)
  {
    return checks.Where(c => c.State != OffboardingCheckState.NotNeeded);
  }

  /// <summary>
  /// NotNeeded checks are skipped, and the claims window is passed over while anything else is
  /// open. For example, with Property and the claims window both open the result is "Property still
  /// out", and with only the window open it is "Waiting on the claims window".
  /// </summary>
  public static string Holding(IReadOnlyList<OffboardingCheck> checks)
  {
    var open = Shown(checks).Where(c => c.State == OffboardingCheckState.Open).ToList();
    if (open.Count == 0)
    {
      return "Finishing tonight";
    }

    if (open.All(c => c.Key == ClaimsWindow))
    {
      return "Waiting on the claims window";
    }

    var first = open.First(c => c.Key != ClaimsWindow);
    return first.Key == Property ? "Property still out" : first.Name + ": open";
  }
  /// <summary>
  /// Reads the facts, not the checks, and lists shifts left to cover only for staff.
  /// </summary>
  public static List<string> ManagerOutstanding(OffboardingFacts f)
  {
    var issues = new List<string>();
    if (f.PropertyOut.Count > 0)
    {
      issues.Add("Property: " + string.Join(", ", f.PropertyOut));
    }

    if (f.ShiftsAfter > 0)
    {
      issues.Add(f.IsClient ? $"{Count(f.ShiftsAfter, "booking")} to cancel" : $"{Count(f.ShiftsAfter, "shift")} still on them");
    }

    if (!f.IsClient && f.ShiftsToCover > 0)
    {
      issues.Add($"{Count(f.ShiftsToCover, "shift")} to cover");
    }

    return issues;
  }
  /// <summary>
  /// Zero and any count above one take the plural: Count(0, "shift") gives "0 shifts", and a given
  /// many replaces the added "s".
  /// </summary>
  private static string Count(int n, string one, string? many = null)
  {
    return n == 1 ? "1 " + one : $"{n} {many ?? (one + "s")}";
  }
}
