namespace Raldalio.Core.Plan;

using Raldalio.Core.Enums;

/// <summary>A routine's **earliest and latest windows** of the day, the hours
/// they cover and the words shown for them — and the pick that sets them.
///
/// **When** is the earliest window a routine may be anchored in and **Until**
/// the latest; **As needed** has no window at all.</summary>
public static class RoutineWindows
{
    /// <summary>The order the windows run in the day. <see cref="Ticked"/> walks it
    /// to turn a pair of windows into every window in between.</summary>
    public static readonly IReadOnlyList<MyPlanPreferredTime> Order =
    [
        MyPlanPreferredTime.EarlyMorning,
        MyPlanPreferredTime.Morning,
        MyPlanPreferredTime.Midday,
        MyPlanPreferredTime.Afternoon,
        MyPlanPreferredTime.Evening,
        MyPlanPreferredTime.Night
    ];

    /// <summary>The six windows that are times of day. <see cref="MyPlanPreferredTime.AsNeeded"/>
    /// is the seventh and is different in kind: "without a specific time" is no
    /// anchors at all, where every window is a bounded, contiguous range.</summary>
    private static readonly IReadOnlyDictionary<MyPlanPreferredTime, (int From, int To)> WindowHours =
        new Dictionary<MyPlanPreferredTime, (int, int)>
        {
            // Hours are whole clock hours, start inclusive and end exclusive. A To past 24 runs
            // into the next day, so Night's 30 is 6am the following morning.
            [MyPlanPreferredTime.EarlyMorning] = (6, 8),
            [MyPlanPreferredTime.Morning]      = (8, 12),
            [MyPlanPreferredTime.Midday]       = (12, 14),
            [MyPlanPreferredTime.Afternoon]    = (14, 17),
            [MyPlanPreferredTime.Evening]      = (17, 21),
            // Ends at 6am — and that is where it meets Early morning, which runs
            // 6am to 8am: two windows with one boundary.
            [MyPlanPreferredTime.Night]        = (21, 30),
        };

    /// <summary>Whether this window is a time of day — one of the six — rather
    /// than **As needed**.</summary>
    public static bool IsWindow(MyPlanPreferredTime t) => WindowHours.ContainsKey(t);

    /// <summary>
    /// Order is indexed by this value, so the enum's numbering must match Order's positions, with
    /// EarlyMorning at 0 through Night at 5.
    /// </summary>
    private static int Index(MyPlanPreferredTime t) => (int)t;

    /// <summary>The latest window kept in storage, or **null** when there is none:
    /// when **When** or **Until** is not a time of day, or **Until** is **When**
    /// itself.</summary>
    public static MyPlanPreferredTime? Normal(MyPlanPreferredTime when, MyPlanPreferredTime? until) =>
        IsWindow(when) && until is { } u && IsWindow(u) && u != when ? u : null;

    /// <summary>The hours a routine is anchored within — the start of its earliest
    /// window to the end of its latest — or **null** for **As needed**.
    ///
    /// A range that wraps past **Night** into the next morning ends a day later,
    /// so its end is 24 hours on.</summary>
    public static (int From, int To)? Hours(MyPlanPreferredTime when, MyPlanPreferredTime? until = null)
    {
        // As needed, or any value without hours, has no span.
        if (!WindowHours.TryGetValue(when, out var range)) return null;
        if (Normal(when, until) is not { } last) return range;
        // A latest window earlier in Order than the first means the range wraps. Evening to
        // Morning gives 17 to 12 + 24 = 36, which Clock reads as "12pm".
        var end = WindowHours[last].To + (Index(last) < Index(when) ? 24 : 0);
        return (range.From, end);
    }

    /// <summary>The windows a routine may be done in, in order, from **When**
    /// through **Until**, wrapping past **Night**. **As needed** stands alone.</summary>
    public static IReadOnlyList<MyPlanPreferredTime> Ticked(MyPlanPreferredTime when, MyPlanPreferredTime? until)
    {
        if (!IsWindow(when)) return [MyPlanPreferredTime.AsNeeded];
        // With no distinct Until the end is When itself, so the loop below never runs and the list
        // holds one window.
        var end = Normal(when, until) ?? when;
        var ticked = new List<MyPlanPreferredTime> { when };
        // Steps forward modulo six, so a run like Night to EarlyMorning wraps. It always stops
        // because end is one of the six.
        for (var i = Index(when); Order[i] != end;)
            ticked.Add(Order[i = (i + 1) % Order.Count]);
        return ticked;
    }

    /// <summary>Whether a routine anchored at **<paramref name="when"/>** through
    /// **<paramref name="until"/>** can be done in **<paramref name="window"/>**.
    /// **As needed** holds every window.</summary>
    public static bool Holds(MyPlanPreferredTime when, MyPlanPreferredTime? until, MyPlanPreferredTime window) =>
        when == MyPlanPreferredTime.AsNeeded || Ticked(when, until).Contains(window);

    /// <summary>The routine's own words for its windows — "Morning", or
    /// "Morning to Midday" for a range.</summary>
    public static string Label(MyPlanPreferredTime when, MyPlanPreferredTime? until = null) =>
        Normal(when, until) is { } last ? $"{WhenLabel(when)} to {WhenLabel(last)}" : WhenLabel(when);

    /// <summary>The vocabulary's label for a window, or "As needed" for one it
    /// does not name.</summary>
    private static string WhenLabel(MyPlanPreferredTime t) =>
        PlanRoutineVocabulary.Whens.FirstOrDefault(w => w.Item1 == t).Item2 ?? "As needed";

    /// <summary>The span in clock words — "8am – 2pm" for a range. A single window
    /// reads the vocabulary's own hours, or "No set time" when it has none.</summary>
    public static string HoursWords(MyPlanPreferredTime when, MyPlanPreferredTime? until = null)
    {
        // A single window shows the vocabulary's own hour text rather than one built from
        // WindowHours.
        if (Normal(when, until) is null)
            return PlanRoutineVocabulary.Whens.FirstOrDefault(w => w.Item1 == when).Item3 ?? "No set time";
        // Normal is non-null only when When is a window, so Hours has a value here.
        var (from, to) = Hours(when, until).Value;
        return $"{Clock(from)} – {Clock(to)}";
    }

    /// <summary>What a routine's line reads: **"Midday, 12pm – 2pm"**.
    /// **As needed** is the whole of it.</summary>
    public static string Words(MyPlanPreferredTime when, MyPlanPreferredTime? until = null) =>
        IsWindow(when) ? $"{Label(when, until)}, {HoursWords(when, until)}" : "As needed";

    /// <summary>A clock hour in 12-hour words — "12am", "9am", "12pm", "5pm" —
    /// wrapping past midnight.</summary>
    public static string Clock(int hour)
    {
        // The double modulo keeps negatives in range: 30 gives 6 ("6am"), and -1 gives 23
        // ("11pm").
        var h = ((hour % 24) + 24) % 24;
        return h == 0 ? "12am" : h < 12 ? $"{h}am" : h == 12 ? "12pm" : $"{h - 12}pm";
    }

    /// <summary>The modal's answer: **When** and **Until** to store — or, when
    /// <see cref="Problem"/> is set, what is wrong.</summary>
    public sealed record Choice(MyPlanPreferredTime When, MyPlanPreferredTime? Until, string? Problem = null)
    {
        /// <summary>Nothing is wrong.</summary>
        public bool Ok => Problem is null;
    }

    /// <summary>Refused when the ticked windows are not one run.</summary>
    public const string NotTogether = "Pick windows next to each other. For something done twice a day, add a second routine.";

    /// <summary>Refused when nothing is ticked.</summary>
    public const string NoneChosen = "Choose when it can be done.";

    /// <summary>What ticking every window means.</summary>
    public const string AllIsAsNeeded = "Every window ticked is As needed: any time that day, done by midnight.";

    /// <summary>The ticks as the routine's storage: **When** is the first window of
    /// the run, **Until** its last, or **As needed** when that is ticked or every
    /// window is.</summary>
    public static Choice Choose(IEnumerable<MyPlanPreferredTime> ticked)
    {
        // Duplicate ticks are dropped so the counts below are of distinct windows.
        var set = ticked.Distinct().ToList();
        if (set.Contains(MyPlanPreferredTime.AsNeeded))
            return new Choice(MyPlanPreferredTime.AsNeeded, null);

        // A shape storage cannot say is refused, not coerced into one it can.
        var windows = set.Where(IsWindow).ToHashSet();
        // Nothing ticked is refused, with As needed only as a placeholder.
        if (windows.Count == 0) return new Choice(MyPlanPreferredTime.AsNeeded, null, NoneChosen);
        // All six ticked has no start, since every window's neighbour is ticked. It is therefore
        // handled here as As needed before the start search.
        if (windows.Count == Order.Count) return new Choice(MyPlanPreferredTime.AsNeeded, null);
        // One run has exactly one first window: one whose neighbour before it,
        // wrapping around, is not ticked.
        var starts = Order.Where(w => windows.Contains(w)
            && !windows.Contains(Order[(Index(w) + Order.Count - 1) % Order.Count])).ToList();
        // Two or more starts mean separate runs. With one start the last window is start + count -
        // 1, wrapping: Night with EarlyMorning ticked gives (5 + 2 - 1) % 6 = 0, EarlyMorning.
        return starts.Count != 1
            ? new Choice(MyPlanPreferredTime.AsNeeded, null, NotTogether)
            : new Choice(starts[0], windows.Count == 1 ? null : Order[(Index(starts[0]) + windows.Count - 1) % Order.Count]);
    }

    /// <summary>The answer after tapping **<paramref name="tapped"/>** on a routine
    /// anchored at **<paramref name="when"/>** through **<paramref name="until"/>**.
    ///
    /// **As needed** stands alone, a window tapped on an **As needed** routine
    /// starts afresh, and otherwise the tapped window is added to or taken from
    /// the ticked run.</summary>
    public static Choice Toggle(MyPlanPreferredTime when, MyPlanPreferredTime? until, MyPlanPreferredTime tapped)
    {
        if (tapped == MyPlanPreferredTime.AsNeeded)
            return new Choice(MyPlanPreferredTime.AsNeeded, null);
        // A value that is neither a window nor As needed leaves the choice unchanged, only
        // normalised.
        if (!IsWindow(tapped))
            return new Choice(when, Normal(when, until));
        // A routine that was As needed starts a new run at the tapped window.
        if (!IsWindow(when))
            return new Choice(tapped, null);

        var ticked = Ticked(when, until).ToList();
        // Taking a window from the middle splits the run, and Choose refuses it. Taking the only
        // window leaves nothing, which gives NoneChosen.
        if (!ticked.Remove(tapped)) ticked.Add(tapped);
        return Choose(ticked);
    }
}
